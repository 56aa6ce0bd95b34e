/*
 * Saves and loads a chip project as a binary stream of tagged records, each a one-byte
 * FileDataType tag, a four-byte little-endian length and that many payload bytes. SaveFile has
 * FormatDatas build the whole record stream from Global.mcu and the two Global.OfflineOption
 * bytes, then writes it in one go. ReadDatas parses the same stream back into Global.mcu and
 * rebuilds those two option bytes. SetDataSize and GetDataSize are the matching writer and reader
 * of the length prefix. The byte-provider properties only wrap the current Global.mcu lists, so
 * they show whatever the last read or edit left there.
 */
using TALDAREN.Forms;
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

namespace belmeto
{
    class CfgFileDataProcessor : IFileDataProcessor
    {
        private string _fileName = null;
        private string _mcuName = null;
        /// <summary>
        /// Width in bytes of every record's length prefix, shared by SetDataSize and GetDataSize,
        /// so changing it changes the file format.
        /// </summary>
        private readonly int DataSizeLength = 4;

        private List<byte> _romDatas = new List<byte>();
        private List<byte> _eepromDatas = new List<byte>();

        /// <summary>
        /// Raised at the end of a successful ReadDatas so listeners can refresh from the newly
        /// loaded Global.mcu and option bytes; it is not raised when the chip name is rejected or
        /// parsing throws.
        /// </summary>
        public event Action UpdateControlValue;

        public CfgFileDataProcessor(string fileName)
        {
            this._fileName = fileName;
        }

        /// <summary>
        /// Wraps the current chip's ROM list; a new provider is built on each get.
        /// </summary>
        public DynamicByteProvider RomByteProvider
        {
            get
            {
                return new DynamicByteProvider(Global.mcu.RomDatas);
            }
        }
        /// <summary>
        /// Returns null rather than an empty provider when the chip has no boot ROM bytes, so
        /// callers must check for null.
        /// </summary>
        public DynamicByteProvider BootRomByteProvider
        {
            get
            {
                if (Global.mcu.BootRomDatas.Count > 0)
                    return new DynamicByteProvider(Global.mcu.BootRomDatas);
                else
                    return null;
            }
        }
        /// <summary>
        /// Same null-when-empty rule as BootRomByteProvider, applied to the EEPROM list.
        /// </summary>
        public DynamicByteProvider EepromByteProvider
        {
            get
            {
                if (Global.mcu.EeDatas.Count > 0)
                    return new DynamicByteProvider(Global.mcu.EeDatas);
                else
                    return null;
            }
        }

        /// <summary>
        /// Reads the whole file into memory, then walks it record by record. It returns false only
        /// when the chip name is not in Global.McuNameList; a truncated prefix or a length running
        /// past the data makes GetDataSize throw InvalidDataException instead.
        /// </summary>
        public bool ReadDatas()
        {
            using (BinaryReader br = new BinaryReader(File.Open(this._fileName, FileMode.Open, FileAccess.Read, FileShare.Read)))
            {
                List<byte> datas = new List<byte>();
                try
                {
                    // Collects bytes until BinaryReader throws EndOfStreamException, which is the
                    // only exit from this loop.
                    while (true)
                    {
                        datas.Add(br.ReadByte());
                    }
                }
                catch (EndOfStreamException)
                {
                    //跳出循环
                }

                int offset = 0;
                int i = 0;
                int dataSize = 0;
                byte tmp = 0;
                string mcuName = string.Empty;

                // Both option accumulators start at 128 (0x80), so bit 7 is set in each result
                // whatever the file holds; records only OR further bits in.
                int writerOption = 128;
                int writerOption1 = 128;

                FileDataType dataType = FileDataType.UnknownDataType;
                while (offset < datas.Count)
                {
                    // The tag is a single byte; an unrecognised tag falls to default and consumes
                    // only itself, so the byte after it is taken as the next tag.
                    dataType = (FileDataType)datas[offset++];
                    switch (dataType)
                    {
                        case FileDataType.McuName:
                            {
                                // Each payload byte becomes one character through
                                // Global.AsciiToChar, matching the one-byte-per-character ASCII
                                // encoding in FormatDatas.
                                this.GetDataSize(datas, ref offset, ref dataSize);
                                StringBuilder sb = new StringBuilder();
                                for (i = 0; i < dataSize; i++)
                                {
                                    tmp = datas[offset + i];
                                    sb.Append(Global.AsciiToChar(tmp));
                                }
                                offset += dataSize;
                                mcuName = sb.ToString();

                                // The chip is loaded as soon as its name record is met, so data
                                // records after it apply to that chip; an unknown name aborts the
                                // read before the option bytes or UpdateControlValue are touched.
                                if (Global.McuNameList.Contains(mcuName))
                                {
                                    Global.mcu.GetMcuDataInfo(mcuName);
                                }
                                else
                                {
                                    Global.ShowMessage(string.Format("您目前使用的版本暂时不支持芯片类型{0}，请重新选择文件，谢谢！", mcuName));
                                    return false;
                                }
                            }
                            break;
                        case FileDataType.RomData:
                            {
                                this.GetDataSize(datas, ref offset, ref dataSize);

                                // The payload is passed by start offset only; offset is then moved
                                // past dataSize so the next tag is read at the right place.
                                Global.mcu.SetRomDatas(datas, offset);
                                offset += dataSize;
                            }
                            break;
                        case FileDataType.BootRomData:
                            {
                                this.GetDataSize(datas, ref offset, ref dataSize);
                                // A zero-length boot ROM record leaves the chip's boot ROM
                                // untouched.
                                if (dataSize > 0)
                                {
                                    Global.mcu.SetBootRomDatas(datas, offset);
                                    offset += dataSize;
                                }
                            }
                            break;
                        case FileDataType.ConfigData:
                            {
                                this.GetDataSize(datas, ref offset, ref dataSize);

                                Global.mcu.SetConfigDatas(datas, offset);
                                offset += dataSize;
                            }
                            break;
                        case FileDataType.EEPRomData:
                            {
                                this.GetDataSize(datas, ref offset, ref dataSize);
                                if (dataSize > 0)
                                {
                                    Global.mcu.SetEEDatas(datas, offset);
                                    offset += dataSize;
                                }
                            }
                            break;
                        case FileDataType.RollingCode:
                            {
                                this.GetDataSize(datas, ref offset, ref dataSize);
                                if (dataSize > 0)
                                {
                                    // DecodeByteStream is given an exact-size array holding just
                                    // this record's payload.
                                    byte[] bytes = new byte[dataSize];
                                    datas.CopyTo(offset, bytes, 0, dataSize);
                                    Global.mcu.RcodeDatas.DecodeByteStream(bytes);
                                    offset += dataSize;
                                }
                            }
                            break;
                        // Each option case ORs the first payload byte into one bit field,
                        // mirroring the masks in FormatDatas: option 0 holds power at bits 0-2,
                        // erase at bit 3, data region at bit 4 and writer method at bits 5-6;
                        // option 1 holds end method at bits 0-1, OK sound at bit 2 and fail sound
                        // at bit 3. Example: a writer method of 2 gives 2 << 5 = 0x40, so option 0
                        // becomes 0x80 | 0x40 = 0xC0.
                        case FileDataType.PowerDataType:
                            {
                                this.GetDataSize(datas, ref offset, ref dataSize);
                                writerOption |= datas[offset];
                                offset += dataSize;
                            }
                            break;
                        case FileDataType.IsIncludeErase:
                            {
                                this.GetDataSize(datas, ref offset, ref dataSize);
                                writerOption |= (datas[offset] << 3);
                                offset += dataSize;
                            }
                            break;
                        case FileDataType.IsIncludeDataRegion:
                            {
                                this.GetDataSize(datas, ref offset, ref dataSize);
                                writerOption |= (datas[offset] << 4);
                                offset += dataSize;
                            }
                            break;
                        case FileDataType.WriterMethod:
                            {
                                this.GetDataSize(datas, ref offset, ref dataSize);
                                writerOption |= (datas[offset] << 5);
                                offset += dataSize;
                            }
                            break;
                        case FileDataType.EndMethod:
                            {
                                this.GetDataSize(datas, ref offset, ref dataSize);
                                writerOption1 |= datas[offset];
                                offset += dataSize;
                            }
                            break;
                        case FileDataType.IsWriterOkSound:
                            {
                                this.GetDataSize(datas, ref offset, ref dataSize);
                                writerOption1 |= (datas[offset] << 2);
                                offset += dataSize;
                            }
                            break;
                        case FileDataType.IsWriterFailSound:
                            {
                                this.GetDataSize(datas, ref offset, ref dataSize);
                                writerOption1 |= (datas[offset] << 3);
                                offset += dataSize;
                            }
                            break;
                        default:
                            break;
                    }
                }

                // Casting to byte keeps the low eight bits of each accumulator; options absent
                // from the file stay 0, apart from bit 7.
                Global.OfflineOption0 = (byte)writerOption;
                Global.OfflineOption1 = (byte)writerOption1;

                br.Close();

                if (this.UpdateControlValue != null)
                    this.UpdateControlValue();
            }

            return true;
        }
        /// <summary>
        /// FileMode.Create replaces any existing file. A failure is shown to the user and then
        /// rethrown, so callers still see the exception.
        /// </summary>
        public void SaveFile()
        {
            List<byte> data = this.FormatDatas();
            try
            {
                using (BinaryWriter bw = new BinaryWriter(File.Open(this._fileName, FileMode.Create, FileAccess.Write)))
                {
                    bw.Write(data.ToArray());
                    bw.Close();
                }
            }
            catch (Exception ex)
            {
                Global.ShowMessage(ex.Message);
                throw;
            }
        }
        /// <summary>
        /// Builds records in a fixed order: name, ROM, optional boot ROM, config, optional EEPROM,
        /// rolling code, then seven one-byte option records. Boot ROM and EEPROM records are left
        /// out entirely when their lists are empty, and ReadDatas then simply does not touch those
        /// lists.
        /// </summary>
        private List<byte> FormatDatas()
        {
            int i = 0;
            List<byte> fileData = new List<byte>();
            byte[] datas = null;
            //写入MCU Name
            fileData.Add((byte)FileDataType.McuName);
            // Writing the name first means ReadDatas loads the chip description before it meets
            // any data record that follows.
            datas = Encoding.ASCII.GetBytes(Global.mcu.Name);
            this.SetDataSize(datas.Length, fileData);
            for (i = 0; i < datas.Length; i++)
            {
                fileData.Add(datas[i]);
            }

            //写入ROM数据
            fileData.Add((byte)FileDataType.RomData);
            this.SetDataSize(Global.mcu.RomDatas.Count, fileData);
            for (i = 0; i < Global.mcu.RomDatas.Count; i++)
            {
                fileData.Add(Global.mcu.RomDatas[i]);
            }

            //写入BootRom数据
            if (Global.mcu.BootRomDatas.Count > 0)
            {
                fileData.Add((byte)FileDataType.BootRomData);
                this.SetDataSize(Global.mcu.BootRomDatas.Count, fileData);
                for (i = 0; i < Global.mcu.BootRomDatas.Count; i++)
                {
                    fileData.Add(Global.mcu.BootRomDatas[i]);
                }
            }

            //写入config数据
            fileData.Add((byte)FileDataType.ConfigData);
            // Config bytes are produced by the chip's config processor rather than taken from a
            // stored list; ReadDatas hands them back through SetConfigDatas.
            List<byte> bytes = Global.mcu.CfgDataProcessor.GetConfigByteDatas();
            this.SetDataSize(bytes.Count, fileData);
            for (i = 0; i < bytes.Count; i++)
            {
                fileData.Add(bytes[i]);
            }

            //写入EE数据
            if (Global.mcu.EeDatas.Count > 0)
            {
                fileData.Add((byte)FileDataType.EEPRomData);
                this.SetDataSize(Global.mcu.EeDatas.Count, fileData);
                for (i = 0; i < Global.mcu.EeDatas.Count; i++)
                {
                    fileData.Add(Global.mcu.EeDatas[i]);
                }
            }

            //写入滚码数据
            fileData.Add((byte)FileDataType.RollingCode);
            List<byte> bytes_rcode = Global.mcu.RcodeDatas.GetByteStream();
            this.SetDataSize(bytes_rcode.Count, fileData);
            for (i = 0; i < bytes_rcode.Count; i++)
            {
                fileData.Add(bytes_rcode[i]);
            }

            // Each option record has a one-byte payload taken by mask and shift, the inverse of
            // ReadDatas' OR-with-shift. Example: OfflineOption0 = 0xD8 gives power 0xD8 & 0x07 =
            // 0, erase (0xD8 & 0x08) >> 3 = 1, data region (0xD8 & 0x10) >> 4 = 1, and writer
            // method (0xD8 & 0x60) >> 5 = 2.
            int tmp = 0;
            //写入电源选项=Global.OfflineOption0 & 0x07;
            fileData.Add((byte)FileDataType.PowerDataType);
            this.SetDataSize(1, fileData);
            tmp = Global.OfflineOption0 & 0x07;
            fileData.Add((byte)tmp);

            //写入是否包含擦芯片操作
            fileData.Add((byte)FileDataType.IsIncludeErase);
            this.SetDataSize(1, fileData);
            tmp = (Global.OfflineOption0 & 0x08) >> 3;
            fileData.Add((byte)tmp);

            //写入是否包含数据区
            fileData.Add((byte)FileDataType.IsIncludeDataRegion);
            this.SetDataSize(1, fileData);
            tmp = (Global.OfflineOption0 & 0x10) >> 4;
            fileData.Add((byte)tmp);

            //写入烧录方式
            fileData.Add((byte)FileDataType.WriterMethod);
            this.SetDataSize(1, fileData);
            tmp = (Global.OfflineOption0 & 0x60) >> 5;
            fileData.Add((byte)tmp);

            //写入烧录后结束方式 OfflineOption1 & 0x03；
            fileData.Add((byte)FileDataType.EndMethod);
            this.SetDataSize(1, fileData);
            tmp = Global.OfflineOption1 & 0x03;
            fileData.Add((byte)tmp);

            //写入是否关闭烧录OK提示音
            fileData.Add((byte)FileDataType.IsWriterOkSound);
            this.SetDataSize(1, fileData);
            tmp = (Global.OfflineOption1 & 0x04) >> 2;
            fileData.Add((byte)tmp);

            //写入是否关闭烧录失败提示音
            fileData.Add((byte)FileDataType.IsWriterFailSound);
            this.SetDataSize(1, fileData);
            tmp = (Global.OfflineOption1 & 0x08) >> 3;
            fileData.Add((byte)tmp);

            return fileData;
        }
        /// <summary>
        /// Appends dataSize as four little-endian bytes. Example: 300 = 0x0000012C is written as 2C
        /// 01 00 00.
        /// </summary>
        private void SetDataSize(int dataSize, List<byte> datas)
        {
            for (int i = 0; i < DataSizeLength; i++)
            {
                datas.Add((byte)((dataSize >> (i * 8)) & 0xff));
            }
        }
        /// <summary>
        /// Reads the four-byte little-endian length at offset, moves offset past it and returns the
        /// payload length in len. It throws InvalidDataException when fewer than four bytes remain
        /// or when the length exceeds the bytes left after the prefix, so callers can index the
        /// payload without running off the list. Example: 2C 01 00 00 gives 0x2C + (0x01 &lt;&lt;
        /// 8) = 300.
        /// </summary>
        private void GetDataSize(List<byte> datas, ref int offset, ref int len)
        {
            len = 0;
            if (offset < 0 || offset > datas.Count - DataSizeLength)
            {
                throw new InvalidDataException("Invalid cfg file data.");
            }
            byte[] bytes = new byte[DataSizeLength];
            datas.CopyTo(offset, bytes, 0, DataSizeLength);
            for (int i = 0; i < DataSizeLength; i++)
            {
                // A top byte of 0x80 or more shifts into the sign bit and makes len negative,
                // which the check below rejects.
                len += (bytes[i] << (i * 8));
            }
            offset += DataSizeLength;
            if (len < 0 || len > datas.Count - offset)
            {
                throw new InvalidDataException("Invalid cfg file data.");
            }
        }
    }
}
