namespace TALDAREN.Writer
{
    /// <summary>
	/// 调试信息级别枚举
	/// </summary>
	public enum LogType
    {
        /// <summary>
        /// 全部信息
        /// </summary>
        All,
        /// <summary>
        /// 提示信息纪录
        /// </summary>
        Information,
        /// <summary>
        /// 调试信息纪录
        /// </summary>
        Debug,
        /// <summary>
        /// 插入成功
        /// </summary>
        Success,
        /// <summary>
        /// 失败探测
        /// </summary>
        Failure,
        /// <summary>
        /// 警告信息
        /// </summary>
        Warning,
        /// <summary>
        /// 错误信息
        /// </summary>
        Error
    }
}
