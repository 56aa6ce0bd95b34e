namespace TALDAREN.Writer
{
    /// <summary>
    /// TALDAREN IC单片机类型
    /// </summary>
    public enum McuSeriesType
    {
        /// <summary>
        /// CMS核心单片机（含增强[edgcms]及普通[taldaren80]）
        /// </summary>
        TALDARENCore,
        /// <summary>
        /// 51核心单片机
        /// </summary>
        MCU51 = 2,
        /// <summary>
        /// Arm Cortex M3核心单片机
        /// </summary>
        ARM = 3
    }
}
