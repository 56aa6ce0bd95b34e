namespace TALDAREN.Writer
{
    /// <summary>
    /// 表示CMSMenuControl菜单控件包含的数据类型
    /// </summary>
    public enum DataType
    {
        #region Item
        /// <summary>
        /// 程序空间
        /// </summary>
        Rom,

        /// <summary>
        /// BootRom
        /// </summary>
        BootRom,

        /// <summary>
        /// Eeprom空间
        /// </summary>
        Eeprom,

        /// <summary>
        /// Config空间
        /// </summary>
        Config,

        /// <summary>
        /// 元数据
        /// </summary>
        Info
        #endregion
    }
}
