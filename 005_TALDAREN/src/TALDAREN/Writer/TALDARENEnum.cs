namespace TALDAREN.Writer
{
    /// <summary>
    /// 版本类型
    /// </summary>
    public enum WriterType
    {
        /// <summary>
        /// 180烧录器
        /// </summary>
        BELMETOV8 = 0x81,
        /// <summary>
        /// 蓝色烧录器(184)
        /// </summary>
        BELMETOV8_PRO = 0x82,
        /// <summary>
        /// 玩具烧录器
        /// </summary>
        BELMETO_LITE = 0x84,
        /// <summary>
        /// 184下载器
        /// </summary>
        TALDAREN_ICE8_PRO = 0x88
    }

    /// <summary>
    /// 版本类型
    /// </summary>
    public enum SoftwareType
    {
        /// <summary>
        /// 专业版
        /// </summary>
        TALDAREN_SOFTWARE_PRO = 0x80,
        /// <summary>
        /// 增强版
        /// </summary>
        TALDAREN_SOFTWARE_V9 = 0xC0,
    }
}
