using HslCommunication;

namespace Common
{
    /// <summary>
    /// 泛型结果类
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class HslOperateResult<T> : HslOperateResult
    {
        /// <summary>
        /// 数据泛型
        /// </summary>
        public T Content { get; set; }

        /// <summary>
        ///  构造函数
        /// </summary>
        public HslOperateResult() : base()
        {
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="msg">错误信息</param>
        public HslOperateResult(string msg) : base(msg)
        {
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="err">错误码</param>
        /// <param name="msg">错误信息</param>
        public HslOperateResult(int err, string msg) : base(err, msg)
        {
        }
    }
}
