/*
 * Asks the device for its MCU information and turns the reply into readable text collected in Log,
 * once the read succeeds and VerifyCheckSum passes. Reply byte 2 selects one of two layouts, and
 * each layout fixes where a trailing key block starts. That block is decoded only when its length
 * byte is in range and its additive checksum matches. The method returns false on a failed read, a
 * failed checksum or an unsupported-info reply, and true otherwise, even when nothing was logged.
 */
using System.Linq;
using System.Text;
using TALDAREN.USBHid.Core;

namespace TALDAREN.Writer.UsbCommunicate
{
    sealed class CommandReadEncryptMcuInfoOnline : AbstractUsbCommand
    {
        public override string Log { get { return sbLog.ToString(); } }

        public override TALDARENCommandType CommandType
        {
            get { return TALDARENCommandType.ReadEncryptMcuInfoOnline; }
        }

        /// <summary>
        /// This builder is never cleared, so calling ExecuteCommand more than once on one instance
        /// appends to the earlier text.
        /// </summary>
        StringBuilder sbLog = new StringBuilder();
        public bool ExecuteCommand()
        {
            _usbWriteData[0] = 2;
            _usbWriteData[1] = (byte)CommandType;

            EncryptedWriteDatas();
            NativeMethods.WriteHid(_usbWriteData, (uint)AbstractUsbCommand.MAX_OUTPUT_DATA_LEN);
            if (NativeMethods.ReadHid(_usbReadData, (uint)AbstractUsbCommand.MAX_INPUT_DATA_LEN) != -1 && VerifyCheckSum())
            {

                // Byte 1 equal to zero together with byte 2 equal to 0x03 marks a device that does
                // not provide this information.
                if(_usbReadData[1] == 0 && _usbReadData[2] == 0x03)
                {
                    sbLog.Append("MCU Info Not Support!");
                    return false;
                }

                // This stays 0 when byte 2 is neither 0x00 nor 0x01, and the method then returns
                // true with nothing logged.
                byte nextIndex = 0;
                if (_usbReadData[2] == 0x00)
                {
                    // In the short layout the two-byte fields are little-endian, and the version
                    // prints as byte 6 dot byte 5, so 1 and 5 give 1.05.
                    var cfgSum = (ushort)((_usbReadData[4] << 8) + _usbReadData[3]);
                    var writerVersion = (ushort)((_usbReadData[8] << 8) + _usbReadData[7]);

                    sbLog.AppendFormat("CfgCRC: {0:X4}\nWriterVersion: {1:D1}.{2:D2}\nWriterNum: {3:D4}", cfgSum,
                        _usbReadData[6],
                        _usbReadData[5],
                        writerVersion);
                    nextIndex = 9;
                }
                else if(_usbReadData[2] == 0x01)
                {
                    var romCrc = (ushort)((_usbReadData[4] << 8) + _usbReadData[3]);
                    var cfgCrc = (ushort)((_usbReadData[6] << 8) + _usbReadData[5]);
                    var datCrc = (ushort)((_usbReadData[8] << 8) + _usbReadData[7]);
                    var cfgSum = (ushort)((_usbReadData[10] << 8) + _usbReadData[9]);
                    // This value is read big-endian (byte 11 most significant), while the writer
                    // number below is little-endian (byte 18 most significant); an all-0xFF writer
                    // number is shown as 0.
                    var flowchartCheckSum = ((uint)_usbReadData[11] << 24) + ((uint)_usbReadData[12] << 16) + ((uint)_usbReadData[13] << 8) + _usbReadData[14];
                    var writerNumber = ((uint)_usbReadData[18] << 24) + ((uint)_usbReadData[17] << 16) + ((uint)_usbReadData[16] << 8) + _usbReadData[15];
                    if(writerNumber == 0xFFFFFFFF)
                    {
                        writerNumber = 0;
                    }
                    var verInfo = ((_usbReadData[22] << 24) + (_usbReadData[21] << 16) + (_usbReadData[20] << 8) + _usbReadData[19]);

                    StringBuilder sbVer = new StringBuilder();

                    // Four 0xFF bytes add up to -1 in int arithmetic, which prints NULL. Otherwise
                    // tmp is bytes 19-20 little-endian. For example, tmp 400 gives 400/31=12, then
                    // 12/12=1, 12%12+1=1 and 400%31=28, so bytes 22=2 and 21=3 print V2.03-010128.
                    if(verInfo != -1)
                    {
                        var tmp = ((_usbReadData[20] << 8) + _usbReadData[19]);
                        sbVer.AppendFormat("V{0}.{1:D2}-{2:D2}{3:D2}{4:D2}", _usbReadData[22], _usbReadData[21], tmp / 31 / 12, (tmp / 31) % 12 + 1, tmp % 31);

                    }
                    else
                    {
                        sbVer.Append("NULL");
                    }

	                sbLog.AppendFormat("RomCRC: 0x{0:X4}\nCfgCRC: 0x{1:X4}\nDatCRC: 0x{2:X4}\nCfgSum: 0x{3:X4}\n烧写流程校验值: 0x{4:X8}\n烧写器编号: {5:D8}\n固件版本号: {6}", romCrc, cfgCrc, datCrc, cfgSum, flowchartCheckSum, writerNumber, sbVer);


                    nextIndex = 23;
                }

                if(nextIndex == 0)
                return true;

                // A header value above 0xA0 gives the block length. For example, 0xA4 means 4
                // bytes starting at this header byte, with the checksum byte at nextIndex+4.
                var taldarenKeyInfo = _usbReadData[nextIndex];
                int taldarenKeyInfoLength = 0;
                if(taldarenKeyInfo > 0xA0)
                {
                    taldarenKeyInfoLength = taldarenKeyInfo - 0xA0;
                    if(taldarenKeyInfoLength < 0x0F)
                    {
                        var cmskeySum = _usbReadData[nextIndex + taldarenKeyInfoLength];
                        var sbKey1Info = "";
                        var sbKey2Info = "";
                        // The high nibble labels key 2 and the low nibble labels key 1: 0 selects
                        // the not-enabled text, 1 to 4 the rom text, and anything above 4 the data
                        // text.
                        byte burnArea1 = (byte)(_usbReadData[nextIndex + 1] >> 4);
                        byte burnArea2 = (byte)(_usbReadData[nextIndex + 1] & 0x0F);
                        if(burnArea1 == 0)
                        {
                            sbKey2Info = "未使能";
                        }
                        else if(burnArea1 > 0x04)
                        {
                            sbKey2Info = "data区";
                        }
                        else
                        {
                            sbKey2Info = "rom区";
                        }

                        if(burnArea2 == 0)
                        {
                            sbKey1Info = "未使能";
                        }
                        else if(burnArea2 > 0x04)
                        {
                            sbKey1Info = "data区";
                        }
                        else
                        {
                            sbKey1Info = "rom区";
                        }

	                    string swMcu = Global.GetWriterTypeData(_usbReadData[nextIndex + 2]);
                        string swPC = Global.GetSoftwareTypeData(_usbReadData[nextIndex + 2]);

                        // The byte sum wraps modulo 256 and includes the header byte itself.
                        // Details are appended only when the sum matches the checksum byte and at
                        // least one Global lookup of byte nextIndex+2 returned non-empty text.
                        byte keySum = 0;
                        for(int i = 0; i < taldarenKeyInfoLength; i++)
                        {
                            keySum += _usbReadData[nextIndex + i];
                        }
                        if (cmskeySum == keySum && (swMcu != "" || swPC != "") )
                            sbLog.AppendFormat(string.Format("\n滚码1:{0}\n滚码2:{1}\n烧写器：{2} \n烧写软件：{3}", sbKey1Info, sbKey2Info, swMcu, swPC));

                    }
                }
                return true;
            }
            return false;
        }
    }
}
