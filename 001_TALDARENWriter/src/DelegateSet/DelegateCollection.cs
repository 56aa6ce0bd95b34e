namespace TALDAREN.Writer.DelegateSet
{
    /// <summary>
    /// 声明的委托集合
    /// </summary>
    public class DelegateCollection
    {
        /// <summary>
        /// 更改Mcu回调函数
        /// </summary>
        /// <param name="mcuInfo">Mcu配置信息</param>
        public delegate void McuChanged(Mcu mcuInfo);

        /// <summary>
        /// flash最后一页长度改变回调函数
        /// </summary>
        /// <param name="romDifSize">差异长度</param>
        /// <param name="bootRomSize">最后一页长度</param>
        public delegate void BootRomLenChanged(int romDifSize, int bootRomSize);

        /// <summary>
        /// 导出界面配置
        /// </summary>
        /// <param name="fileName">文件名称</param>
        public delegate void ExportInterfaceConfigToFile(string fileName);

        /// <summary>
        /// 获取控件的值
        /// </summary>
        public delegate object GetControlValue();

        /// <summary>
        /// 加载文件数据
        /// </summary>
        /// <param name="fileName">文件名</param>
        /// <param name="dataProcessor">文件数据处理类</param>
        public delegate void LoadDataFile(string fileName, IFileDataProcessor dataProcessor);

        /// <summary>
        /// 设置连接状态标签显示内容
        /// </summary>
        /// <param name="isConnect">是否连接</param>
        public delegate void SetConnectStatusLable(bool isConnect);

        /// <summary>
        /// 设置HEX编辑器的位宽度
        /// </summary>
        /// <param name="bitNum"></param>
        public delegate void SetHexEidtorBitNum(int bitNum);

        /// <summary>
        /// 设置对应的tabpage（root/Rom/BootRom/Eeprom/Config）是否可见;设置ROM,EEPROM或BOOT_ROM控件的数据长度
        /// </summary>
        /// <param name="dataSize">数据大小</param>
        /// <param name="dataType">数据类型</param>
        public delegate void SetTabPageState(int dataSize, DataType dataType);

        /// <summary>
        /// 更新校验和
        /// </summary>
        /// <param name="codeCRC">代码CRC</param>
        /// <param name="configCRC">配置CRC</param>
        /// <param name="dataCRC">数据CRC</param>
        /// <param name="checkSum">校验和</param>
        public delegate void UpdateChecksum(ushort codeCRC, ushort configCRC, ushort dataCRC, ushort checkSum);

        /// <summary>
        /// 更新配置编辑器的显示
        /// </summary>
        public delegate void UpdateConfigEditorView();

        /// <summary>
        /// 更新hex编辑的数据
        /// </summary>
        /// <param name="dataType">数据类型</param>
        public delegate void UpdateHexEidtorData(DataType dataType);

        /// <summary>
        /// 更新进度条进度
        /// </summary>
        public delegate void UpdateProgressBarHandler(int value);

        /// <summary>
        /// 更新进度条进度静态事件
        /// </summary>
        public static event UpdateProgressBarHandler UpdateProgressBar;

        /// <summary>
        /// 更新进度条进度静态方法
        /// </summary>
        public static void OnUpdateProgressBar(int value)
        {
            // With no subscribers the call does nothing. Handlers of this static event stay
            // referenced for the life of the process until they unsubscribe.
            if (UpdateProgressBar != null)
                UpdateProgressBar(value);
        }

        /// <summary>
        /// MCU名称已经更改事件--供型号选择器调用
        /// </summary>
        /// <param name="mcuName"></param>
        public delegate bool McuNameChangedHandler(string mcuName);
        /// <summary>
        /// MCU型号更改事件
        /// </summary>
        public static event McuNameChangedHandler McuNameChanged;
        /// <summary>
        /// Returns true when nobody is subscribed, so the change goes ahead by default. With
        /// several handlers, only the last one's return value is seen; earlier results are
        /// discarded.
        /// </summary>
        public static bool OnMcuNameChanged(string mcuName)
        {
            bool bRet = true;
            if (McuNameChanged != null)
            {
                //触发Mcu名称发生更改事件
                bRet = McuNameChanged(mcuName);
            }
            return bRet;
        }
    }
}
