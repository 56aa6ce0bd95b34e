namespace TALDAREN.Writer
{
    /// <summary>
    /// Picks the operation window; UnknownWindow is the fallback when no kind matches.
    /// </summary>
    public enum WindowType
    {
        /// <summary>
        /// 8位MCU界面
        /// </summary>
        TALDARENCoreWindow,
        /// <summary>
        /// 51MCU系列界面
        /// </summary>
        Mcu51Window,
        /// <summary>
        /// Arm Cortex M3内核相关操作窗口
        /// </summary>
        ARMCoreWindow,
        /// <summary>
        /// 遥控学习器对码
        /// </summary>
        RemoteControlWindow,
        /// <summary>
        /// 玩具对频操作窗口
        /// </summary>
        UpgradeWindow,
        /// <summary>
        /// 未知界面
        /// </summary>
        UnknownWindow
    }
}
