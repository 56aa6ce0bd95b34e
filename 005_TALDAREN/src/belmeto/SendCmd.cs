/*
 * Encodes the programmer's USB commands: chunked writes and reads of ROM, config and EEPROM data,
 * the MCU-type handshake, the offline info packet, the final CRC verify packet, and a delay that
 * keeps handling UI messages. Each request is built in a MAX_OUTPUT_DATA_LEN buffer with the
 * length in byte 0 and the command in byte 1. It is then sent with UsbSetProtocol, WriteReport and
 * ReadReport on the Usb supplied by the caller. Most acknowledgements are a reply with byte 1
 * equal to 0 and byte 2 equal to 2. Data and settings come from Global and Global.mcu.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Timers;

namespace belmeto
{
	public class SendCmd
	{
		protected const byte SEND_DATA_LEN_BIT16 = 28;
		/// <summary>
		/// SEND_DATA_LEN_BIT8 caps each write packet at 57 payload bytes after a 5-byte header.
		/// READ_DATA_LEN_BIT8 caps each read request at 64 bytes.
		/// </summary>
		protected const byte SEND_DATA_LEN_BIT8 = 57;
		protected const byte READ_DATA_LEN_BIT16 = 32;
		protected const byte READ_DATA_LEN_BIT8 = 64;

		protected Usb usb;

		/// <summary>
		/// Set by the timer's Elapsed handler and polled by Delay.
		/// </summary>
		private bool delayFlag;
		private System.Timers.Timer delayTimer;


		public SendCmd()
		{
		}

		public SendCmd(Usb usb)
		{
			this.usb = usb;
		}

		/// <summary>
		/// Sends datas in packets of up to 57 bytes. Each packet holds the length (payload + 5),
		/// cmd, a 24-bit little-endian start offset, then the payload. Every packet must be
		/// acknowledged with 0/2, or the method stops and returns false. Example: 130 bytes go as
		/// 57, 57 and 16 bytes at offsets 0, 57 and 114, with length bytes 62, 62 and 21. An empty
		/// list sends nothing and returns true.
		/// </summary>
		public bool SendDataCmd(byte cmd, List<byte> datas)
		{
			int i = 0;
			int num2 = 0;
			byte[] buffer = new byte[Global.MAX_OUTPUT_DATA_LEN];
			Int32 nDataLen = datas.Count;
			DelegateCollection.OnSetProcessBarMax(nDataLen);
			while (i < nDataLen)
			{
				num2 = (nDataLen - i) >= SEND_DATA_LEN_BIT8 ? SEND_DATA_LEN_BIT8 : (nDataLen - i);
				buffer[0] = (byte)(num2 + 5);
				buffer[1] = cmd;
				buffer[2] = (byte)(i & 0xff);
				buffer[3] = (byte)(i >> 8);
				buffer[4] = (byte)(i >> 16);
				for (int j = 0; j < num2; j++)
				{
					buffer[j + 5] = datas[i];
					i++;
				}
				this.usb.UsbSetProtocol(ref buffer);
				this.usb.WriteReport(buffer);
				byte[] bufRead = this.usb.ReadReport();
				if (bufRead == null)
				{
					return false;
				}
				if (!this.usb.UsbCheckProtocol(ref bufRead))
				{
					return false;
				}
				if (((bufRead[1] != 0) || (bufRead[2] != '\x0002')))
				{
					return false;
				}
				// i has already moved past the packet, so i - 1 is the index of the last byte
				// sent.
				DelegateCollection.OnSetProcessBar(i - 1);
			}

			return true;
		}

		public E_ERROR_TYPE SendData()
		{
			// SendData, SendConfig and SendEEData each map a failed transfer to their own download
			// error code.
			if (!this.SendDataCmd(Global.CMD_DOWNLOAD_DATA, Global.mcu.RomDatas))
			{
				return E_ERROR_TYPE.ERROR_DOWNLOAD_ROM;
			}

			return E_ERROR_TYPE.NO_ERROR;
		}

		public E_ERROR_TYPE SendConfig()
		{
			if (!this.SendDataCmd(Global.CMD_DOWNLOAD_CONFIG, Global.mcu.CfgDataProcessor.GetConfigByteDatas()))
			{
				return E_ERROR_TYPE.ERROR_DOWNLOAD_CONFIG;
			}

			return E_ERROR_TYPE.NO_ERROR;
		}

		public E_ERROR_TYPE SendEEData()
		{
			if (!this.SendDataCmd(Global.CMD_DOWNLOAD_EEDATA, Global.mcu.EeDatas))
			{
				return E_ERROR_TYPE.ERROR_DOWNLOAD_EE;
			}

			return E_ERROR_TYPE.NO_ERROR;
		}

		/// <summary>
		/// Requests dataLen bytes in pieces of up to 64. Each request holds length 6, cmd, a 24-bit
		/// little-endian offset and the count wanted. Reply bytes are copied from index 0 of the
		/// returned report, and only a null report counts as failure. Example: 150 bytes take
		/// requests of 64, 64 and 22 at offsets 0, 64 and 128. datas is allocated first, so on
		/// failure it holds the bytes read so far followed by zeros.
		/// </summary>
		public bool SendReadDataCmd(byte cmd, Int32 dataLen, out byte[] datas)
		{
			Int32 readLength = 0;
			int num2 = 0;
			byte[] buffer = new byte[Global.MAX_OUTPUT_DATA_LEN];
			datas = new byte[dataLen];
			DelegateCollection.OnSetProcessBarMax(dataLen);

			while (readLength < dataLen)
			{
				buffer[0] = 6;
				buffer[1] = cmd;
				buffer[2] = (byte)(readLength & 0xff);
				buffer[3] = (byte)(readLength >> 8);
				buffer[4] = (byte)(readLength >> 16);

				num2 = (dataLen - readLength) >= READ_DATA_LEN_BIT8 ? READ_DATA_LEN_BIT8 : (dataLen - readLength);
				buffer[5] = (byte)num2;

				this.usb.UsbSetProtocol(ref buffer);
				this.usb.WriteReport(buffer);
				byte[] bufRead = this.usb.ReadReport();
				if (bufRead == null)
				{
					return false;
				}

				for (int i = 0; i < num2; i++)
				{
					datas[readLength] = bufRead[i];
					readLength++;
					if (readLength >= dataLen)
					{
						break;
					}
				}

				DelegateCollection.OnSetProcessBar(readLength);
			}

			return true;
		}

		/// <summary>
		/// Reads back as many bytes as originDatas holds and records every differing index in
		/// invalidData. Returns false if invalidData holds any mismatch afterwards, including ones
		/// added by earlier calls on the same object.
		/// </summary>
		public bool VerifyData(byte cmd, List<byte> originDatas, InvalidDatas invalidData)
		{
			bool result = true;
			Int32 nDataLen = originDatas.Count;
			byte[] readDatas = null;
			result = this.SendReadDataCmd(cmd, nDataLen, out readDatas);
			for (int i = 0; i < readDatas.Length; i++)
			{
				if (readDatas[i] != originDatas[i])
				{
					invalidData.AddInvalidData(originDatas, i, readDatas, i);
				}
			}
			if (invalidData.InvalidDataPairs.Count > 0)
			{
				return false;
			}
			return result;
		}

		/// <summary>
		/// Announces the target chip in an 11-byte packet: series and type as 16-bit little-endian
		/// values, the online power selection and four ProPin bytes. A 0/2 reply means accepted.
		/// Otherwise byte 2 other than 0x11 gives ERROR_MCU_TYPE, and 0x11 gives ERROR_NO_MCU. A
		/// null mcu returns ERROR_NO_MCU without sending.
		/// </summary>
		public E_ERROR_TYPE SendMcutypeOnlineCmd(Mcu mcu)
		{
			// 芯片不在线
			if (mcu == null)
			{
				return E_ERROR_TYPE.ERROR_NO_MCU;
			}
			byte[] dateBuf = new byte[Global.MAX_OUTPUT_DATA_LEN];
			dateBuf[1] = Global.CMD_SEND_MCUTYPE;
			dateBuf[2] = (byte)(mcu.Series & 0xff);
			dateBuf[3] = (byte)((mcu.Series >> 8) & 0xff);
			dateBuf[4] = (byte)(mcu.Type & 0xff);
			dateBuf[5] = (byte)((mcu.Type >> 8) & 0xff);
			dateBuf[6] = Global.OnlinePowerSel;
			for (int i = 0; i < 4; i++)
			{
				// The pin bytes come from Global.mcu, not from the mcu argument.
				dateBuf[7 + i] = Global.mcu.ProPin[i];
			}

			dateBuf[0] = 11;
			this.usb.UsbSetProtocol(ref dateBuf);
			this.usb.WriteReport(dateBuf);

			byte[] result;
			if (((result = this.usb.ReadReport()) == null) || !this.usb.UsbCheckProtocol(ref result))
			{
				return E_ERROR_TYPE.ERROR_PROTOCOL;
			}

			if ((result[1] == 0) && (result[2] == 2))
			{
				return E_ERROR_TYPE.NO_ERROR;
			}
			if (result[2] != 0x11)
			{
				return E_ERROR_TYPE.ERROR_MCU_TYPE;
			}

			return E_ERROR_TYPE.ERROR_NO_MCU;
		}

		/// <summary>
		/// Builds the 62-byte offline info packet from series, type, ROM length (3 bytes), config
		/// and EEPROM lengths, write count, three CRC16 values, CRC32 and option 0. Next come four
		/// 3-byte XCODE addresses, XCODE data padded to four bytes, step, a length byte and option
		/// 1. With at most four data bytes the fields occupy bytes 0–46. Bytes 47–57 are filled
		/// with 0xFF, and 58–61 carry a CRC32 of bytes 2–57.
		/// </summary>
		public E_ERROR_TYPE SendMcutypeOfflineInfo1()
		{
			int cbSendLen = 0;
			int index = 0;
			byte[] dateBuf = new byte[Global.MAX_OUTPUT_DATA_LEN];
			dateBuf[index++] = 62;
			dateBuf[index++] = Global.CMD_DOWNLOAD_OPTION1;
			dateBuf[index++] = (byte)(Global.mcu.Series & 0xff);
			dateBuf[index++] = (byte)((Global.mcu.Series >> 8) & 0xff);
			dateBuf[index++] = (byte)(Global.mcu.Type & 0xff);
			dateBuf[index++] = (byte)((Global.mcu.Type >> 8) & 0xff);

			// rom Length
			Int32 romLength = Global.mcu.RomDatas.Count;
			Int32 configLength = Global.mcu.CfgDataProcessor.GetConfigByteLength();
			dateBuf[index++] = (byte)(romLength & 0xff);
			dateBuf[index++] = (byte)((romLength >> 8) & 0xff);
			dateBuf[index++] = (byte)((romLength >> 16) & 0xff);

			// config length
			dateBuf[index++] = (byte)(configLength & 0xff);
			dateBuf[index++] = (byte)((configLength >> 8) & 0xff);

			// EEDATA Length
			Int32 eeDataLen = Global.mcu.EeDatas.Count;
			dateBuf[index++] = (byte)(eeDataLen & 0xff);
			dateBuf[index++] = (byte)((eeDataLen >> 8) & 0xff);

			// writecount
			dateBuf[index++] = (byte)(Global.WriterCount & 0xff);
			dateBuf[index++] = (byte)((Global.WriterCount >> 8) & 0xff);
			dateBuf[index++] = (byte)((Global.WriterCount >> 0x10) & 0xff);
			dateBuf[index++] = (byte)((Global.WriterCount >> 0x18) & 0xff);

			//code16
			dateBuf[index++] = (byte)(Global.CodeCrc16 & 0xff);
			dateBuf[index++] = (byte)((Global.CodeCrc16 >> 8) & 0xff);

			//config16
			dateBuf[index++] = (byte)(Global.ConfigCrc16 & 0xff);
			dateBuf[index++] = (byte)((Global.ConfigCrc16 >> 8) & 0xff);

			//ee16
			dateBuf[index++] = (byte)(Global.EECrc16 & 0xff);
			dateBuf[index++] = (byte)((Global.EECrc16 >> 8) & 0xff);

			//CRC32
			dateBuf[index++] = (byte)(Global.CRC32 & 0xff);
			dateBuf[index++] = (byte)((Global.CRC32 >> 8) & 0xff);
			dateBuf[index++] = (byte)((Global.CRC32 >> 0x10) & 0xff);
			dateBuf[index++] = (byte)((Global.CRC32 >> 0x18) & 0xff);

			// write config option
			dateBuf[index++] = Global.OfflineOption0;

			// 保存4个XCODE区数据的地址信息
			for (cbSendLen = 0; (cbSendLen < 4); cbSendLen++)
			{
				// Missing address slots are sent as three zero bytes, so the XCODE data always
				// starts at byte 40.
				if (cbSendLen < Global.mcu.RcodeDatas.Address.Count)
				{
					dateBuf[index++] = (byte)(Global.mcu.RcodeDatas.Address[cbSendLen] & 0xff);
					dateBuf[index++] = (byte)((Global.mcu.RcodeDatas.Address[cbSendLen] >> 8) & 0xff);
					dateBuf[index++] = (byte)((Global.mcu.RcodeDatas.Address[cbSendLen] >> 16) & 0xff);
				}
				else
				{
					dateBuf[index++] = 0;
					dateBuf[index++] = 0;
					dateBuf[index++] = 0;
				}
			}

			// 保存4个XCODE区数据
			foreach (var data in Global.mcu.RcodeDatas.Datas)
			{
				dateBuf[index++] = data;
			}

			for (cbSendLen = (Int32)Global.mcu.RcodeDatas.Datas.Count; (cbSendLen < 4); cbSendLen++)
			{
				dateBuf[index++] = 0;
			}

			dateBuf[index++] = Global.mcu.RcodeDatas.Step;
			if (Global.mcu.RcodeDatas.Enable)
			{
				// The length byte is RcodeDatas.Length when Position is 0, Length + 4 otherwise,
				// and 0 when disabled. For example, Length 2 at a nonzero Position sends 6.
				if (Global.mcu.RcodeDatas.Position == 0)
				{
					dateBuf[index++] = (byte)(Global.mcu.RcodeDatas.Length);
				}
				else
				{
					dateBuf[index++] = (byte)(Global.mcu.RcodeDatas.Length + 4);
				}
			}
			else
			{
				dateBuf[index++] = 0;
			}

			// writer option Current:通用参数
			dateBuf[index++] = Global.OfflineOption1;

			// 保留域已经备好
			for (cbSendLen = index; cbSendLen < 58; cbSendLen++)
			{
				dateBuf[cbSendLen] = 0xff;
			}

			// The checksum covers 56 bytes, indices 2 through 57, so the length and command bytes
			// are excluded.
			uint checkSum = Global.GetCRC32(dateBuf.Skip(2).Take(56).ToArray());
			dateBuf[58] = (byte)(checkSum & 0xff);
			dateBuf[59] = (byte)((checkSum >> 8) & 0xff);
			dateBuf[60] = (byte)((checkSum >> 16) & 0xff);
			dateBuf[61] = (byte)((checkSum >> 24) & 0xff);

			this.usb.UsbSetProtocol(ref dateBuf);
			this.usb.WriteReport(dateBuf);
			byte[] result;
			if (((result = this.usb.ReadReport()) == null) || !this.usb.UsbCheckProtocol(ref result))
			{
				return E_ERROR_TYPE.ERROR_PROTOCOL;
			}

			if ((result[1] == 0) && (result[2] == 2))
			{
				return E_ERROR_TYPE.NO_ERROR;
			}

			return E_ERROR_TYPE.ERROR_DOWNLOAD_INFO;
		}

		/// <summary>
		/// Final download check: the command, the ROM, config and EEPROM lengths, then CRC32s of
		/// ROM, config bytes and EEPROM, each started from 0xFFFFFFFF. Byte 0 is set last from
		/// index, which ends at 21. Without EEPROM the third CRC stays 0xFFFFFFFF.
		/// </summary>
		public E_ERROR_TYPE SendVerifyDownload()
		{
			int index = 0;
			byte[] dateBuf = new byte[Global.MAX_OUTPUT_DATA_LEN];
			index = 1;
			dateBuf[index++] = Global.CMD_DOWNLOAD_VERIFY;
			uint checkSum;
			// rom Length
			Int32 romLength = Global.mcu.RomDatas.Count;
			dateBuf[index++] = (byte)(romLength & 0xff);
			dateBuf[index++] = (byte)((romLength >> 8) & 0xff);
			dateBuf[index++] = (byte)((romLength >> 0x10) & 0xff);

			// config length
			Int32 configLength = Global.mcu.CfgDataProcessor.GetConfigByteLength();
			dateBuf[index++] = (byte)(configLength & 0xff);
			dateBuf[index++] = (byte)((configLength >> 8) & 0xff);

			// EEDATA Length
			Int32 eeDataLen = Global.mcu.EeDatas.Count;
			dateBuf[index++] = (byte)(eeDataLen & 0xff);
			dateBuf[index++] = (byte)((eeDataLen >> 8) & 0xff);

			checkSum = uint.MaxValue;
			checkSum = Global.GetCRC32(checkSum, Global.mcu.RomDatas);
			dateBuf[index++] = (byte)(checkSum & 0xff);
			dateBuf[index++] = (byte)((checkSum >> 8) & 0xff);
			dateBuf[index++] = (byte)((checkSum >> 16) & 0xff);
			dateBuf[index++] = (byte)((checkSum >> 24) & 0xff);

			checkSum = uint.MaxValue;
			checkSum = Global.GetCRC32(checkSum, Global.mcu.CfgDataProcessor.GetConfigByteDatas());
			dateBuf[index++] = (byte)(checkSum & 0xff);
			dateBuf[index++] = (byte)((checkSum >> 8) & 0xff);
			dateBuf[index++] = (byte)((checkSum >> 16) & 0xff);
			dateBuf[index++] = (byte)((checkSum >> 24) & 0xff);

			checkSum = uint.MaxValue;
			if (Global.mcu.EepromSize > 0)
			{
				checkSum = Global.GetCRC32(checkSum, Global.mcu.EeDatas);
			}
			dateBuf[index++] = (byte)(checkSum & 0xff);
			dateBuf[index++] = (byte)((checkSum >> 8) & 0xff);
			dateBuf[index++] = (byte)((checkSum >> 16) & 0xff);
			dateBuf[index++] = (byte)((checkSum >> 24) & 0xff);

			dateBuf[0] = (byte)index;
			this.usb.UsbSetProtocol(ref dateBuf);
			this.usb.WriteReport(dateBuf);
			byte[] result;
			if (((result = this.usb.ReadReport()) == null) || !this.usb.UsbCheckProtocol(ref result))
			{
				return E_ERROR_TYPE.ERROR_PROTOCOL;
			}

			if ((result[1] == 0) && (result[2] == 2))
			{
				return E_ERROR_TYPE.NO_ERROR;
			}

			return E_ERROR_TYPE.ERROR_DOWNLOAD_VERIFY;
		}

		/// <summary>
		/// Waits about delayTime ms while pumping Windows messages, so UI events keep being
		/// handled. The timer is created once and reused with a new Interval. Elapsed fires on a
		/// thread-pool thread and only sets delayFlag.
		/// </summary>
		public void Delay(int delayTime)
		{
			this.delayFlag = false;
			if (this.delayTimer == null)
			{
				this.delayTimer = new System.Timers.Timer(delayTime);
				this.delayTimer.Elapsed += new ElapsedEventHandler(this.OnDelayTimerEvent);
			}
			else
			{
				this.delayTimer.Interval = delayTime;
			}

			// AutoReset keeps its default, so the timer goes on firing until Enabled is cleared
			// after the loop.
			this.delayTimer.Enabled = true;
			while (!this.delayFlag)
			{
				Application.DoEvents();
			}

			this.delayTimer.Enabled = false;
		}

		private void OnDelayTimerEvent(object source, ElapsedEventArgs e)
		{
			this.delayFlag = true;
		}
	}


}
