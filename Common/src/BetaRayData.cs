/*
 * BetaRayData holds one scan of ray readings with its film settings and derives summary statistics
 * from it. CalcValue first picks a source list. In subarea mode it uses ListData. Otherwise it
 * uses whichever covariance-converted list has the smaller positive spread. From that list it sets
 * Max, Min and Mean, then calls CalcMeanArea. CalcMeanArea splits ListData into runs of positive
 * readings via GetBetaRayPosition and stores one rounded mean per run. Equals compares the
 * settings and ListData element by element.
 */
using Common.RayConvert;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Common
{
    /// <summary>
    /// 射线处理后的数据对象
    /// </summary>
    public class BetaRayData
    {
        public void CalcValue(bool isSubarea)
        {
            List<decimal> listdata = new List<decimal>();
            if (isSubarea)
            {
                listdata = ListData.ToList();
            }
            else
            {
                var cov = DataCalcFunction.SigmaCalc(ListDataConvertCov);

                var covlow = DataCalcFunction.SigmaCalc(ListDataConvertCovLow);
                // The Cov list wins only when its sigma is positive and the low-compensation sigma
                // is non-positive or larger. Example: cov 0.5 and covlow 0.8 choose Cov. Cov 0
                // falls through to CovLow even when covlow is also 0.
                if (cov > 0 && (covlow <= 0 || cov < covlow))
                {
                    listdata = ListDataConvertCov.ToList();
                }
                else
                {
                    listdata = ListDataConvertCovLow.ToList();

                }
            }

            // An empty list yields 0 here instead of letting Max throw.
            Max = listdata.Any() ? listdata.Max() : 0;


            // Negative values are dropped along with zeros, so Min is the smallest positive
            // reading, or 0 when there is none.
            var listExceptZero = listdata.Where(x => x > 0);//剔除异常0值
            if (listExceptZero.Any())
            {
                Min = listExceptZero.Min();
            }
            else
            {
                Min = 0;
            }

            Mean = DataCalcFunction.Average(listdata, false);

            // Area means always come from ListData, whichever list was chosen above for Max, Min
            // and Mean.
            CalcMeanArea();
        }

        /// <summary>
        /// 计算每段区域均值
        /// </summary>
        public void CalcMeanArea()
        {
            var raypos = GetBetaRayPosition();
            MeanArea = new decimal[raypos.Length];
            for (int i = 0; i < raypos.Length; i++)
            {
                // Start and End are both inclusive, so the count is End - Start + 1. Start 3 and
                // End 7 average five readings. The result is rounded to 3 decimal places.
                MeanArea[i] =
                    DataCalcFunction.Round(DataCalcFunction.Average(ListData.GetRange(raypos[i].Start, raypos[i].End - raypos[i].Start + 1), false), 3, true);
            }
        }

        /// <summary>
        /// 取得射线位置
        /// </summary>
        /// <returns></returns>
        public BetaRayPosition[] GetBetaRayPosition()
        {
            bool isstart = false;
            int index = 0;
            List<BetaRayPosition> list = new List<BetaRayPosition>();
            var bp = new BetaRayPosition();
            // The scan begins at index 1, so element 0 never opens a run. A run is recorded only
            // when a zero follows it, so a run still open at the last element is not returned.
            // Example: [0,2,3,0,5,0] gives runs 1..2 and 4..4. [0,1,1] gives none.
            for (int i = 1; i < ListData.Count; i++)
            {
                if (ListData[i] > 0 && !isstart)
                {
                    // Index numbers the runs from 1 in the order they are found.
                    index++;
                    bp = new BetaRayPosition()
                    {
                        Index = index,
                        Start = i
                    };
                    isstart = true;


                }
                else if (ListData[i] == 0 && isstart)
                {
                    // The run ends on the element just before the zero that closed it.
                    bp.End = i - 1;
                    list.Add(bp);
                    isstart = false;
                }
            }

            return list.ToArray();
        }

        public BetaRayData Clone()
        {
            // MemberwiseClone is shallow. The clone shares the same List instances and MeanArea
            // array as the original, so changing their contents affects both.
            return this.MemberwiseClone() as BetaRayData;
        }

        /// <summary>
        /// 方向
        /// </summary>
        public String Side { set; get; } 

        /// <summary>
        /// 膜类型
        /// </summary>
        public FilmType FilmType { set; get; }

        /// <summary>
        /// 时间
        /// </summary>
        public DateTime Time { set; get; }

        /// <summary>
        /// 是否分区
        /// </summary>
        public bool IsSubarea { set; get; }


        /// <summary>
        /// 未处理值
        /// </summary>
        public List<decimal> ListData { set; get; }
        /// <summary>
        /// 采集原始值 不去0
        /// </summary>
        public List<decimal> ListDataRaw { set; get; }
        /// <summary>
        /// 换算后值 
        /// </summary>
        public List<decimal> ListDataConvert { set; get; }
        /// <summary>
        /// 换算后值 低补偿
        /// </summary>
        public List<decimal> ListDataConvertLow { set; get; }

        /// <summary>
        /// 换算后值  协方量
        /// </summary>
        public List<decimal> ListDataConvertCov { set; get; }
        /// <summary>
        /// 换算后值  协方量 低补偿
        /// </summary>
        public List<decimal> ListDataConvertCovLow { set; get; }

        /// <summary>
        /// 基重
        /// </summary>
        public decimal BaseWeight { set; get; }

        /// <summary>
        /// 目标厚度
        /// </summary>
        public decimal TargetWeight { set; get; }
        /// <summary>
        /// 最大厚度
        /// </summary>
        public decimal MaxWeigth { set; get; }
        /// <summary>
        /// 最小厚度
        /// </summary>
        public decimal MinWeigth { set; get; }
        /// <summary>
        /// 报警上限
        /// </summary>
        public decimal AlertHigh { set; get; }
        /// <summary>
        /// 报警下限
        /// </summary>
        public decimal AlertLow { set; get; }
        public string MoJuanNo { set; get; }
        /// <summary>
        /// 均值
        /// </summary>
        public decimal Mean { set; get; }

        /// <summary>
        /// 标准差
        /// </summary>
        public decimal Sigma { set; get; }
        /// <summary>
        /// 变异系数
        /// </summary>
        public decimal Cov { set; get; }
        /// <summary>
        /// 工序能力指数
        /// </summary>
        public decimal Cpk { set; get; }
        /// <summary>
        /// 分区均值
        /// </summary>
        public decimal[] MeanArea { set; get; }
        /// <summary>
        /// 最大值
        /// </summary>
        public decimal Max { set; get; }
        /// <summary>
        /// 最小值
        /// </summary>
        public decimal Min { set; get; }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (!obj.GetType().Equals(this.GetType()))
            {
                return false;
            }
            var d = obj as BetaRayData;
            // Only these settings and ListData decide equality. Time, FilmType, IsSubarea, the
            // converted lists and the computed statistics are not compared.
            if (Side != d.Side || TargetWeight != d.TargetWeight || MaxWeigth != d.MaxWeigth || MinWeigth != d.MinWeigth || AlertHigh != d.AlertHigh || AlertLow != d.AlertLow || MoJuanNo != d.MoJuanNo )
            {
                return false;
            }
            // Both objects need a non-null ListData here. Lists of different lengths are unequal
            // before any element is checked.
            if (ListData.Count != d.ListData.Count)
            {
                return false;
            }
            for (int i = 0; i < ListData.Count; i++)
            {
                if (ListData[i] != d.ListData[i])
                {
                    return false;
                }
            }

            return true;
        }

        public override string ToString()
        {
            return base.ToString();
        }
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        
    }
}
