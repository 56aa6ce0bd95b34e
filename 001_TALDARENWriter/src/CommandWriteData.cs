/*
 * Builds the packets that carry one byte image to the device in chunks, and checks the device's
 * reply to them. The command type picks the image: flash, boot, EEPROM or config data taken from
 * Global.WriterData. GetOutputData is called again and again with one shared offset, which it
 * moves past each chunk. GetTCPOutputData joins several chunk packets into one numbered TCP
 * segment and then moves the segment index on. Every packet starts with a 6-byte header: length,
 * command, image number and a 24-bit little-endian offset.
 */
using TALDAREN.Socket.Core;
using TALDAREN.USBHid.Core;
using System.Collections.Generic;
using System.Text;

namespace TALDAREN.Writer
{
    public class CommandWriteData : CommandBase
    {
        public CommandWriteData(McuSeriesType mcuType, TALDARENCommandType cmdType)
            : base(mcuType)
        {
            _cmdType = cmdType;
            switch (_cmdType)
            {
                case TALDARENCommandType.WRITE_FLASH_1:
                    _originDatas = Global.WriterData[McuType].RomDatas;
                    break;
                case TALDARENCommandType.WRITE_BOOT_1:
                    _originDatas = Global.WriterData[McuType].BootRomDatas;
                    break;
                case TALDARENCommandType.WRITE_EEPROM_1:
                    _originDatas = Global.WriterData[McuType].EeDatas;
                    break;
                case TALDARENCommandType.WRITE_CONFIG_1:
                    _originDatas = Global.WriterData[McuType].CfgDataProcessor.GetConfigByteDatas();
                    break;
                default:
                    break;
            }

            // The length is read once, here. Both packet builders stop chunking at this count.
            _datasLen = _originDatas.Count;
        }

        private TALDARENCommandType _cmdType;
        private List<byte> _originDatas;
        private int _datasLen;

        public int DatasLen { get { return _datasLen; } }

        /// <summary>
        /// The offset is both input and output. It names the first byte to send, and on return it
        /// points just past the chunk that was packed.
        /// </summary>
        public byte[] GetOutputData(ref int offset)
        {
            int sendLen = 0;
            // When fewer than MAX_SEND_DATA_LEN bytes remain, only the remainder is sent. If
            // offset already equals _datasLen, sendLen is 0 and the packet holds only the header.
            if (_datasLen - offset >= MAX_SEND_DATA_LEN)
            {
                sendLen = MAX_SEND_DATA_LEN;
            }
            else
            {
                sendLen = _datasLen - offset;
            }

            byte[] outData = new byte[MAX_OUTPUT_DATA_LEN];

            // The length byte counts the 6 header bytes plus the payload. For example, a 40-byte
            // chunk gives 46.
            outData[0] = (byte)(sendLen + 6);
            outData[1] = (byte)_cmdType;	//CMD
            outData[2] = Global.ConfigurationPara[McuType].ImageNumber;    //Image No ID
            // The offset of the chunk's first byte, low byte first. Only its low three bytes are
            // sent.
            outData[3] = (byte)(offset & 0x000000ff);
            outData[4] = (byte)((offset & 0x0000ff00) >> 8);
            outData[5] = (byte)((offset & 0x00ff0000) >> 16);

            for (int i = 0; i < sendLen; i++)
            {
                // Post-incrementing here moves the caller's offset forward by sendLen.
                outData[6 + i] = _originDatas[offset++];
            }

            // CommandBase's final processing runs only after every header and payload byte has
            // been set.
            UpdateOutputDatas(ref outData);

            return outData;
        }

        /// <summary>
        /// 以太网数据封包
        /// </summary>
        public byte[] GetTCPOutputData(int dataLen, ref byte index)
        {
            // 第index段从 index * MAX_TCP_SEND_DATA_LEN 开始
            int offset = index * MAX_TCP_SEND_DATA_LEN;
            // dataLen becomes the end position of the segment. With index 2, the segment runs from
            // 2 × MAX_TCP_SEND_DATA_LEN up to dataLen bytes further on.
            dataLen += offset;
            List<byte> result = new List<byte>();
            // Packets are built the same way as in GetOutputData until the segment end is reached.
            // If dataLen was 0 or less, the loop never runs and an empty array is returned.
            while (dataLen > offset)
            {
                int sendLen = 0;
                if (dataLen - offset >= MAX_SEND_DATA_LEN)
                {
                    sendLen = MAX_SEND_DATA_LEN;
                }
                else
                {
                    sendLen = dataLen - offset;
                }

                byte[] outData = new byte[MAX_OUTPUT_DATA_LEN];

                outData[0] = (byte)(sendLen + 6);
                outData[1] = (byte)_cmdType;	//CMD
                outData[2] = Global.ConfigurationPara[McuType].ImageNumber;    //Image No ID
                outData[3] = (byte)(offset & 0x000000ff);
                outData[4] = (byte)((offset & 0x0000ff00) >> 8);
                outData[5] = (byte)((offset & 0x00ff0000) >> 16);

                for (int i = 0; i < sendLen; i++)
                {
                    outData[6 + i] = _originDatas[offset++];
                }

                UpdateOutputDatas(ref outData);

                // Each packet is appended at its full MAX_OUTPUT_DATA_LEN size, zero tail
                // included. The result length is therefore the packet count × MAX_OUTPUT_DATA_LEN.
                result.AddRange(outData);
            }

            // The index is incremented so the caller's next call packs the following segment.
            index++;
            return result.ToArray();
        }

        /// <summary>
        /// This command is packed only through the offset-based and TCP variants above.
        /// </summary>
        public override byte[] GetOutputData()
        {
            return null;
        }

        /// <summary>
        /// A null protocol means the input is already the bare packet body.
        /// </summary>
        public override bool ParseInputData(CommunicateProtocol p, byte[] input, StringBuilder log)
        {
            byte[] dataPacket = null;
            if (p != null)
            {
                dataPacket = p.GetBodyDatas(input);
            }
            else
            {
                dataPacket = input;
            }

            // Only a Verify result of 0 counts as acceptance.
            if (Verify(dataPacket) == 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
