/*
 * Probes whether the device answers a connect-check request built from Global's VID and PID, each
 * sent low byte first, plus Global.testCheckNum, which is post-incremented so each call sends a
 * new value.
 */
using TALDAREN.USBHid.Core;

namespace TALDAREN.Writer.UsbCommunicate
{
    /// <summary>
    /// 检测设备连接的类
    /// </summary>
    sealed class CommandCheckDeviceConnect : AbstractUsbCommand
    {
        public override TALDARENCommandType CommandType
        {
            get { return TALDARENCommandType.CheckDeviceIsConnect; }
        }

        public bool ExecuteCommand(ushort vid, ushort pid, byte testCheckNum)
        {
            _usbWriteData[0] = 7;
            _usbWriteData[1] = (byte)CommandType;
            _usbWriteData[2] = (byte)Global.VID;
            _usbWriteData[3] = (byte)(Global.VID >> 8);
            _usbWriteData[4] = (byte)Global.PID;
            _usbWriteData[5] = (byte)(Global.PID >> 8);
            _usbWriteData[6] = Global.testCheckNum++;

            EncryptedWriteDatas();
            NativeMethods.WriteHid(_usbWriteData, (uint)AbstractUsbCommand.MAX_OUTPUT_DATA_LEN);
            if (NativeMethods.ReadHid(_usbReadData, (uint)AbstractUsbCommand.MAX_INPUT_DATA_LEN) != -1)
            {
                // The reply counts as connected only when byte 1 differs from byte 63; equal bytes
                // XOR to zero and give false.
                if((_usbReadData[1] ^ _usbReadData[63]) == 0)
                    return false;
                return true;
            }
            return false;
        }

    }
}
