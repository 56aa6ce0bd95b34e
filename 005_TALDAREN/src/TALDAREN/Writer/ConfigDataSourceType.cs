namespace TALDAREN.Writer
{
    /// <summary>
    /// Config数据配置类型
    /// </summary>
    public enum ConfigDataSourceType
    {
        /// <summary>
        /// 来自程序空间
        /// </summary>
        Rom,
        /// <summary>
        /// 来自EEPRom空间
        /// </summary>
        EEPRom,
        /// <summary>
        /// 来自Config配置空间
        /// </summary>
        Config
    }
}
