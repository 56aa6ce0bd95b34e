/*
 * Holds a binary image as a byte list, filled from a file by ReadDatas or from a caller's list,
 * and written back by SaveFile. Each provider property copies those bytes over the start of a
 * shared Global.mcu buffer (ROM, boot ROM or EEPROM) and wraps that buffer in a new
 * DynamicByteProvider. A file-backed instance needs ReadDatas first; until then the list is empty
 * and the buffer comes back unchanged.
 */
using System.IO;
using System.Collections.Generic;
using TALDAREN.Forms;
namespace belmeto
{
    public class BinFileDataProcessor : IFileDataProcessor
    {
        private string _fileName;

        /// <summary>
        /// ReadDatas appends to this list without clearing it, so calling it twice leaves two
        /// copies of the file back to back.
        /// </summary>
        private List<byte> _datas = new List<byte>();
        public BinFileDataProcessor(string fileName)
        {
            _fileName = fileName;
        }

        public BinFileDataProcessor(string fileName, List<byte> datas)
        {
            _fileName = fileName;
            _datas.Clear();
            _datas.AddRange(datas);
        }

        public DynamicByteProvider RomByteProvider
        {
            get 
            {
                // Copies up to the shorter length: a 100-byte image over a 4096-byte ROM replaces
                // bytes 0 to 99 and leaves the rest as they were, and image bytes past the ROM
                // size are dropped. Every read of the property repeats the copy.
                for (int index = 0; index < Global.mcu.RomDatas.Count && index < _datas.Count; index++)
                {
                    Global.mcu.RomDatas[index] = _datas[index];
                }
                return new DynamicByteProvider(Global.mcu.RomDatas); 
            }
        }
        public DynamicByteProvider BootRomByteProvider
        {
            get
            {
                // An empty boot ROM buffer gives null instead of a provider.
                if (Global.mcu.BootRomDatas.Count > 0)
                {
                    for (int index = 0; index < Global.mcu.BootRomDatas.Count && index < _datas.Count; index++)
                    {
                        Global.mcu.BootRomDatas[index] = _datas[index];
                    }
                    return new DynamicByteProvider(Global.mcu.BootRomDatas);
                }
                return null;
            }
        }
        public DynamicByteProvider EepromByteProvider
        {
            get 
            {
                if (Global.mcu.EeDatas.Count > 0)
                {
                    for (int index = 0; index < Global.mcu.EeDatas.Count && index < _datas.Count; index++)
                    {
                        Global.mcu.EeDatas[index] = _datas[index];
                    }
                    return new DynamicByteProvider(Global.mcu.EeDatas); 
                }
                return null;
            }
        }
        public bool ReadDatas()
        {
            // Reads one byte at a time until EndOfStreamException, which is the normal way out of
            // the loop; other failures, such as a missing file, propagate.
            BinaryReader br = new BinaryReader(new FileStream(_fileName, FileMode.Open, FileAccess.Read));
            
            try
            {
                while (true)
                {
                    _datas.Add(br.ReadByte());
                }
            }
            catch (EndOfStreamException)
            {
                
            }
            finally
            {
                br.Close();
            }
            return true;
        }
        public void SaveFile()
        {
            BinaryWriter bw = new BinaryWriter(new FileStream(_fileName, FileMode.Create, FileAccess.Write));
            try
            {
                bw.Write(_datas.ToArray());
            }
            catch (EndOfStreamException)
            {
            }
            finally
            {
                bw.Close();
            }
        }
    }
}
