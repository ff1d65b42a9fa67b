/*
 * Plain data holders for weight and adjustment values. They cover weight statistics with limits
 * and sample lists, per-index adjustments, knife and pump settings, on/off states, and the
 * WeightSource modes. Every class has only auto-properties, and list properties start empty, so
 * they are not null unless replaced.
 */
using System.Collections.Generic;

namespace Common.Weight
{
    public class AdjustInfo
    {
        public int Index { get; set; }
        public decimal Adjust { get; set; }
    }
    public class AutoAdjustData
    {
        public bool Auto { get; set; }
        public int Layer { get; set; }
        /// <summary>
        /// Starts as an empty list, so entries can be added without a null check.
        /// </summary>
        public List<AdjustInfo> ListData { get; set; } = new List<AdjustInfo>();
    }
    public class BreakData
    {
        public bool State { get; set; }
    }
    public class KnifeAdjustData
    {
        public bool Auto { get; set; }
        public decimal Left { get; set; }
        public decimal Right { get; set; }
    }
    public class KnifeData
    {
        public bool State { get; set; }
    }
    public class PumpSpeedData
    {
        public string Name { get; set; }
        public bool Auto { get; set; }
        public decimal Adjust { get; set; }
    }
    /// <summary>
    /// Numbered from zero in listed order, with Normal as the default value.
    /// </summary>
    public enum WeightSource
    {
        /// <summary>
        /// 标准模式
        /// </summary>
        Normal,
        Raw,
        Area,
        RawLow
    }
    public class ScrapeData
    {
        public bool State { get; set; }
    }
    public class WeightData
    {
        public decimal Average { get; set; }
        public decimal BaseWeight { get; set; }
        public decimal TargetWeight { get; set; }
        public decimal MaxWeigth { get; set; }
        public decimal MinWeigth { get; set; }
        public decimal AlertHigh { get; set; }
        public decimal AlertLow { get; set; }
        public decimal Speed { get; set; }
        /// <summary>
        /// Both sample lists start empty and are filled independently, so their counts need not
        /// match.
        /// </summary>
        public List<decimal> ListData { get; set; } = new List<decimal>();
        public List<decimal> ListDataRaw { get; set; } = new List<decimal>();
        public System.Guid RawGuid { get; set; }
    }
}
