/*
 * Sends chunked data and single commands to the writer through a shared Usb object, reading one
 * reply after each report. Multi-report transfers split the data into chunks of at most 57 bytes
 * for writes or 64 for reads. Each chunk carries a 24-bit little-endian offset, and progress is
 * published through DelegateCollection. Writes stop at the first missing, malformed or
 * unacknowledged reply; a reply counts as acknowledged when byte 1 is 0 and byte 2 is 0x02. Delay
 * gives a blocking wait that keeps the UI message loop running.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Timers;

namespace dalvevio
{
    /// <summary>
    /// 发命令以及通讯的类
    /// </summary>
    public class SendCmd
    {
        #region 变量
        /// <summary>
        /// 发送数据长度
        /// </summary>
        protected const byte SEND_DATA_LEN_BIT16 = 28;

        /// <summary>
        /// 发送数据长度
        /// </summary>
        protected const byte SEND_DATA_LEN_BIT8 = 57;

        /// <summary>
        /// 接收数据长度
        /// </summary>
        protected const byte READ_DATA_LEN_BIT16 = 32;

        /// <summary>
        /// 接收数据长度
        /// </summary>
        protected const byte READ_DATA_LEN_BIT8 = 64;

        /// <summary>
        /// USB类
        /// </summary>
        protected Usb usb;
        #endregion

        # region delay时间函数
        /// <summary>
        /// Delay sets this false; the timer's Elapsed handler sets it true, which ends Delay's wait
        /// loop.
        /// </summary>
        private bool delayFlag;
        /// <summary>
        /// Created on the first Delay and reused afterwards, with only the interval changed.
        /// </summary>
        private System.Timers.Timer delayTimer;
        #endregion

        /// <summary>
        /// 命令类构造函数
        /// </summary>
        public SendCmd()
        {
        }

        /// <summary>
        /// 命令类构造函数
        /// </summary>
        public SendCmd(Usb usb)
        {
            // All send methods go through this handle, so it must be the one Run opened.
            this.usb = usb;
        }

        /// <summary>
        /// 数据发送命令
        /// </summary>
        /// <param name="cmd">命令</param>
        /// <param name="datas">数据</param>
        public bool SendDataCmd(Byte cmd, List<byte> datas)
        {
            int pos = 0;
            int len = 0;
            Byte[] spData = new Byte[Global.MAX_OUTPUT_DATA_LEN];
            // With an empty list the loop never runs and the method returns true without sending
            // anything.
            int totolLength = datas.Count;
            DelegateCollection.OnSetProcessBarMax(totolLength);

            //循环发送
            while (pos < totolLength)
            {
                //剩余数据
                if (totolLength - pos >= SEND_DATA_LEN_BIT8)
                {
                    // A 130-byte list goes out as chunks of 57, 57 and 16 bytes at offsets 0, 57
                    // and 114.
                    len = SEND_DATA_LEN_BIT8;
                }
                //等于数据
                else
                {
                    len = totolLength - pos;
                }

                // The length byte is payload plus five header bytes, so at most 62. For the chunks
                // above it is 62, 62 and 21.
                spData[0] = (byte)(len + 5);
                spData[1] = cmd;
                // Three offset bytes, low byte first, allow offsets up to 16,777,215.
                spData[2] = (byte)(pos & 0xFF);
                spData[3] = (byte)(pos >> 8);
                spData[4] = (byte)(pos >> 16);

                for (int i = 0; i < len; i++)
                {
                    // pos advances while copying, so after the loop it points to the next chunk's
                    // offset.
                    spData[i + 5] = datas[pos++];
                }
                usb.UsbSetProtocol(ref spData);
                usb.WriteReport(spData);

                byte[] data = usb.ReadReport();
                if (data == null)
                {
                    //收不到数据
                    return false;
                }
                if (!usb.UsbCheckProtocol(ref data))
                {
                    //收到协议错误的数据
                    return false;
                }
                // Any reply other than status 0 with 0x02 aborts the whole transfer with false.
                if (data[1] != 0 || data[2] != 0x02)
                {
                    return false;
                }

                // pos - 1 is the index of the last byte sent in this chunk.
                DelegateCollection.OnSetProcessBar(pos - 1);
            }

            return true;
        }

        /// <summary>
        /// 读取数据命令
        /// </summary>
        /// <param name="cmd">命令</param>
        /// <param name="dataLen">接收数据长度</param>
        /// <param name="datas">数据</param>
        public bool SendReadDataCmd(Byte cmd, int dataLen, out byte[] datas)
        {
            int pos = 0;
            int i = 0;
            int len = 0;
            Byte[] spData = new Byte[Global.MAX_OUTPUT_DATA_LEN];
            // The array is allocated before the loop, so on failure the caller gets a partly
            // filled array.
            datas = new byte[dataLen];
            DelegateCollection.OnSetProcessBarMax(dataLen);

            while (pos < dataLen)
            {
                // Length 6 covers the length byte, the command, three offset bytes and the count
                // byte.
                spData[0] = (byte)(6);
                spData[1] = cmd;
                spData[2] = (byte)(pos & 0xFF);
                spData[3] = (byte)(pos >> 8);
                spData[4] = (byte)(pos >> 16);

                if (dataLen - pos >= READ_DATA_LEN_BIT8)
                {
                    len = READ_DATA_LEN_BIT8;
                }
                else
                {
                    len = dataLen - pos;
                }
                // Requests at most 64 bytes. For dataLen 100 this asks for 64 at offset 0, then 36
                // at offset 64.
                spData[5] = (byte)(len);

                usb.UsbSetProtocol(ref spData);
                usb.WriteReport(spData);

                byte[] data = usb.ReadReport();
                if (data == null)
                {
                    return false;
                }
                // Reply bytes are copied from index 0 of the returned array into datas at the
                // running offset.
                for (i = 0; i < len; i++)
                {
                    datas[pos] = data[i];
                    pos++;
                    // Stops copying once dataLen bytes are stored, even if the chunk count was
                    // larger.
                    if (pos >= dataLen)
                    {
                        break;
                    }
                }

                DelegateCollection.OnSetProcessBar(pos);
            }
            return true;
        }

        /// <summary>
        /// 发送加密信息命令
        /// </summary>
        /// <returns></returns>
        public E_ERROR_TYPE SendReadProtectMcuInfoCmd(out byte[] datas)
        {
            Byte[] spData = new Byte[Global.MAX_OUTPUT_DATA_LEN];
            spData[0] = 2;
            spData[1] = Global.CMD_READ_MCUINFO;

            usb.UsbSetProtocol(ref spData);
            usb.WriteReport(spData);

            // The raw reply, or null, is handed back through datas whatever the result.
            datas = usb.ReadReport();
            if (datas == null)
            {
                return E_ERROR_TYPE.ERROR_PROTOCOL;
            }

            if (!usb.UsbCheckProtocol(ref datas))
            {
                return E_ERROR_TYPE.ERROR_PROTOCOL;
            }
            return E_ERROR_TYPE.NO_ERROR;
        }
        /// <summary>
        /// 发送下载加密文件命令
        /// </summary>
        /// <returns>错误类型</returns>
        public E_ERROR_TYPE SendEncryptFile()
        {
            // Sends the whole of Global.EcfgDatas; SendVerifyEncrypt checksums the same list
            // afterwards.
            List<byte> srcData = Global.EcfgDatas;
            int pos = 0;
            int len = 0;
            Byte[] spData = new Byte[Global.MAX_OUTPUT_DATA_LEN];

            int totolLength = srcData.Count;
            DelegateCollection.OnSetProcessBarMax(totolLength);

            //循环发送
            while (pos < totolLength)
            {
                //剩余数据
                if (totolLength - pos >= SEND_DATA_LEN_BIT8)
                {
                    len = SEND_DATA_LEN_BIT8;
                }
                //等于数据
                else
                {
                    len = totolLength - pos;
                }

                spData[0] = (byte)(len + 5);
                spData[1] = Global.CMD_DOWNLOAD_ENCRYPT_FILE;
                spData[2] = (byte)(pos & 0xFF);
                spData[3] = (byte)(pos >> 8);
                spData[4] = (byte)(pos >> 16);

                for (int i = 0; i < len; i++)
                {
                    spData[i+5] = srcData[pos++];
                }
                usb.UsbSetProtocol(ref spData);
                usb.WriteReport(spData);

                byte[] data = usb.ReadReport();
                if (data == null)
                {
                    // No reply maps to ERROR_DOWNLOAD_ENCRYPT, while a malformed reply maps to
                    // ERROR_PROTOCOL.
                    return E_ERROR_TYPE.ERROR_DOWNLOAD_ENCRYPT;
                }

                if (!usb.UsbCheckProtocol(ref data))
                {
                    return E_ERROR_TYPE.ERROR_PROTOCOL;
                }

                if (data[1] != 0 || data[2] != 0x02)
            {
                    // Byte 1 carries the refusal reason: 1 means wrong writer ID, 2 means the same
                    // file was already downloaded, and any other value is a general download
                    // error.
                    if (data[1] == 1)
                    {
                        return E_ERROR_TYPE.ERROR_WORNG_WRITERID;
                    }
                    else if (data[1] == 2)
                    {
                        return E_ERROR_TYPE.ERROR_DUPLICATE_DOWNLOAD;
                    }
                    else
                    {
                        return E_ERROR_TYPE.ERROR_DOWNLOAD_ENCRYPT;
                    }
                    
                }
                // Progress stays at pos - 1, the last byte index sent, matching SendDataCmd.
                DelegateCollection.OnSetProcessBar(pos - 1);
            }
            return E_ERROR_TYPE.NO_ERROR;
        }

        /// <summary>
        /// 发送下载加密校验命令
        /// </summary>
        /// <returns></returns>
        public E_ERROR_TYPE SendVerifyEncrypt()
        {
            int pos = 0;

            List<byte> scrData = Global.EcfgDatas;
            Byte[] spData = new Byte[Global.MAX_OUTPUT_DATA_LEN];
            // Filling starts at byte 1; byte 0 is set at the end to the number of bytes used.
            pos = 1;

            spData[pos++] = Global.CMD_DOWNLOAD_ENCRYPT_VERIFY;

            uint crc32;
            int totolLength = scrData.Count;
            // Total length is sent as three little-endian bytes, matching the offset width of
            // SendEncryptFile.
            spData[pos++] = (byte)(totolLength & 0xFF);
            spData[pos++] = (byte)((totolLength >> 8) & 0xFF);
            spData[pos++] = (byte)((totolLength >> 16) & 0xFF);

            crc32 = 0xFFFFFFFF;
            // The CRC is started from 0xFFFFFFFF over every byte of the list, then sent low byte
            // first.
            crc32 = Global.GetCRC32(crc32, scrData);

            spData[pos++] = (byte)(crc32 & 0xFF);
            spData[pos++] = (byte)((crc32 >> 8) & 0xFF);
            spData[pos++] = (byte)((crc32 >> 16) & 0xFF);
            spData[pos++] = (byte)((crc32 >> 24) & 0xFF);

            // By now pos is 9: length, command, three length bytes and four CRC bytes.
            spData[0] = (byte)pos;
            usb.UsbSetProtocol(ref spData);
            usb.WriteReport(spData);

            byte[] data = usb.ReadReport();
            if (data == null)
            {
                return E_ERROR_TYPE.ERROR_PROTOCOL;
            }

            if (!usb.UsbCheckProtocol(ref data))
            {
                return E_ERROR_TYPE.ERROR_PROTOCOL;
            }
            // Success uses the same 0 / 0x02 acknowledgement as the chunked writes; anything else
            // is ERROR_DOWNLOAD_ENCRYPT.
            if(data[1] == 0 && data[2] == 0x02)
                return E_ERROR_TYPE.NO_ERROR;
            return E_ERROR_TYPE.ERROR_DOWNLOAD_ENCRYPT;
        }


        /// <summary>
        /// 进行时间延时
        /// </summary>
        /// <param name="delayTime">延时时间（毫秒）</param>
        public void Delay(int delayTime)
        {
            // Reset before the timer starts, so an earlier Elapsed cannot end this wait.
            delayFlag = false;
            if (delayTimer == null)
            {
                // System.Timers.Timer throws ArgumentException for an interval of zero or less.
                delayTimer = new System.Timers.Timer(delayTime);
                delayTimer.Elapsed += new ElapsedEventHandler(OnDelayTimerEvent);
            }
            else
            {
                delayTimer.Interval = delayTime;
            }
            delayTimer.Enabled = true;
            // Elapsed fires on a thread-pool thread while this loop keeps pumping window messages.
            while (!delayFlag)
            {
                System.Windows.Forms.Application.DoEvents();
            }
            // Disabled after the wait so the auto-resetting timer stops firing.
            delayTimer.Enabled = false;
        }

        private void OnDelayTimerEvent(object source, ElapsedEventArgs e)
        {
            delayFlag = true;
        }
    }
}
