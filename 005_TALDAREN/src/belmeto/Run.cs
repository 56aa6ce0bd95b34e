/*
 * Drives each user-level operation against the programmer over USB and reports the outcome to the
 * output log: read, verify, download, EEPROM read and verify, and the version query. A public
 * entry point checks the connection, calls a private Start* routine and passes the returned error
 * code to ProcessErrorMessage. Most Start* routines first run CommonProcess, which opens USB and
 * announces the MCU type. They then move data through SendCmd, which shares this class's Usb
 * instance. A successful run sends the OK end-of-work command and calls Destroy. A failing Start*
 * returns early and leaves the fail end-of-work command to ProcessErrorMessage. Chip data and
 * settings are read from and written to the shared Global.mcu.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace belmeto
{
	public class Run
	{
		/// <summary>
		/// Single USB channel to the programmer. It is also handed to sendCmd, so both classes
		/// write and read on the same connection.
		/// </summary>
		private Usb usb;
		private SendCmd sendCmd;
		public Run()
		{
			// The Usb is built once per Run from the global VID/PID. Destroy releases it, and
			// every Start* routine calls StartUsb before talking to the device.
			this.usb = new Usb(Global.VID, Global.PID);
			this.sendCmd = new SendCmd(this.usb);
		}

		public bool CheckDeviceConnect()
		{
			return this.usb.CheckDeviceConnect();
		}

		public void ReadData()
		{
			if (CheckDeviceConnectState())
			{
				E_ERROR_TYPE errType = this.StartReadData();
				this.ProcessErrorMessage(errType);
			}
		}

		public void Verify()
		{
			if (CheckDeviceConnectState())
			{
				// One InvalidDatas collects both ROM and config mismatches. The report label
				// follows whichever section was being checked when verification stopped.
				InvalidDatas invalidDatas = new InvalidDatas(Global.mcu.McuType, DataType.Rom);
				E_ERROR_TYPE errType = this.StartVerifyData(invalidDatas);
				this.ProcessErrorMessage(errType);
				// Runs on success too; with no mismatches it logs and marks nothing.
				this.ReportVerifyInvalidDatas(invalidDatas);
			}
		}

		public void Download()
		{
			if (CheckDeviceConnectState())
			{
				E_ERROR_TYPE errType = this.StartDownload();
				this.ProcessErrorMessage(errType);
			}
		}

		public void ReadEeprom()
		{
			if (CheckDeviceConnectState())
			{
				InvalidDatas invalidDatas = new InvalidDatas(Global.mcu.McuType, DataType.Rom);
				E_ERROR_TYPE errType = this.StartReadEeprom();
				this.ProcessErrorMessage(errType);
			}
		}

		public void VerifyEE()
		{
			if (CheckDeviceConnectState())
			{
				InvalidDatas invalidDatas = new InvalidDatas(Global.mcu.McuType, DataType.Eeprom);
				E_ERROR_TYPE errType = this.StartVerifyEE(invalidDatas);
				this.ProcessErrorMessage(errType);
				this.ReportVerifyInvalidDatas(invalidDatas);
			}
		}

		public void Destroy()
		{
			this.usb.Destroy();
		}

		// 获取烧写器版本信息
		public void GetWriterBsicInfo()
		{
			// Decrypts the file at Global.WriterLitePath and decodes the version stamp found at
			// offset 0x808. That stamp is compared with what the connected programmer reports.
			byte[] buffer = Global.DESDecrypt(Global.WriterLitePath);
			string vers = this.GetVerFromCode(buffer, 0x808);
			string s4 = "烧写器固件和软件固件版本不一致";
			string s3 = "烧写器固件版本：";
			string s2 = "软件固件版本：";
			// USB must be started before the version request. This method does not call Destroy
			// afterwards.
			this.usb.StartUsb();
			if (this.SendReadVersionCmd())
			{
				FrmOutput.Instance.LogAppend("烧录器已经连接！", System.Drawing.Color.Black);
				FrmOutput.Instance.LogAppend("烧录器版本：" + Global.WriterAppVersion, System.Drawing.Color.Black);
				// Plain string comparison of two GetVerFromCode results, so any difference,
				// including the date part, raises the mismatch message box.
				if (vers != Global.WriterAppVersion)
				{
					Global.ShowMessage(s4 + "\r\n" + s3 + Global.WriterAppVersion + "\r\n" + s2 + vers);
				}
			}
			else
			{
				FrmOutput.Instance.LogAppend("读取版本号错误！", System.Drawing.Color.Red);
				// A failed version read still closes the session with the fail end-of-work
				// command.
				this.SendStopDeviceCmd(E_STOP_DEVICE_MODE.ALL_FAIL_MODE);
			}
		}

		private E_ERROR_TYPE StartReadData()
		{
			E_ERROR_TYPE errType = E_ERROR_TYPE.NO_ERROR;

			// CommonProcess both opens USB and sends the online MCU type. Any result other than
			// NO_ERROR aborts before reading.
			if ((errType = this.CommonProcess()) != E_ERROR_TYPE.NO_ERROR)
			{
				return errType;
			}

			FrmOutput.Instance.LogAppend("Reading...");
			byte[] datas = null;
			// Reads exactly as many bytes as the in-memory ROM image holds, so the image size for
			// the current MCU decides the read length.
			if (!this.sendCmd.SendReadDataCmd(Global.CMD_READ_DATA, Global.mcu.RomDatas.Count, out datas))
			{
				return E_ERROR_TYPE.ERROR_READ_DATA;
			}
			Global.mcu.SetRomDatas(datas, 0);
			// The ROM hex view is refreshed before config is read, so it shows the new ROM even if
			// the config read then fails.
			DelegateCollection.OnLoadHexByteProvider(DataType.Rom);

			byte[] configData = null;
			if (!this.sendCmd.SendReadDataCmd(Global.CMD_READ_CONFIG, Global.mcu.CfgDataProcessor.GetConfigByteLength(), out configData))
			{
				return E_ERROR_TYPE.ERROR_READ_CONFIG;
			}
			Global.mcu.SetConfigDatas(new List<byte>(configData), 0);

			FrmOutput.Instance.LogAppend("Read OK!", System.Drawing.Color.Black);
			// Pumps the UI message queue so the log line is handled before the config-change
			// handlers run.
			Application.DoEvents();

			DelegateCollection.OnConfigDatasChanged();

			// The success path closes the session itself. Failures are closed by
			// ProcessErrorMessage in fail mode.
			this.SendStopDeviceCmd(E_STOP_DEVICE_MODE.ALL_OK_MODE);
			this.Destroy();
			return errType;
		}

		private E_ERROR_TYPE StartVerifyData(InvalidDatas invalidDatas)
		{
			E_ERROR_TYPE errType = E_ERROR_TYPE.NO_ERROR;


			if ((errType = this.CommonProcess()) != E_ERROR_TYPE.NO_ERROR)
			{
				return errType;
			}

			FrmOutput.Instance.LogAppend("Verifying...");
			// ROM is compared first. A ROM mismatch returns ERROR_VERIFY without checking config.
			if (!this.VerifyData(Global.CMD_READ_DATA, invalidDatas))
			{
				return E_ERROR_TYPE.ERROR_VERIFY;
			}

			// The same InvalidDatas is reused for config, so this type switch decides how
			// ReportVerifyInvalidDatas labels any mismatches found from here on.
			invalidDatas.InvalidDataType = DataType.Config;
			if (!this.VerifyConfigData(Global.CMD_READ_CONFIG, invalidDatas))
			{
				return E_ERROR_TYPE.ERROR_VERIFY;
			}

			FrmOutput.Instance.LogAppend("Verify OK!", System.Drawing.Color.Black);
			Application.DoEvents();

			this.SendStopDeviceCmd(E_STOP_DEVICE_MODE.ALL_OK_MODE);
			this.Destroy();
			return errType;
		}

		/// <summary>
		/// Builds one log block: a header with the mismatch count labelled by InvalidDataType, then
		/// one line per address with file and IC values. All addresses are also passed to the UI
		/// for marking. Example: a mismatch at 0x1A2 prints as 0001A2H. With no mismatches nothing
		/// is logged or marked.
		/// </summary>
		private void ReportVerifyInvalidDatas(InvalidDatas invalidDatas)
		{
			StringBuilder strInvalidDatas = new StringBuilder();
			if (invalidDatas.InvalidDataPairs.Count > 0)
			{
				switch (invalidDatas.InvalidDataType)
				{
					case DataType.Rom:
						strInvalidDatas.AppendFormat("Invalid Rom Data Count: {0}\n", invalidDatas.InvalidDataPairs.Count);
						break;
					case DataType.Config:
						strInvalidDatas.AppendFormat("Invalid Config Data Count: {0}\n", invalidDatas.InvalidDataPairs.Count);
						break;
					case DataType.Eeprom:
						strInvalidDatas.AppendFormat("Invalid EEPROM Data Count: {0}\n", invalidDatas.InvalidDataPairs.Count);
						break;
					default:
						break;
				}

                List<long> invalidDataAddresses = new List<long>();
                foreach (var item in invalidDatas.InvalidDataPairs)
                {
                    invalidDataAddresses.Add(item.Key);
                    strInvalidDatas.AppendFormat("Data Address: {0:X6}H; File Data: {1}; IC Data: {2}\r\n", item.Key, item.Value.OriginData, item.Value.McuData);
                }

                DelegateCollection.OnMarkInvalidData(invalidDataAddresses, invalidDatas.InvalidDataType);
			}

			if (strInvalidDatas.Length > 0)
			{
				FrmOutput.Instance.LogAppend(strInvalidDatas.ToString());
			}
		}

		/// <summary>
		/// Config-only read with the same handshake as the full read. It stores the bytes but does
		/// not raise OnConfigDatasChanged.
		/// </summary>
		private E_ERROR_TYPE StartReadConfigData()
		{
			E_ERROR_TYPE errType = E_ERROR_TYPE.NO_ERROR;


			if ((errType = this.CommonProcess()) != E_ERROR_TYPE.NO_ERROR)
			{
				return errType;
			}

			FrmOutput.Instance.LogAppend("Reading...");
			byte[] configData = null;
			if (!this.sendCmd.SendReadDataCmd(Global.CMD_READ_CONFIG, Global.mcu.CfgDataProcessor.GetConfigByteLength(), out configData))
			{
				return E_ERROR_TYPE.ERROR_READ_CONFIG;
			}

			FrmOutput.Instance.LogAppend("Read Config OK!");
			Application.DoEvents();

			Global.mcu.SetConfigDatas(new List<byte>(configData), 0);

			this.SendStopDeviceCmd(E_STOP_DEVICE_MODE.ALL_OK_MODE);
			this.Destroy();
			return errType;
		}

		private E_ERROR_TYPE StartVerifyEE(InvalidDatas invalidDatas)
		{
			E_ERROR_TYPE errType = E_ERROR_TYPE.NO_ERROR;


			if ((errType = this.CommonProcess()) != E_ERROR_TYPE.NO_ERROR)
			{
				return errType;
			}

			FrmOutput.Instance.LogAppend("Verify Eedata...");
			// A chip with EepromSize 0 gets a message box and the fail end-of-work command, yet
			// NO_ERROR is returned, so ProcessErrorMessage logs nothing.
			if (Global.mcu.EepromSize > 0)
			{
				if (!this.VerifyEedata(Global.CMD_READ_EEDATA, invalidDatas))
				{
					// A mismatch is reported as ERROR_SEND_EEDATA, which ProcessErrorMessage logs
					// as a write failure.
					return E_ERROR_TYPE.ERROR_SEND_EEDATA;
				}
				// Delay keeps handling UI messages while it waits 50 ms.
				this.sendCmd.Delay(50);

				FrmOutput.Instance.LogAppend("Verify Eedata OK!");
				Application.DoEvents();

				this.sendCmd.Delay(50);

				this.SendStopDeviceCmd(E_STOP_DEVICE_MODE.ALL_OK_MODE);
			}
			else
			{
				MessageBox.Show("该芯片没有内部Eedata!");
				this.SendStopDeviceCmd(E_STOP_DEVICE_MODE.ALL_FAIL_MODE);
			}

			this.Destroy();
			return E_ERROR_TYPE.NO_ERROR;
		}

		/// <summary>
		/// Skips the online MCU-type handshake. It opens USB and sends the offline info packet
		/// first, then ROM, config, optional EEPROM and a final verify packet of CRC32 values. The
		/// first failing step's code is returned.
		/// </summary>
		private E_ERROR_TYPE StartDownload()
		{
			E_ERROR_TYPE errType = E_ERROR_TYPE.NO_ERROR;

			this.usb.StartUsb();

			FrmOutput.Instance.LogAppend("Downloading...");

			if ((errType = this.sendCmd.SendMcutypeOfflineInfo1()) != E_ERROR_TYPE.NO_ERROR)
			{
				return errType;
			}

			if ((errType = this.sendCmd.SendData()) != E_ERROR_TYPE.NO_ERROR)
			{
				return errType;
			}

			if ((errType = this.sendCmd.SendConfig()) != E_ERROR_TYPE.NO_ERROR)
			{
				return errType;
			}

			// EEPROM data is only sent when the chip has EEPROM. The info and verify packets still
			// carry EeDatas.Count either way.
			if (Global.mcu.EepromSize > 0)
			{
				if ((errType = this.sendCmd.SendEEData()) != E_ERROR_TYPE.NO_ERROR)
				{
					return errType;
				}
			}

			if ((errType = this.sendCmd.SendVerifyDownload()) != E_ERROR_TYPE.NO_ERROR)
			{
				return errType;
			}

			FrmOutput.Instance.LogAppend("Download OK!", System.Drawing.Color.Black);
			Application.DoEvents();

			this.SendStopDeviceCmd(E_STOP_DEVICE_MODE.ALL_OK_MODE);
			this.Destroy();
			return E_ERROR_TYPE.NO_ERROR;
		}

		private E_ERROR_TYPE StartReadEeprom()
		{
			E_ERROR_TYPE errType = E_ERROR_TYPE.NO_ERROR;

			if ((errType = this.CommonProcess()) != E_ERROR_TYPE.NO_ERROR)
			{
				return errType;
			}

			FrmOutput.Instance.LogAppend("Reading Eedata...");
			// Handles a chip without EEPROM the same way as StartVerifyEE: message box, fail stop,
			// NO_ERROR returned.
			if (Global.mcu.EepromSize > 0)
			{
				byte[] datas = null;
				// The read length comes from EeDatas.Count, not from EepromSize.
				if (!this.sendCmd.SendReadDataCmd(Global.CMD_READ_EEDATA, Global.mcu.EeDatas.Count, out datas))
				{
					return E_ERROR_TYPE.ERROR_READ_EEDATA;
				}
				Global.mcu.SetEEDatas(datas, 0);
				DelegateCollection.OnLoadHexByteProvider(DataType.Eeprom);

				FrmOutput.Instance.LogAppend("Read Eedata OK!");
				Application.DoEvents();

				this.SendStopDeviceCmd(E_STOP_DEVICE_MODE.ALL_OK_MODE);
			}
			else
			{
				MessageBox.Show("该芯片没有内部Eedata!");
				this.SendStopDeviceCmd(E_STOP_DEVICE_MODE.ALL_FAIL_MODE);
			}

			this.Destroy();
			return E_ERROR_TYPE.NO_ERROR;
		}


		/// <summary>
		/// Opens USB and identifies the target chip to the programmer. Every read and verify
		/// routine runs this before any data command.
		/// </summary>
		private E_ERROR_TYPE CommonProcess()
		{
			this.usb.StartUsb();
			return this.sendCmd.SendMcutypeOnlineCmd(Global.mcu);
		}

		private bool VerifyData(byte cmd, InvalidDatas invalidDatas)
		{
			return this.sendCmd.VerifyData(cmd, Global.mcu.RomDatas, invalidDatas);
		}

		private bool VerifyEedata(byte cmd, InvalidDatas invalidDatas)
		{
			return this.sendCmd.VerifyData(cmd, Global.mcu.EeDatas, invalidDatas);
		}

		/// <summary>
		/// Config is compared in the byte form produced by CfgDataProcessor, the same form
		/// SendConfig downloads.
		/// </summary>
		private bool VerifyConfigData(byte cmd, InvalidDatas invalidDatas)
		{
			return this.sendCmd.VerifyData(cmd, Global.mcu.CfgDataProcessor.GetConfigByteDatas(), invalidDatas);
		}

		/// <summary>
		/// Returns at once on NO_ERROR. Any other code first sends the fail end-of-work command,
		/// then logs a red line when the code has a case. ERROR_READ_CONFIG and codes without a
		/// case, such as ERROR_PROTOCOL, are closed out with no log line.
		/// </summary>
		private void ProcessErrorMessage(E_ERROR_TYPE errType)
		{
			if (errType == E_ERROR_TYPE.NO_ERROR || this.sendCmd == null)
			{
				return;
			}
			this.SendStopDeviceCmd(E_STOP_DEVICE_MODE.ALL_FAIL_MODE);

			switch (errType)
			{
				case E_ERROR_TYPE.ERROR_DISCONNECT:
					FrmOutput.Instance.LogAppend(string.Format("The Writer for {0} not found!", Global.mcu.Name), System.Drawing.Color.Red);
					break;
				case E_ERROR_TYPE.ERROR_MCU_TYPE:
					FrmOutput.Instance.LogAppend("MCU Type Error!", System.Drawing.Color.Red);
					break;
				case E_ERROR_TYPE.ERROR_BLANK:
					FrmOutput.Instance.LogAppend("Erase Fail!", System.Drawing.Color.Red);
					break;
				case E_ERROR_TYPE.ERROR_SEND_DATA:
					FrmOutput.Instance.LogAppend("Program Fail!", System.Drawing.Color.Red);
					break;
				case E_ERROR_TYPE.ERROR_SEND_EEDATA:
					FrmOutput.Instance.LogAppend("Write eedata Fail!", System.Drawing.Color.Red);
					break;
				case E_ERROR_TYPE.ERROR_READ_EEDATA:
					FrmOutput.Instance.LogAppend("Read eedata Fail!", System.Drawing.Color.Red);
					break;
				case E_ERROR_TYPE.ERROR_SEND_CONFIG:
					FrmOutput.Instance.LogAppend("Config Fail!", System.Drawing.Color.Red);
					break;
				case E_ERROR_TYPE.ERROR_NO_MCU:
					FrmOutput.Instance.LogAppend("MCU Connect Fail!", System.Drawing.Color.Red);
					break;
				case E_ERROR_TYPE.ERROR_VERIFY:
					FrmOutput.Instance.LogAppend("Verify Fail!", System.Drawing.Color.Red);
					break;
				case E_ERROR_TYPE.ERROR_READ_DATA:
					FrmOutput.Instance.LogAppend("Read Fail!", System.Drawing.Color.Red);
					break;
				case E_ERROR_TYPE.ERROR_DOWNLOAD_VERIFY:
					FrmOutput.Instance.LogAppend("Download Verify Fail!", System.Drawing.Color.Red);
					break;
				case E_ERROR_TYPE.ERROR_DOWNLOAD_INFO:
					FrmOutput.Instance.LogAppend("Download Info Fail!", System.Drawing.Color.Red);
					break;
				case E_ERROR_TYPE.ERROR_DOWNLOAD_ROM:
					FrmOutput.Instance.LogAppend("Download ROM Fail!", System.Drawing.Color.Red);
					break;
				case E_ERROR_TYPE.ERROR_DOWNLOAD_CONFIG:
					FrmOutput.Instance.LogAppend("Download CONFIG Fail!", System.Drawing.Color.Red);
					break;
				case E_ERROR_TYPE.ERROR_DOWNLOAD_EE:
					FrmOutput.Instance.LogAppend("Download EEDATA Fail!", System.Drawing.Color.Red);
					break;
				case E_ERROR_TYPE.ERROR_READ_CONFIG:
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Three-byte packet: length 3, CMD_END_WORK, then CMD_END_WORK again for success or
		/// CMD_END_WORK + 1 for failure. The reply is read but not examined.
		/// </summary>
		private void SendStopDeviceCmd(E_STOP_DEVICE_MODE type)
		{
			byte[] buffer = new byte[Global.MAX_OUTPUT_DATA_LEN];

			buffer[0] = 3;
			buffer[1] = Global.CMD_END_WORK;

			if (type == E_STOP_DEVICE_MODE.ALL_OK_MODE)
			{
				buffer[2] = Global.CMD_END_WORK;
			}
			else
			{
				buffer[2] = (byte)(Global.CMD_END_WORK + 1);
			}

			this.usb.UsbSetProtocol(ref buffer);
			this.usb.WriteReport(buffer);
			this.usb.ReadReport();
		}

		/// <summary>
		/// Sends a two-byte version request. When the reply passes UsbCheckProtocol and echoes
		/// CMD_READ_VERSION in byte 1, the Global writer fields are filled from fixed offsets.
		/// Otherwise it returns false and leaves those fields untouched.
		/// </summary>
		private bool SendReadVersionCmd()
		{
			bool result = false;
			byte[] buffer;
			byte[] sendBuf = new byte[Global.MAX_OUTPUT_DATA_LEN];
			sendBuf[0] = 2;
			sendBuf[1] = Global.CMD_READ_VERSION;
			this.usb.UsbSetProtocol(ref sendBuf);
			this.usb.WriteReport(sendBuf);
			if (((buffer = this.usb.ReadReport()) != null) && this.usb.UsbCheckProtocol(ref buffer) && (buffer[1] == Global.CMD_READ_VERSION))
			{
				Global.WriterAppVersion = this.GetVerFromCode(buffer, 22);
				// The hardware version and writer id are little-endian 32-bit values at bytes
				// 26–29 and 2–5. The id is padded to nine digits, so 1234 becomes 000001234.
				Global.WriterHardwareVersion = string.Format("V{0} -- ", ((((buffer[29] << 24) + (buffer[28] << 16)) + (buffer[27] << 8)) + buffer[26]));
				Global.WriterBootVersion = this.GetVerFromCode(buffer, 18);
				Global.WriterId = ((((buffer[5] << 24) + (buffer[4] << 16)) + (buffer[3] << 8)) + buffer[2]).ToString("D9");
				result = true;
			}
			return result;
		}

		/// <summary>
		/// Decodes four bytes at startaddr: +3 is the major number, +2 the two-digit minor, and
		/// +0/+1 a little-endian code. That code splits as day = code % 31, months = code / 31,
		/// month = months % 12, year = months / 12. Example: bytes 100, 0, 5, 2 give code 100, day
		/// 7 and months 3, so the result is " V2.05-000407", with the month printed plus one.
		/// </summary>
		private string GetVerFromCode(byte[] code, int startaddr)
		{
			string vers;
			uint year;
			uint month;
			int dateCode = (code[startaddr + 1] * 0x100) + code[startaddr];
			uint day = ((uint)dateCode) % 0x1f;
			uint totalMonths = ((uint)dateCode) / 0x1f;
			month = totalMonths % 12;
			year = totalMonths / 12;
			vers = year.ToString("D2");
			vers = vers + ((month + 1)).ToString("D2");
			vers = vers + day.ToString("D2");
			return string.Format(" V{0}.{1}-{2}", code[startaddr + 3].ToString(), code[startaddr + 2].ToString("D2"), vers);
		}

		/// <summary>
		/// When the probe fails, logs the not-found message with the selected MCU name. Callers
		/// then skip the operation, so no stop command is sent.
		/// </summary>
		private bool CheckDeviceConnectState()
		{
			bool connFlag = true;
			if (!this.usb.CheckDeviceConnect())
			{
				FrmOutput.Instance.LogAppend(string.Format("The Writer for {0} not found!", Global.mcu.Name), System.Drawing.Color.Red);
				connFlag = false;
			}

			return connFlag;
		}

	}
}
