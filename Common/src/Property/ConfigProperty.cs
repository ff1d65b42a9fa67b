/*
 * Attribute classes that carry display metadata: an enum default item, panel expansion with
 * control limits, and grid column settings that DataGridViewEx.LoadData reads.
 */
using System;

namespace Common.Property
{
    public class EnumAttribute:Attribute
    {
        /// <summary>
        /// 默认项
        /// </summary>
        public string DefaultContent { set; get; }
    }
    public class ControlAttribute : Attribute
    {
        public ControlAttribute()
        {
        }

        /// <summary>
        /// 展开折叠面板
        /// </summary>
        public bool IsExpand { get; set; }

        /// <summary>
        /// 控件最大值
        /// </summary>
        public object Max { get; set; }

        /// <summary>
        /// 控件最小值
        /// </summary>
        public object Min { get; set; }
    }

    public class DataGridViewAttribute: Attribute
    {
        //列名称
        public string Text { set; get; }
        //是否显示
        public bool IsVisible { set; get; } = true;
        //宽度
        public int Width { set; get; } = 100;
        //是否自动填充
        public bool Fill { set; get; }
        //是否只读
        public bool ReadOnly { set; get; }
    }
}
