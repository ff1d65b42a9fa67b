/*
 * Declares the PLC kinds as an int-backed enum numbered from zero in listed order, and the two
 * film types.
 */
using SqlSugar;

namespace Common
{
    public enum PlcType:int
    {
        三菱,
        欧姆龙,
        欧姆龙CIP,
        西门子S1200,
        西门子S300,
        西门子S400,
        西门子S1500,
        西门子S200Smart,
        西门子S200,
        AB,
        倍福
    }

    public enum FilmType
    {
        干膜,
        湿膜
    }
}
