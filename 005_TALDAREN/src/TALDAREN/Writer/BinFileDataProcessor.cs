/*
 * Loads a file's raw bytes, or takes a given byte list, and copies them onto the start of one of
 * the per-series memory buffers held in Global.WriterData, returning that buffer wrapped in a
 * DynamicByteProvider. Each provider getter writes the first min(buffer length, data length)
 * bytes, leaves the rest of the buffer as it was, and sets IsAddressOutOfRange when the data is
 * longer than the buffer. ReadDatas must fill _datas before a getter is read, because the getters
 * copy whatever the list holds at that moment. SaveFile writes the list back out, replacing the
 * file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TALDAREN.Forms;

namespace TALDAREN.Writer
{
    public class BinFileDataProcessor : IFileDataProcessor
    {
        private String _fileName;
        /// <summary>
        /// ReadDatas appends to this list without clearing it, so it holds the constructor's bytes
        /// (if any) plus every byte read.
        /// </summary>
        private List<byte> _datas = new List<byte>();

        private McuSeriesType _mcuType;

        /// <summary>
        /// The series picks which Global.WriterData entry the provider getters write into; _datas
        /// stays empty until ReadDatas runs.
        /// </summary>
        public BinFileDataProcessor(String fileName, McuSeriesType mcuType)
        {
            this._fileName = fileName;
            this._mcuType = mcuType;
        }

        /// <summary>
        /// AddRange copies the elements, so later changes to the caller's list do not reach this
        /// processor.
        /// </summary>
        public BinFileDataProcessor(String fileName, List<byte> datas)
        {
            this._fileName = fileName;
            this._datas.Clear();
            this._datas.AddRange(datas);
        }

        /// <summary>
        /// Set by whichever provider getter ran last, so it only describes that one memory area.
        /// </summary>
        public bool IsAddressOutOfRange { get; private set; }

        public DynamicByteProvider RomByteProvider
        {
            get
            {
                // Example: a 4096-byte ROM buffer and a 5000-byte file copy 4096 bytes and set the
                // flag; a 100-byte file replaces only bytes 0–99 and the flag stays false.
                for (int i = 0; i < Global.WriterData[_mcuType].RomDatas.Count && i < _datas.Count; i++)
                {
                    Global.WriterData[_mcuType].RomDatas[i] = _datas[i];
                }
                // Reset first so a flag left by an earlier getter does not carry over.
                IsAddressOutOfRange = false;

                if (Global.WriterData[_mcuType].RomDatas.Count < _datas.Count)
                {
                    IsAddressOutOfRange = true;
                }
                // The provider wraps the shared buffer, so reading this property changes global
                // state as well as returning a view of it.
                return new DynamicByteProvider(Global.WriterData[_mcuType].RomDatas);
            }
        }

        public DynamicByteProvider BootRomByteProvider
        {
            get
            {
                for (int i = 0; i < Global.WriterData[_mcuType].BootRomDatas.Count && i < _datas.Count; i++)
                {
                    Global.WriterData[_mcuType].BootRomDatas[i] = _datas[i];
                }
                IsAddressOutOfRange = false;

                if (Global.WriterData[_mcuType].BootRomDatas.Count < _datas.Count)
                {
                    IsAddressOutOfRange = true;
                }
                return new DynamicByteProvider(Global.WriterData[_mcuType].BootRomDatas);
            }
        }

        public DynamicByteProvider EepromByteProvider
        {
            get
            {
                for (int i = 0; i < Global.WriterData[_mcuType].EeDatas.Count && i < _datas.Count; i++)
                {
                    Global.WriterData[_mcuType].EeDatas[i] = _datas[i];
                }

                IsAddressOutOfRange = false;
                if (Global.WriterData[_mcuType].EeDatas.Count < _datas.Count)
                {
                    IsAddressOutOfRange = true;
                }
                return new DynamicByteProvider(Global.WriterData[_mcuType].EeDatas);
            }
        }

        public DynamicByteProvider InfoByteProvider
        {
            get
            {
                for (int i = 0; i < Global.WriterData[_mcuType].InfoDatas.Count && i < _datas.Count; i++)
                {
                    Global.WriterData[_mcuType].InfoDatas[i] = _datas[i];
                }

                IsAddressOutOfRange = false;
                if (Global.WriterData[_mcuType].InfoDatas.Count < _datas.Count)
                {
                    IsAddressOutOfRange = true;
                }
                return new DynamicByteProvider(Global.WriterData[_mcuType].InfoDatas);
            }
        }

        /// <summary>
        /// Reads one byte at a time until ReadByte throws EndOfStreamException at the end of the
        /// file; the finally block closes the reader and its stream whether or not the loop ends
        /// normally.
        /// </summary>
        public void ReadDatas()
        {
            // FileShare.ReadWrite lets the file be opened even while another handle has it open
            // for writing.
            BinaryReader binaryReader = new BinaryReader(new FileStream(_fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
            try
            {
                while (true)
                {
                    _datas.Add(binaryReader.ReadByte());
                }
            }
            catch (EndOfStreamException)
            {
                //breach exception
            }
            finally
            {
                binaryReader.Close();
            }
        }

        public void SaveFile()
        {
            // FileMode.Create makes a new file or truncates an existing one, so the file ends up
            // holding exactly _datas.
            BinaryWriter binaryWriter = new BinaryWriter(new FileStream(_fileName, FileMode.Create, FileAccess.Write));
            try
            {
                binaryWriter.Write(_datas.ToArray());
            }
            catch (EndOfStreamException)
            {
                //breach exception
            }
            finally
            {
                binaryWriter.Close();
            }
        }
    }
}
