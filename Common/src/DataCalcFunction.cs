/*
 * Static helpers for an average that can skip zeros, a sample standard deviation, and rounding
 * with a chosen midpoint rule.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Common
{
    /// <summary>
    /// 数据计算
    /// </summary>
    public static class DataCalcFunction
    {
        /// <summary>
        /// 平均值，空列表为0
        /// </summary>
        /// <param name="exceptZero">剔除0值</param>
        public static decimal Average(IEnumerable<decimal> list, bool exceptZero)
        {
            var values = exceptZero ? list.Where(x => x != 0) : list;
            // Any() guards Average(), which throws on an empty sequence. So an empty list, or a
            // list of all zeros with exceptZero set, gives 0.
            return values.Any() ? values.Average() : 0;
        }

        /// <summary>
        /// 标准差，少于两个值为0
        /// </summary>
        public static decimal SigmaCalc(List<decimal> list)
        {
            if (list == null || list.Count < 2)
            {
                return 0;
            }
            decimal mean = list.Average();
            decimal sum = list.Sum(x => (x - mean) * (x - mean));
            // The sum is divided by Count - 1, which makes this a sample deviation. For {10, 12}:
            // the mean is 11, the squared deviations sum to 2, 2 / 1 = 1, and the square root is
            // 1.
            return (decimal)Math.Sqrt((double)(sum / (list.Count - 1)));
        }

        /// <summary>
        /// 保留小数位数
        /// </summary>
        /// <param name="awayFromZero">true 为四舍五入，否则为银行家舍入</param>
        public static decimal Round(decimal value, int decimals, bool awayFromZero)
        {
            return Math.Round(value, decimals, awayFromZero ? MidpointRounding.AwayFromZero : MidpointRounding.ToEven);
        }
    }
}
