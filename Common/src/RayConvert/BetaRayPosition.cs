/*
 * Holds an index plus the inclusive start and end indexes of one ray segment.
 */
namespace Common.RayConvert
{
    /// <summary>
    /// 射线分段位置，Start、End 为包含的下标
    /// </summary>
    public class BetaRayPosition
    {
        public int Index { get; set; }
        public int Start { get; set; }
        public int End { get; set; }
    }
}
