// Stand-in for the HslCommunication package (not served here): the result types its callers use.
namespace HslCommunication
{
    /// <summary>
    /// 操作结果；连接失败的错误码为负数
    /// </summary>
    public class OperateResult
    {
        public bool IsSuccess { get; set; }
        public string Message { get; set; } = StringResources.Language.UnknownError;
        public int ErrorCode { get; set; } = 10000;

        public OperateResult()
        {
        }

        public OperateResult(string msg)
        {
            Message = msg;
        }

        public OperateResult(int err, string msg)
        {
            ErrorCode = err;
            Message = msg;
        }

        public static OperateResult CreateSuccessResult()
        {
            return new OperateResult { IsSuccess = true, ErrorCode = 0, Message = "成功" };
        }

        public static OperateResult<T> CreateSuccessResult<T>(T content)
        {
            return new OperateResult<T> { IsSuccess = true, ErrorCode = 0, Message = "成功", Content = content };
        }
    }

    public class OperateResult<T> : OperateResult
    {
        public T Content { get; set; }

        public OperateResult()
        {
        }

        public OperateResult(string msg) : base(msg)
        {
        }

        public OperateResult(int err, string msg) : base(err, msg)
        {
        }
    }

    /// <summary>
    /// 文本资源
    /// </summary>
    public static class StringResources
    {
        public static Language Language { get; } = new Language();
    }

    public class Language
    {
        public string UnknownError => "未知错误";
    }
}
