namespace TALDAREN.Writer {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class WriterStrings {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal WriterStrings() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("TALDAREN.Writer.WriterStrings", typeof(WriterStrings).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to ARM 调试设置.
        /// </summary>
        internal static string ARMWinName {
            get {
                return ResourceManager.GetString("ARMWinName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to BootROM 值.
        /// </summary>
        internal static string BootRomEditorWinName {
            get {
                return ResourceManager.GetString("BootRomEditorWinName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 每行.
        /// </summary>
        internal static string BytesPerLinesCommon {
            get {
                return ResourceManager.GetString("BytesPerLinesCommon", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 系统参数设置.
        /// </summary>
        internal static string CfgEditorWinName {
            get {
                return ResourceManager.GetString("CfgEditorWinName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to TALDAREN.Writer 命令行工具.
        /// </summary>
        internal static string TaldarenWindowName {
            get {
                return ResourceManager.GetString("TaldarenWindowName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 程序区CRC校验和:.
        /// </summary>
        internal static string CodeCRC {
            get {
                return ResourceManager.GetString("CodeCRC", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 若要重拍参数生效,请自行重启机器.
        /// </summary>
        internal static string ConfigChangeInfo {
            get {
                return ResourceManager.GetString("ConfigChangeInfo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Cfg区校验和:.
        /// </summary>
        internal static string ConfigCheckSum {
            get {
                return ResourceManager.GetString("ConfigCheckSum", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 配置区CRC校验和:.
        /// </summary>
        internal static string ConfigCRC {
            get {
                return ResourceManager.GetString("ConfigCRC", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 当前配置参数值.
        /// </summary>
        internal static string ConfigurationValue {
            get {
                return ResourceManager.GetString("ConfigurationValue", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 系统参数设置.
        /// </summary>
        internal static string ConfigurationWinName {
            get {
                return ResourceManager.GetString("ConfigurationWinName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 数据区CRC校验和:.
        /// </summary>
        internal static string DataCRC {
            get {
                return ResourceManager.GetString("DataCRC", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 烧录器连接正确.
        /// </summary>
        internal static string DeviceConnect {
            get {
                return ResourceManager.GetString("DeviceConnect", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 烧写器设备未连接，请检查！.
        /// </summary>
        internal static string DeviceDisconnect {
            get {
                return ResourceManager.GetString("DeviceDisconnect", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 无设备连接.
        /// </summary>
        internal static string Disconnect {
            get {
                return ResourceManager.GetString("Disconnect", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to SPI EEPROM 内容.
        /// </summary>
        internal static string EEEditorWinName {
            get {
                return ResourceManager.GetString("EEEditorWinName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 读取结束.
        /// </summary>
        internal static string EndOperation0 {
            get {
                return ResourceManager.GetString("EndOperation0", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 写入结束.
        /// </summary>
        internal static string EndOperation1 {
            get {
                return ResourceManager.GetString("EndOperation1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 测试结束.
        /// </summary>
        internal static string EndOperation2 {
            get {
                return ResourceManager.GetString("EndOperation2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 校验结束.
        /// </summary>
        internal static string EndOperation3 {
            get {
                return ResourceManager.GetString("EndOperation3", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to English.
        /// </summary>
        internal static string English {
            get {
                return ResourceManager.GetString("English", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to FileName does not  exist.
        /// </summary>
        internal static string FileDoesNotExist {
            get {
                return ResourceManager.GetString("FileDoesNotExist", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Flash 内存调试.
        /// </summary>
        internal static string FlashEditorWinName {
            get {
                return ResourceManager.GetString("FlashEditorWinName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 8051 调试设置.
        /// </summary>
        internal static string Mcu51WinName {
            get {
                return ResourceManager.GetString("Mcu51WinName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 当前没有数据保存到 FLASH 中,请先载入程序.
        /// </summary>
        internal static string NoDataSaved {
            get {
                return ResourceManager.GetString("NoDataSaved", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 联机调试.
        /// </summary>
        internal static string OnlineWinName {
            get {
                return ResourceManager.GetString("OnlineWinName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 打开文件失败,请检查该文件是否被关闭!.
        /// </summary>
        internal static string OpenFailed {
            get {
                return ResourceManager.GetString("OpenFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 只读模式.
        /// </summary>
        internal static string OpenReadonly {
            get {
                return ResourceManager.GetString("OpenReadonly", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 3.3V .
        /// </summary>
        internal static string OutputPower0 {
            get {
                return ResourceManager.GetString("OutputPower0", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 5V .
        /// </summary>
        internal static string OutputPower1 {
            get {
                return ResourceManager.GetString("OutputPower1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 独立供电.
        /// </summary>
        internal static string OutputPower2 {
            get {
                return ResourceManager.GetString("OutputPower2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 1.8V .
        /// </summary>
        internal static string OutputPower3 {
            get {
                return ResourceManager.GetString("OutputPower3", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 不供电.
        /// </summary>
        internal static string OutputPower4 {
            get {
                return ResourceManager.GetString("OutputPower4", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 要使设置生效，请自行重启系统.
        /// </summary>
        internal static string ProgramRestartSettings {
            get {
                return ResourceManager.GetString("ProgramRestartSettings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 请输入调试器所能识别的合法RC地址(1~48).
        /// </summary>
        internal static string RcAddressTip {
            get {
                return ResourceManager.GetString("RcAddressTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 请输入调试器所能识别的合法RC数据(1~46).
        /// </summary>
        internal static string RcDataTip {
            get {
                return ResourceManager.GetString("RcDataTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 忽略CRC校验.
        /// </summary>
        internal static string RCPosion0 {
            get {
                return ResourceManager.GetString("RCPosion0", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 校验CRC.
        /// </summary>
        internal static string RCPosion1 {
            get {
                return ResourceManager.GetString("RCPosion1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 请输入调试器所能识别的合法RC步长(0~53).
        /// </summary>
        internal static string RcStepTip {
            get {
                return ResourceManager.GetString("RcStepTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 读取失败.
        /// </summary>
        internal static string ReadFail {
            get {
                return ResourceManager.GetString("ReadFail", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 只读模式.
        /// </summary>
        internal static string Readonly {
            get {
                return ResourceManager.GetString("Readonly", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 联机调试.
        /// </summary>
        internal static string RemoteWinName {
            get {
                return ResourceManager.GetString("RemoteWinName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 当前数据已修改，需要保存数据吗?.
        /// </summary>
        internal static string SaveChangesQuestion {
            get {
                return ResourceManager.GetString("SaveChangesQuestion", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 简体中文.
        /// </summary>
        internal static string SimplifiedChinese {
            get {
                return ResourceManager.GetString("SimplifiedChinese", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 升级固件.
        /// </summary>
        internal static string UpgradeWinName {
            get {
                return ResourceManager.GetString("UpgradeWinName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 写入失败.
        /// </summary>
        internal static string WriteFail {
            get {
                return ResourceManager.GetString("WriteFail", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 芯片擦除.
        /// </summary>
        internal static string WriteMethod0 {
            get {
                return ResourceManager.GetString("WriteMethod0", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 空白检查.
        /// </summary>
        internal static string WriteMethod1 {
            get {
                return ResourceManager.GetString("WriteMethod1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 程序烧录.
        /// </summary>
        internal static string WriteMethod2 {
            get {
                return ResourceManager.GetString("WriteMethod2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 正在升级字库....
        /// </summary>
        internal static string FontUpgrade {
            get {
                return ResourceManager.GetString("FontUpgrade", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 设备未连接！.
        /// </summary>
        internal static string NotConnected {
            get {
                return ResourceManager.GetString("NotConnected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 字库升级失败！.
        /// </summary>
        internal static string OuputFontUpgradeFail {
            get {
                return ResourceManager.GetString("OuputFontUpgradeFail", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 字库升级成功！.
        /// </summary>
        internal static string OuputFontUpgradeSuccess {
            get {
                return ResourceManager.GetString("OuputFontUpgradeSuccess", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 正在升级程序....
        /// </summary>
        internal static string ProgramUpgrade {
            get {
                return ResourceManager.GetString("ProgramUpgrade", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 程序升级失败！.
        /// </summary>
        internal static string ProgramUpgradeError {
            get {
                return ResourceManager.GetString("ProgramUpgradeError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 程序升级成功！.
        /// </summary>
        internal static string ProgramUpgradeSucceeded {
            get {
                return ResourceManager.GetString("ProgramUpgradeSucceeded", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 程序校验失败！.
        /// </summary>
        internal static string ProgramVerificationError {
            get {
                return ResourceManager.GetString("ProgramVerificationError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 升级错误.
        /// </summary>
        internal static string UpgradeError {
            get {
                return ResourceManager.GetString("UpgradeError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 校验错误.
        /// </summary>
        internal static string VerificationError {
            get {
                return ResourceManager.GetString("VerificationError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 语言(&amp;L).
        /// </summary>
        internal static string LanguageMenu {
            get {
                return ResourceManager.GetString("LanguageMenu", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 服务器.
        /// </summary>
        internal static string Server {
            get {
                return ResourceManager.GetString("Server", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 本地客户端.
        /// </summary>
        internal static string LocalClient {
            get {
                return ResourceManager.GetString("LocalClient", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 远程烧写端.
        /// </summary>
        internal static string RemoteWriterClient {
            get {
                return ResourceManager.GetString("RemoteWriterClient", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 连接服务器.
        /// </summary>
        internal static string ConnectServer {
            get {
                return ResourceManager.GetString("ConnectServer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 断开连接.
        /// </summary>
        internal static string DisconnectServer {
            get {
                return ResourceManager.GetString("DisconnectServer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 已连接.
        /// </summary>
        internal static string ServerConnected {
            get {
                return ResourceManager.GetString("ServerConnected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 未连接.
        /// </summary>
        internal static string ServerNotConnected {
            get {
                return ResourceManager.GetString("ServerNotConnected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 远程ID.
        /// </summary>
        internal static string RemoteID {
            get {
                return ResourceManager.GetString("RemoteID", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 绑定.
        /// </summary>
        internal static string Bind {
            get {
                return ResourceManager.GetString("Bind", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 解绑.
        /// </summary>
        internal static string Unbind {
            get {
                return ResourceManager.GetString("Unbind", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 烧写.
        /// </summary>
        internal static string Write {
            get {
                return ResourceManager.GetString("Write", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 读取.
        /// </summary>
        internal static string Read {
            get {
                return ResourceManager.GetString("Read", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 请检查服务器地址！.
        /// </summary>
        internal static string CheckServerAddress {
            get {
                return ResourceManager.GetString("CheckServerAddress", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 请检查服务器端口！.
        /// </summary>
        internal static string CheckServerPort {
            get {
                return ResourceManager.GetString("CheckServerPort", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 请检查远程ID！.
        /// </summary>
        internal static string CheckRemoteID {
            get {
                return ResourceManager.GetString("CheckRemoteID", resourceCulture);
            }
        }
    }
}
