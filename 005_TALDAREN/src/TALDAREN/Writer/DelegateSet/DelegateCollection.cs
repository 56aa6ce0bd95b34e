/*
 * Declares delegate signatures for the writer's UI and data callbacks, plus two static events with
 * raise methods. One event passes a progress value to subscribers; the other asks subscribers
 * whether an MCU name change is accepted. The events are static, so subscriptions are shared by
 * the whole program.
 */
using System.Windows.Forms;
using USBHid;


namespace TALDAREN.Writer.DelegateSet
{
    public class DelegateCollection
    {
        public delegate void BootRomLenChanged(int romDifSize, int bootRomSize);

        public delegate void ExportInterfaceConfigToFile(string fileName);

        public delegate object GetControlValue();

        public delegate void LoadDataFile(string fileName, IFileDataProcessor dataProcessor);

        public delegate void McuChanged(Mcu mcuInfo);

        public delegate bool McuNameChangedHandler(string mcuName);

        public delegate void SetConnectStatusLable(bool isConnect);

        public delegate void SetTabPageState(int dataSize,  DataType dataType);

        public delegate void UpdateChecksum();

        public delegate void UpdateConfigEditorView();

        public delegate void UpdateHexEidtorData(DataType dataType);

        public delegate void UpdateProgressBarHandler(int value);


        /// <summary>
        /// 设置十六进制编辑器的位宽
        /// </summary>
        public delegate void SetHexEidtorBitNum(int bitNum);


        // 定义刷新进度条委托和事件
        public static event UpdateProgressBarHandler UpdateProgressBar;
        public static void OnUpdateProgressBar(int value )
        {
            // Invoking an event with no subscribers would throw, hence the null check.
            if (UpdateProgressBar != null)
                UpdateProgressBar(value); //激发事件
        }


        // 定义修改MCU型号委托和事件
        public static event McuNameChangedHandler McuNameChanged;
        public static bool OnMcuNameChanged(string mcuName)
        {
            // Defaults to true, so the change counts as accepted when nobody subscribes.
            bool isMcuNameChanged=true;
            if (McuNameChanged != null)
               isMcuNameChanged= McuNameChanged(mcuName); //激发事件
            return isMcuNameChanged;
        }

    }
}
