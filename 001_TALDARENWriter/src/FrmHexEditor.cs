/*
 * Shows one data area of the MCU series' entry in Global.WriterData in a hex view: ROM, boot ROM
 * or EEPROM, fixed when the window is built. Each action that replaces the contents builds a fresh
 * byte provider for hexBox and then calls OnUpdateCRCAndChecksum, so the shared CRCs and checksum
 * are recomputed and raised to listeners. Such actions are loading the shared lists, opening a hex
 * or bin file, or filling with defaults, zeros or masked random bytes. Byte edits do the same
 * through hexBox_ByteProviderByteChanged. Before a load, CloseFile offers to save unsaved edits
 * through SaveFile, reads the outcome from _saved and disposes the old provider through CleanUp.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using TALDAREN.Forms;
using TALDAREN.Writer.DelegateSet;
using System.IO;
using System.Security.Cryptography;

namespace TALDAREN.Writer
{
    public partial class FrmHexEditor : Form
    {
        #region Construct

        /// <summary>
        /// InitHexBox is given mcuType directly because the fields are only stored after it runs.
        /// Clearing the check box keeps the box read-only, which matches the ReadOnly set in
        /// InitHexBox.
        /// </summary>
        public FrmHexEditor(McuSeriesType mcuType, DataType dataType)
        {
            InitializeComponent();
            this.InitHexBox(mcuType);
            this._mcuType = mcuType;
            this._dataType = dataType;
            this.cbEnableEdit.Checked = false;

        }

        #endregion

        #region Fields

        private McuSeriesType _mcuType;
        /// <summary>
        /// Reader or writer for the file last opened or saved. tsbtnOpen_Click and SaveFile replace
        /// it, and ProcessFileData takes its provider for the current data type.
        /// </summary>
        private IFileDataProcessor _fileDataProcessor;
        private DataType _dataType;
        /// <summary>
        /// Every SaveFile call sets this false at its start and sets it true only after a file has
        /// been written. CloseFile reads it to tell a finished save from a cancelled or failed one.
        /// </summary>
        private bool _saved;

        #endregion

        #region Properties

        /// <summary>
        /// 获取当前的单片机系列类型
        /// Get current MCU series type.
        /// </summary>
        public McuSeriesType McuType
        {
            get
            {
                return this._mcuType;
            }
        }

        /// <summary>
        /// 文件数据处理器
        /// </summary>
        public IFileDataProcessor FileDataProcessor
        {
            get
            {
                return _fileDataProcessor;
            }
            set
            {
                _fileDataProcessor = value;
            }
        }

        #endregion

        #region Methods
        /// <summary>
        /// 显示Hex编辑器
        /// Open HexEdit window.
        /// </summary>
        public void LoadHexByteProvider()
        {
            // A Cancel from CloseFile leaves the current provider and its edits in place.
            // Otherwise the old provider has been disposed, so an empty shared list leaves the box
            // with no provider at all.
            if (this.CloseFile() == DialogResult.Cancel)
                return;
            try
            {
                if (_dataType == DataType.Rom)
                {
                    if (Global.WriterData[this._mcuType].RomDatas.Count > 0)
                    {
                        this.hexBox.ByteProvider = new DynamicByteProvider(Global.WriterData[this._mcuType].RomDatas);
                    }
                }
                else if (DataType.BootRom == _dataType)
                {
                    if (Global.WriterData[this._mcuType].BootRomDatas.Count > 0)
                    {
                        this.hexBox.ByteProvider = new DynamicByteProvider(Global.WriterData[this._mcuType].BootRomDatas);
                    }
                }
                else if (DataType.Eeprom == _dataType)
                {
                    if (Global.WriterData[this._mcuType].EeDatas.Count > 0)
                    {
                        // EEPROM cells wider than 8 bits are shown as 16-bit values, and the width
                        // is set before the provider is assigned. For example, EEDataBitNum 14
                        // gives BIT_16 and 8 gives BIT_8.
                        this.hexBox.BitNumPerData = Global.WriterData[this._mcuType].EEDataBitNum > 8
                                                        ? BitNumPerData.BIT_16
                                                        : BitNumPerData.BIT_8;
                        this.hexBox.ByteProvider = new DynamicByteProvider(Global.WriterData[this._mcuType].EeDatas);
                    }
                }
                // This runs even when no provider was assigned, so listeners get fresh values
                // after every load that was not cancelled.
                OnUpdateCRCAndChecksum();
            }
            catch (Exception e)
            {
                Global.ShowError(e);
                throw e;
            }
        }

        /// <summary>
        /// 读取文件中的数据
        /// Process data in file.
        /// </summary>
        /// <param name="fileName"></param>
        public void ProcessFileData(string fileName)
        {
            if (!File.Exists(fileName))
                return;
            // CloseFile may call SaveFile, which replaces _fileDataProcessor with a writer for the
            // saved file. The reader prepared by the caller is kept here and put back afterwards,
            // so the opened file's data is shown rather than the saved one.
            IFileDataProcessor processor = _fileDataProcessor;
            if (CloseFile() == DialogResult.Cancel)
                return;
            _fileDataProcessor = processor;
            try
            {
                // The processor must already have read its data. Only the provider that matches
                // this window's data type is shown.
                if (_dataType == DataType.Rom)
                {
                    this.hexBox.ByteProvider = _fileDataProcessor.RomByteProvider;
                }
                else if (DataType.BootRom == _dataType)
                {
                    this.hexBox.ByteProvider = _fileDataProcessor.BootRomByteProvider;
                }
                else if (DataType.Eeprom == _dataType)
                {
                    this.hexBox.ByteProvider = _fileDataProcessor.EepromByteProvider;
                }
                OnUpdateCRCAndChecksum();
            }
            catch (Exception e)
            {
                Global.ShowError(e);
                throw e;
            }
        }

        /// <summary>
        /// 导出缓存数据到文件
        /// Write data to file.
        /// </summary>
        /// <param name="fileName"></param>
        public void ExportHexByteProviderToFile(string fileName)
        {
            try
            {
                if (this.hexBox.ByteProvider != null)
                {
                    // The file is opened for appending: an existing file keeps its contents and
                    // the new record is written after its last byte.
                    FileStream fs = File.Open(fileName, FileMode.OpenOrCreate, FileAccess.Write, FileShare.Read);
                    fs.Position = fs.Length;
                    StringBuilder strBuild = new StringBuilder();
                    if (_dataType == DataType.Rom)
                    {

                        // Each record starts with an ASCII header made of the editor type name,
                        // '@', the hex box control name and '='.
                        strBuild.AppendFormat("{0}@{1}=", Global.Flash_HEX_EDITOR_TYPENAME, this.hexBox.Name);
                    }
                    else if (DataType.Eeprom == _dataType)
                    {

                        strBuild.AppendFormat("{0}@{1}=", Global.EEPROM_HEX_EDITOR_TYPENAME, this.hexBox.Name);
                    }
                    else if (DataType.BootRom == _dataType)
                    {
                        strBuild.AppendFormat("{0}@{1}=", Global.BOOTROM_HEX_EDITOR_TYPENAME, this.hexBox.Name);
                    }
                    byte[] strBytedata = Encoding.ASCII.GetBytes(strBuild.ToString());
                    fs.Write(strBytedata, 0, strBytedata.Length);
                    // The length is converted by BitConverter in the machine's byte order, and
                    // only the first CONFIGURATION_DATA_LENGTH_BYTES of those bytes are written.
                    // The payload then follows, read from the provider as a DynamicByteProvider. A
                    // record is therefore header, length field, then exactly Length data bytes.
                    byte[] lendata = BitConverter.GetBytes(hexBox.ByteProvider.Length);
                    fs.Write(lendata, 0, (int)Global.CONFIGURATION_DATA_LENGTH_BYTES);
                    fs.Write((this.hexBox.ByteProvider as DynamicByteProvider).Bytes.ToArray(), 0,
                             (int)this.hexBox.ByteProvider.Length);
                    fs.Close();
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        #endregion

        #region Events implementions

        private void FrmHexEditor_Load(object sender, EventArgs e)
        {
            // Builds six entries for 1, 2, 4, 8, 16 and 32 bytes per line. Each item's index is
            // the power of two, which tscmbBytesPerLine_SelectedIndexChanged relies on.
            string[] itemsStrings = new string[6];
            for (int i = 0; i < 6; i++)
            {
                StringBuilder itemString = new StringBuilder();
                itemString.AppendFormat("{0} {1}B", WriterStrings.BytesPerLinesCommon, 1 << i);
                itemsStrings[i] = itemString.ToString();
            }
            this.tscmbBytesPerLine.Items.AddRange(itemsStrings);
            // Selecting index 4 raises SelectedIndexChanged, so the box starts at 1 << 4 = 16
            // bytes per line.
            this.tscmbBytesPerLine.SelectedIndex = 4;
        }

        private void tsbtnOpen_Click(object sender, EventArgs e)
        {

            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Title = "打开";
            dialog.RestoreDirectory = true;
            dialog.Filter = "*.hex;*.bin|*.hex;*.bin";

            if (dialog.ShowDialog() == DialogResult.OK)
            {
                // The extension is the text after the last dot, lower-cased, so "Data.HEX" selects
                // the hex reader. The dialog filter offers only .hex and .bin names.
                string fileExtension = dialog.FileName.Substring(dialog.FileName.LastIndexOf('.') + 1).ToLower();
                if ("hex" == fileExtension)
                {
                    _fileDataProcessor = new HexFileDataProcessor(dialog.FileName, _mcuType, false);
                }
                else if ("bin" == fileExtension)
                {
                    _fileDataProcessor = new BinFileDataProcessor(dialog.FileName, _mcuType);
                }
                // The new processor reads its data before ProcessFileData runs, which then only
                // picks the provider for this window's data type.
                _fileDataProcessor.ReadDatas();
                ProcessFileData(dialog.FileName);
            }
            
        }

        private void tsbtnSave_Click(object sender, EventArgs e)
        {
            SaveFile();
        }

        private void cbEnableEdit_CheckedChanged(object sender, EventArgs e)
        {
            this.hexBox.ReadOnly = !this.cbEnableEdit.Checked;
        }

        private void tsbtnGenRandom_Click(object sender, EventArgs e)
        {
            // Random bytes are generated to the length of the shared list and stored back through
            // that list's setter. An empty list makes GenerateRandomData return null, and that
            // null is passed to the setter.
            if (_dataType == DataType.Rom)
            {
                List<byte> romRandoms = GenerateRandomData(Global.WriterData[this._mcuType].RomDatas, DataType.Rom);
                Global.WriterData[this._mcuType].SetRomDatas(romRandoms);
            }
            else if (DataType.BootRom == _dataType)
            {
                List<byte> bootRomRandoms = GenerateRandomData(Global.WriterData[this._mcuType].BootRomDatas, DataType.BootRom);
                Global.WriterData[this._mcuType].SetBootRomDatas(bootRomRandoms);
            }
            else if (DataType.Eeprom == _dataType)
            {
                List<byte> eepromRandoms = GenerateRandomData(Global.WriterData[this._mcuType].EeDatas, DataType.Eeprom);
                Global.WriterData[this._mcuType].SetEEDatas(eepromRandoms);
            }
            OnUpdateCRCAndChecksum();
        }

        /// <summary>
        /// Returns null for an empty list, with nothing generated and the box unchanged. The mask
        /// width is 8 bits unless EEPROM is wider than 8 bits or the series is TALDAREN89 for ROM
        /// and boot ROM.
        /// </summary>
        private List<byte> GenerateRandomData(List<byte> datas, DataType dataType)
        { 
            byte strip = 8;
            int lenght = datas.Count;
            if (lenght > 0)
            {
                byte[] randomDatas = new byte[lenght];
                RNGCryptoServiceProvider rsp = new RNGCryptoServiceProvider();
                rsp.GetBytes(randomDatas);//产生随机byte
                if (DataType.Eeprom == dataType)
                {
                    if (Global.WriterData[this._mcuType].McuInfo.EEBitNum > 8)
                    {
                        strip = 16;
                    }
                }
                else
                {
                    if (this._mcuType == McuSeriesType.TALDAREN89)
                    {
                        strip = 16;
                    }
                }
                // Each random byte is ANDed with the series default value; see
                // GetLimitedRandomDatas for how the mask is applied.
                GetLimitedRandomDatas(strip, randomDatas);
                //这里需要及时对前面的数据进行销毁以使得内存不会溢出
                CleanUp();
                // The box is rebuilt from the list passed in, before the caller stores the random
                // values in the shared data.
                this.hexBox.ByteProvider = new DynamicByteProvider(datas);
                return new List<byte>(randomDatas);
            }
            return null;
        }

        /// <summary>
        /// Returns Cancel when the user cancels or a requested save is not done, and callers abort
        /// on that alone. Yes and No discard the current provider after the optional save. OK means
        /// there were no edits or no provider.
        /// </summary>
        private DialogResult CloseFile()
        {
            if (this.hexBox.ByteProvider == null)
                return DialogResult.OK;
            try
            {
                if (this.hexBox.ByteProvider != null)
                {
                    if (this.hexBox.ByteProvider.HasChanges())
                    {
                        DialogResult result = MessageBox.Show(WriterStrings.SaveChangesQuestion, Global.SoftwareName,
                                                              MessageBoxButtons.YesNoCancel,
                                                              MessageBoxIcon.Exclamation);
                        if (result == DialogResult.Yes)
                        {
                            SaveFile();
                            // _saved is false when the save dialog was dismissed, when the
                            // extension was neither hex nor bin, or when there was no provider. In
                            // those cases the provider and its edits are kept.
                            if (!_saved)
                                return DialogResult.Cancel;
                            CleanUp();
                        }
                        else if (result == DialogResult.No)
                        {
                            CleanUp();
                        }
                        else
                        {
                            return result;
                        }
                        return result;
                    }
                }
                // A provider with no changes is disposed without asking the user.
                CleanUp();
                return DialogResult.OK;
            }
            catch (Exception e)
            {
                Global.ShowError(e);
                throw e;
            }
        }

        public event DelegateCollection.UpdateChecksum UpdateCRCAndChecksum;

        /// <summary>
        /// Recomputes the sums in the shared WriterData entry first. It then passes the code,
        /// config and data CRC-16 values and the config checksum to the event's handlers.
        /// </summary>
        void OnUpdateCRCAndChecksum()
        {
            Global.WriterData[_mcuType].UpdateCrcAndChecksum();

            UpdateCRCAndChecksum(Global.WriterData[_mcuType].CodeCRC16,
                Global.WriterData[_mcuType].ConfigCRC16,
                Global.WriterData[_mcuType].DataCRC16,
                Global.WriterData[_mcuType].ConfigChecksum);
        }

        private void SaveFile()
        {
            // Cleared first, so any path that returns without writing, including a dismissed
            // dialog, leaves it false.
            _saved = false;
            if (this.hexBox.ByteProvider == null)
            {
                Global.ShowMessage(WriterStrings.NoDataSaved);
            }
            else
            {
                try
                {
                    SaveFileDialog dialog = new SaveFileDialog();
                    dialog.Filter = "*.hex;*.bin|*.hex;*.bin";
                    if (dialog.ShowDialog() == DialogResult.OK)
                    {
                        DynamicByteProvider byteProvider = this.hexBox.ByteProvider as DynamicByteProvider;
                        string fileExtension = dialog.FileName.Substring(dialog.FileName.LastIndexOf('.') + 1).ToLower();
                        if ("hex" == fileExtension)
                        {
                            // The writer is built over the provider's current bytes, so the edits
                            // made in the box are what gets saved.
                            _fileDataProcessor = new HexFileDataProcessor(dialog.FileName, byteProvider.Bytes, 0);
                        }
                        else if ("bin" == fileExtension)
                        {
                            _fileDataProcessor = new BinFileDataProcessor(dialog.FileName, byteProvider.Bytes);
                        }
                        else
                        {
                            Global.ShowMessage(WriterStrings.NoDataSaved);
                            return;
                        }
                        // _saved is set only after SaveFile returns. An exception skips it and is
                        // shown, then rethrown.
                        _fileDataProcessor.SaveFile();
                        _saved = true;
                    }
                }
                catch (Exception e)
                {
                    Global.ShowError(e);
                    throw e;
                }
            }
        }

        private void CleanUp()
        {
            // Disposes the provider when it implements IDisposable and then detaches it. Later
            // checks for a provider or for unsaved changes therefore find none.
            if (this.hexBox.ByteProvider != null)
            {
                IDisposable disposable = this.hexBox.ByteProvider as IDisposable;
                if (disposable != null)
                {
                    disposable.Dispose();
                }

                this.hexBox.ByteProvider = null;
            }
        }

        private void tscmbBytesPerLine_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Index i maps to 2^i bytes per line, matching the item text built in
            // FrmHexEditor_Load; for example, index 3 gives 8.
            this.hexBox.BytesPerLine = 1 << this.tscmbBytesPerLine.SelectedIndex;
        }

        /// <summary>
        /// 生成满足要求的随机数组
        /// Random datas which in our request.
        /// </summary>
        /// <param name="bitNum">one data bits number</param>
        /// <param name="datas">random datas</param>
        private void GetLimitedRandomDatas(byte bitNum, byte[] datas)
        {
            // The mask is the default value for the series' configuration, so bits that are clear
            // in it also end up clear in every random cell.
            int val = XMLDataProcessor.GetInstance().GetDefaultValue(Global.WriterData[this._mcuType].McuInfo.McuConfigSeries);
            // With 16-bit cells the low byte masks even offsets and the high byte masks odd
            // offsets, treating the bytes as little-endian pairs. For example, val 0x3FFF applied
            // to bytes AB CD gives AB 0D. An odd length leaves the last byte unmasked, because the
            // loop runs Length / 2 times. Any width other than 8 or 16 leaves the bytes unchanged.
            if (16 == bitNum)
            {
                byte highVal = (byte)(val >> 8);
                byte lowVal = (byte)(val & 0x00ff);

                for (int i = 0; i < (datas.Length / 2); i++)
                {
                    datas[i * 2] &= lowVal;
                    datas[i * 2 + 1] &= highVal;
                }
            }
            else if (8 == bitNum)
            {
                // Only the low byte of the default is used. For example, val 0x3FFF masks each
                // byte with 0xFF and val 0x0FF0 masks each byte with 0xF0.
                byte lowVal = (byte)(val & 0x00ff);
                for (int j = 0; j < datas.Length; j++)
                {
                    datas[j] &= lowVal;
                }
            }
        }

        private void tsmiFillDefault_Click(object sender, EventArgs e)
        {
            if (_dataType == DataType.Rom)
            {
                // The shared list is reset to the series defaults and a new provider is built from
                // it. The new provider replaces the current one directly, without going through
                // CloseFile.
                Global.WriterData[this._mcuType].SetDefaultRomDatas();
                this.hexBox.ByteProvider = new DynamicByteProvider(Global.WriterData[this._mcuType].RomDatas);
            }
            else if (DataType.BootRom == _dataType)
            {
                Global.WriterData[this._mcuType].SetDefaultBootRomDatas();
                this.hexBox.ByteProvider = new DynamicByteProvider(Global.WriterData[this._mcuType].BootRomDatas);
            }
            else
            {
                Global.WriterData[this._mcuType].SetDefaultEeDatas();
                this.hexBox.ByteProvider = new DynamicByteProvider(Global.WriterData[this._mcuType].EeDatas);
            }
            OnUpdateCRCAndChecksum();
        }

        private void tsmiFill0_Click(object sender, EventArgs e)
        {

            // SetDatasAll0 chooses the area from the data type. The provider is then rebuilt from
            // the matching list so the box shows the zeroed bytes.
            Global.WriterData[this._mcuType].SetDatasAll0(this._dataType);
            if (_dataType == DataType.Rom)
            {
                this.hexBox.ByteProvider = new DynamicByteProvider(Global.WriterData[this._mcuType].RomDatas);
            }
            else if (DataType.BootRom == _dataType)
            {
                this.hexBox.ByteProvider = new DynamicByteProvider(Global.WriterData[this._mcuType].BootRomDatas);
            }
            else
            {
                this.hexBox.ByteProvider = new DynamicByteProvider(Global.WriterData[this._mcuType].EeDatas);
            }
            OnUpdateCRCAndChecksum();
        }

        private void hexBox_ByteProviderByteChanged(object sender, EventArgs e)
        {
            // Every edited byte triggers a full recomputation of the shared CRCs and checksum.
            OnUpdateCRCAndChecksum();
        }

        #endregion

        /// <summary>
        /// 初始化16进制编辑器
        /// Initialize hexBox
        /// </summary>
        /// <param name="mcuType"></param>
        private void InitHexBox(McuSeriesType mcuType)
        {
            this.hexBox.ReadOnly = true;
            // 16-bit cells for TALDAREN89, otherwise 8-bit. Loading EEPROM may change this.
            this.hexBox.BitNumPerData = mcuType == McuSeriesType.TALDAREN89 ? BitNumPerData.BIT_16 : BitNumPerData.BIT_8;
            this.hexBox.Font = new Font(SystemFonts.MessageBoxFont.FontFamily, SystemFonts.MessageBoxFont.Size,
                                        SystemFonts.MessageBoxFont.Style);
            this.hexBox.LineInfoVisible = true;
            this.hexBox.ColumnInfoVisible = true;
            this.hexBox.VScrollBarVisible = true;
            this.hexBox.UseFixedBytesPerLine = true;
        }

        private void Position_Changed(object sender, EventArgs e)
        {
            if ((this.hexBox.CurrentLine > 0) && (this.hexBox.CurrentPositionInLine > 0))
            {
                long pos = (((this.hexBox.CurrentLine - 1) * this.hexBox.BytesPerLine) +
                                (this.hexBox.CurrentPositionInLine - 1));
                this.tslbAddr.Text = "Address: " + string.Format("{0:X8}", pos);
            }
            else
            {
                this.tslbAddr.Text = "Address: 00000000";
            }
        }
    }
}
