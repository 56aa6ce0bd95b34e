/*
 * Packs two rolling-code data sets into one packet for the writer. Each set fills 16 bytes as four
 * 4-byte groups: the first at bytes 2 to 17 and the second at 18 to 33. Bytes 34 to 57 are padded
 * with 0xFF, and a CRC32 of bytes 2 to 57 follows in 58 to 61. The length byte is set to 62 only
 * after the CRC32 is placed; the packet is then encrypted, sent, and accepted when Verify sees
 * status 0, 2.
 */
using TALDAREN.USBHid.Core;
using System;
using System.Linq;

//将滚动码数据写入烧录器，以便烧录器从下载线写入芯片。

namespace TALDAREN.Writer.UsbCommunicate
{
    /// <summary>
    /// 将滚动码下载数据写入烧录器。
    /// </summary>
    sealed class CommandWriteRcodeData : AbstractUsbCommand
    {
        public CommandWriteRcodeData()
        {
            
        }

        public override TALDARENCommandType CommandType
        {
            get
            {
                return TALDARENCommandType.CMD_WRITE_RC_DATA;
            }
        }

        /// <summary>
        /// 执行命令。将数据写入烧录器。
        /// </summary>
        /// <returns></returns>
        public bool ExecuteCommand(RollingCodeDataBase rc1Data, RollingCodeDataBase rc2Data)
        {
            _usbWriteData[1] = (byte)CommandType;
            byte copyPos = 2; //需要覆盖到的数据位置。

            //添加滚动码数据!
            AddRCDatas(copyPos, rc1Data);
            // Each AddRCDatas call writes exactly 16 bytes, so the cursor always advances by 4 *
            // 4, however many groups the set holds.
            copyPos += 4 * 4;
            AddRCDatas(copyPos, rc2Data);
            copyPos += 4 * 4;
            for (; copyPos < MAX_SEND_DATA_LEN + 2; copyPos++)
                _usbWriteData[copyPos] = 0xFF;

            //计算CRC校验。
            uint crc32 = Global.GetCRC32(_usbWriteData.Skip(2).Take(MAX_SEND_DATA_LEN).ToArray());
            // copyPos is 58 here and ends at 62, which becomes the length byte.
            _usbWriteData[copyPos++] = (byte)(crc32 & 0xFF); //数据校验码低字节。
            _usbWriteData[copyPos++] = (byte)((crc32 >> 8) & 0xFF);
            _usbWriteData[copyPos++] = (byte)((crc32 >> 16) & 0xFF);
            _usbWriteData[copyPos++] = (byte)((crc32 >> 24) & 0xFF);

            //修改数据包长度。从第1字节开始，到CRC校验结尾的长度值。
            _usbWriteData[0] = copyPos;

            //数据加密
            EncryptedWriteDatas();
            //下发数据。
            NativeMethods.WriteHid(_usbWriteData, MAX_OUTPUT_DATA_LEN);
            //读取返回数据。
            if (NativeMethods.ReadHid(_usbReadData, MAX_INPUT_DATA_LEN) != -1 && Verify())
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Pads each set to four groups of four bytes: missing groups or bytes become 0, and
        /// anything beyond four is ignored. For example, groups {A,B,C} and {D,E,F,G} produce A B C
        /// 0 D E F G followed by eight zeros.
        /// </summary>
        private void AddRCDatas(int offset, RollingCodeDataBase rcodeData)
        {
            for (int i = 0; i < 4; i++)
            {
                if (i < rcodeData.Datas.Count)
                {
                    for (int j = 0; j < 4; j++)
                    {
                        if (j < rcodeData.Datas[i].Count)
                            _usbWriteData[offset + j] = rcodeData.Datas[i][j];
                        else
                            _usbWriteData[offset + j] = 0;
                    }
                }
                else
                {
                    for (int j = 0; j < 4; j++)
                        _usbWriteData[offset + j] = 0;
                }
                offset += 4;
            }
        }
    }
}
