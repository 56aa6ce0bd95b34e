namespace TALDAREN.Socket.Core
{
    /// <summary>
    /// 日志类型枚举值：
    /// All = 0：所有
    /// Information   = 1：消息类
    /// Debug         = 2：调试
    /// Success       = 3：成功
    /// Failure       = 4：失败
    /// Warning       = 5：警告
    /// Error         = 6：错误
    /// </summary>
    public enum LogType
    {
        /// <summary>
        /// Values are positional from 0; inserting a member renumbers every later one.
        /// </summary>
        All = 0,
        Information,
        Debug,
        Success,
        Failure,
        Warning,
        Error
    }
}
