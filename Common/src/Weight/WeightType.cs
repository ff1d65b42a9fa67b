/*
 * Defines seven fixed integer codes, 0 to 6, labelling kinds of weight-related records.
 */
namespace Common.Weight
{
    public enum WeightType
    {
        /// <summary>
        /// Each value is explicit, so reordering members keeps the codes unchanged.
        /// </summary>
        重量数据  = 0,
        阻流块调节数据        = 1,
        泵速调节数据        = 2,
        刀距调节数据        = 3,
        进退刀     = 4,
        断带 = 5,
        刮带 = 6
    }
}
