/*
 * Hosts a hex editor form that shows and edits one memory image (ROM, boot ROM, EEPROM or info
 * data) of the selected MCU series, as held in Global.WriterData. Data reaches the HexBox from
 * three places: the shared global lists (LoadHexByteProvider, fill commands, random generation), a
 * file-data processor created on Open (ProcessFileData), or a processor supplied from outside
 * through FileDataProcessor. Before a new provider is bound, CloseFile offers to save unsaved
 * edits and disposes the old provider, and a Cancel there aborts the load. After any data change
 * the form raises UpdateCRCAndChecksum so listeners can recompute totals.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.IO;
using TALDAREN.Forms;
using System.Security.Cryptography;

namespace TALDAREN.Writer
{
    public class FrmHexEditor : Form
    {
        /// <summary>
        /// Fixed at construction; together they select the Global.WriterData entry and which of its
        /// data lists this form shows.
        /// </summary>
        private McuSeriesType _mcuType;
        /// <summary>
        /// Set by tsbtnOpen_Click, by SaveFile, or by the property setter; ProcessFileData reads
        /// its byte providers, so it must be set and already read first.
        /// </summary>
        private IFileDataProcessor _fileDataProcessor;
        private DataType _dataType;
        private IContainer components;
        private ToolStrip toolStrip1;
        private ToolStripButton tsbtnOpen;
        private ToolStripButton tsbtnSave;
        private ToolStrip toolStrip2;
        private ToolStripComboBox tscmbBytesPerLine;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripButton tsbtnGenRandom;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripDropDownButton toolStripDropDownButton1;
        private ToolStripMenuItem tsmiFillDefault;
        private ToolStripMenuItem tsmiFill0;
        private ToolStripSeparator toolStripSeparator3;
        private HexBox hexBox;
        private CheckBox cbEnableEdit;
        private ToolStripSeparator toolStripSeparator4;
        private ToolStripLabel tslbAddr;

        #region 导航部分
        /// <summary>
        /// Raised with a null EventArgs after each data load, fill, random generation or byte edit.
        /// </summary>
        public event EventHandler UpdateCRCAndChecksum;
        /// <summary>
        /// Raised only from byte edits, and only when the MCU's configuration size is zero.
        /// </summary>
        public event EventHandler UpdateConfigListView;

        #endregion
        public McuSeriesType McuType
        {
            get
            {
                return _mcuType;
            }
        }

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

        /// <summary>
        /// InitializeComponent has to run first because it creates hexBox, which InitHexBox
        /// configures; InitHexBox is passed the argument because _mcuType is not yet assigned at
        /// that point.
        /// </summary>
        public FrmHexEditor(McuSeriesType mcuType, DataType dataType)
        {
            InitializeComponent();
            InitHexBox(mcuType);
            _mcuType = mcuType;
            _dataType = dataType;
            // Editing starts disabled; hexBox.ReadOnly was already set to true by InitHexBox, and
            // this keeps the checkbox in step with it.
            cbEnableEdit.Checked = false;
        }

        /// <summary>
        /// Rebinds the HexBox to the current global list for this data type, first marshalling onto
        /// the HexBox's UI thread when called from another thread.
        /// </summary>
        public void LoadHexByteProvider()
        {
            if (hexBox.InvokeRequired)
            {
                Action act = LoadHexByteProvider;
                hexBox.Invoke(act);
                return;
            }

            // Cancel in the save prompt leaves the current view untouched.
            if (CloseFile() == System.Windows.Forms.DialogResult.Cancel)
            {
                return;
            }

            try
            {
                if (DataType.Rom == _dataType)
                {
                    // An empty list leaves no provider bound, because CloseFile has already
                    // cleared the old one.
                    if (Global.WriterData[_mcuType].RomDatas.Count > 0)
                    {
                        hexBox.ByteProvider = new DynamicByteProvider(Global.WriterData[_mcuType].RomDatas);
                    }
                }
                else if (DataType.BootRom == _dataType)
                {
                    if (Global.WriterData[_mcuType].BootRomDatas.Count > 0)
                    {
                        hexBox.ByteProvider = new DynamicByteProvider(Global.WriterData[_mcuType].BootRomDatas);
                    }
                }
                else if (DataType.Eeprom == _dataType)
                {
                    if (Global.WriterData[_mcuType].EeDatas.Count > 0)
                    {
                        // EEPROM words wider than 8 bits are shown as 16-bit cells; for example,
                        // an EEBitNum of 14 selects Bit16.
                        hexBox.BitNumPerData = Global.WriterData[_mcuType].McuInfo.EEBitNum > 8 ? BitNumPerData.Bit16 : BitNumPerData.Bit8;

                        hexBox.ByteProvider = new DynamicByteProvider(Global.WriterData[_mcuType].EeDatas);
                    }
                }
                else if (DataType.Info == _dataType)
                {
                    if (Global.WriterData[_mcuType].InfoDatas.Count > 0)
                    {
                        hexBox.BitNumPerData = BitNumPerData.Bit8;

                        hexBox.ByteProvider = new DynamicByteProvider(Global.WriterData[_mcuType].InfoDatas);
                    }
                }

                // Listeners are notified even when no provider was bound.
                OnUpdateCRCAndChecksum();
            }
            catch (Exception ex)
            {
                Global.ShowError(ex);

                throw ex;
            }
            finally
            {
            }
        }

        /// <summary>
        /// Expects _fileDataProcessor to have read the file already; the file name is only checked
        /// for existence here.
        /// </summary>
        public void ProcessFileData(string fileName)
        {
            if (!File.Exists(fileName))
            {
                return;
            }

            if (CloseFile() == System.Windows.Forms.DialogResult.Cancel)
            {
                return;
            }

            try
            {
                if (DataType.Rom == _dataType)
                {
                    // The user is asked about resetting to defaults only when the current ROM data
                    // differs from its default; answering No keeps the existing data.
                    if (!Global.WriterData[_mcuType].IsDefaultRomDatas() && Global.ShowQuestion(WriterStrings.BeforeLoadingRomData) == DialogResult.Yes)
                    {
                        Global.WriterData[_mcuType].SetDefaultRomDatas();
                    }

                    // The view is bound to the processor's provider, not to the global list,
                    // whichever answer was given.
                    hexBox.ByteProvider = this._fileDataProcessor.RomByteProvider;
                }
                else if (DataType.BootRom == _dataType)
                {
                    if (!Global.WriterData[_mcuType].IsDefaultBootRomDatas() && Global.ShowQuestion(WriterStrings.BeforeLoadingBootRomData) == DialogResult.Yes)
                    {
                        Global.WriterData[_mcuType].SetDefaultBootRomDatas();
                    }

                    hexBox.ByteProvider = this._fileDataProcessor.BootRomByteProvider;
                }
                else if (DataType.Eeprom == _dataType)
                {
                    if (!Global.WriterData[_mcuType].IsDefaultEeDatas() && Global.ShowQuestion(WriterStrings.BeforeLoadingEeData) == DialogResult.Yes)
                    {
                        Global.WriterData[_mcuType].SetDefaultEeDatas();
                    }

                    hexBox.ByteProvider = this._fileDataProcessor.EepromByteProvider;
                }
                else if (DataType.Info == _dataType)
                {
                    if (!Global.WriterData[_mcuType].IsDefaultInfoDatas() && Global.ShowQuestion(WriterStrings.BeforeLoadingInfoData) == DialogResult.Yes)
                    {
                        Global.WriterData[_mcuType].SetDefaultInfoDatas();
                    }

                    hexBox.ByteProvider = this._fileDataProcessor.InfoByteProvider;
                }

                OnUpdateCRCAndChecksum();
            }
            catch (Exception ex)
            {
                Global.ShowError(ex);

                throw ex;
            }
            finally
            {
            }
        }
               
        /// <summary>
        /// Appends one record to the file: an ASCII header "TypeName@HexBoxName=", then the length
        /// field, then the raw bytes. Nothing is written when no provider is bound.
        /// </summary>
        public void ExportHexByteProviderToFile( String fileName)
        {
            try
            {
                if (hexBox.ByteProvider != null)
                {
                    FileStream fs = File.Open(fileName, FileMode.OpenOrCreate, FileAccess.Write, FileShare.Read);
                    // Seeking to the end makes OpenOrCreate append, so several editors can write
                    // their records into one file in turn.
                    fs.Position = fs.Length;

                    StringBuilder sb = new StringBuilder();

                    if (DataType.Rom == _dataType)
                    {
                        sb.AppendFormat("{0}@{1}=", Global.Flash_HEX_EDITOR_TYPENAME, hexBox.Name);
                    }
                    else if (DataType.Eeprom == _dataType)
                    {
                        sb.AppendFormat("{0}@{1}=", Global.EEPROM_HEX_EDITOR_TYPENAME, hexBox.Name);
                    }
                    else if (DataType.Info == _dataType)
                    {
                        sb.AppendFormat("{0}@{1}=", Global.INFODATA_HEX_EDITOR_TYPENAME, hexBox.Name);
                    }
                    else if (DataType.BootRom == _dataType)
                    {
                        sb.AppendFormat("{0}@{1}=", Global.BOOTROM_HEX_EDITOR_TYPENAME, hexBox.Name);
                    }

                    // A data type outside the four handled cases leaves the header empty, and only
                    // the length and bytes are written.
                    byte[] buffer = ASCIIEncoding.ASCII.GetBytes(sb.ToString());
                    fs.Write(buffer, 0, buffer.Length);

                    // Only the first CONFIGURATION_DATA_LENGTH_BYTES of the length's BitConverter
                    // bytes are written, in the machine's byte order.
                    byte[] buffer2 = BitConverter.GetBytes(hexBox.ByteProvider.Length);
                    fs.Write(buffer2, 0, (int)Global.CONFIGURATION_DATA_LENGTH_BYTES);

                    // The bound provider is cast to DynamicByteProvider to get at its backing byte
                    // list.
                    fs.Write((hexBox.ByteProvider as DynamicByteProvider).Bytes.ToArray(), 0, (int)hexBox.ByteProvider.Length);
                    fs.Close();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private void FrmHexEditor_Load(object sender, EventArgs e)
        {
            // Builds six entries for 1, 2, 4, 8, 16 and 32 bytes per line; entry index i stands
            // for 1 << i bytes.
            String[] bytesPerLines = new String[6];
            for (Int32 i = 0; i < 6; i++)
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendFormat("{0} {1}B", WriterStrings.BytesPerLinesCommon, 1 << i);
                bytesPerLines[i] = sb.ToString();
            }

            tscmbBytesPerLine.Items.AddRange(bytesPerLines);
            // Index 4 selects 16 bytes per line, and setting it raises SelectedIndexChanged, which
            // applies that width to the HexBox.
            tscmbBytesPerLine.SelectedIndex = 4;
        }

        private void tsbtnOpen_Click(object sender, EventArgs e)
        {
            OpenFileDialog opFile = new OpenFileDialog();
            opFile.Title = WriterStrings.Open;
            opFile.RestoreDirectory = true;
            opFile.Filter = "*.hex;*.bin|*.hex;*.bin";

            if (opFile.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // The text after the last dot, lower-cased, picks the parser; any other extension
                // leaves the processor null, and nothing is loaded.
                String tmpStr = opFile.FileName.Substring(opFile.FileName.LastIndexOf('.') + 1).ToLower();
                _fileDataProcessor = null;

                if ("hex" == tmpStr)
                {
                    _fileDataProcessor = new HexFileDataProcessor(opFile.FileName, _mcuType, false);

                }
                else if ("bin" == tmpStr)
                {
                    _fileDataProcessor = new BinFileDataProcessor(opFile.FileName, _mcuType);

                }

                if (null != _fileDataProcessor)
                {
                    // ReadDatas has to run before ProcessFileData, which binds the byte providers
                    // that reading produced.
                    _fileDataProcessor.ReadDatas();
                    this.ProcessFileData(opFile.FileName);

                    // The out-of-range warning is shown after the data has been loaded, so
                    // whatever was in range remains visible.
                    if (_fileDataProcessor is HexFileDataProcessor && (_fileDataProcessor as HexFileDataProcessor).IsAddressOutOfRange
                        ||
                        _fileDataProcessor is BinFileDataProcessor && (_fileDataProcessor as BinFileDataProcessor).IsAddressOutOfRange)
                    {
                        Global.ShowWarning(WriterStrings.AddressOutOfRange);
                    }
                }
            }
        }

        private void tsbtnSave_Click(object sender, EventArgs e)
        {
            SaveFile();
        }

        private void cbEnableEdit_CheckedChanged(object sender, EventArgs e)
        {
            // The checkbox is the only control that switches the HexBox between read-only and
            // editable.
            hexBox.ReadOnly = !cbEnableEdit.Checked;
        }

        /// <summary>
        /// Replaces the current global data with random bytes of the same length, masked to the
        /// MCU's default value, then notifies listeners.
        /// </summary>
        private void tsbtnGenRandom_Click(object sender, EventArgs e)
        {
            List<Byte> randomData;

            if (DataType.Rom == _dataType)
            {
                randomData = GenerateRandomData(Global.WriterData[_mcuType].RomDatas, DataType.Rom);

                Global.WriterData[_mcuType].SetRomDatas(randomData);
            }
            else if (DataType.BootRom == _dataType)
            {
                randomData = GenerateRandomData(Global.WriterData[_mcuType].BootRomDatas, DataType.BootRom);

                Global.WriterData[_mcuType].SetBootRomDatas(randomData);
            }
            else if (DataType.Eeprom == _dataType)
            {
                randomData = GenerateRandomData(Global.WriterData[_mcuType].EeDatas, DataType.Eeprom);

                Global.WriterData[_mcuType].SetEEDatas(randomData);
            }
            else if (DataType.Info == _dataType)
            {
                randomData = GenerateRandomData(Global.WriterData[_mcuType].InfoDatas, DataType.Info);

                Global.WriterData[_mcuType].SetInfoDatas(randomData);
            }

            OnUpdateCRCAndChecksum();
        }

        /// <summary>
        /// Returns a new list of cryptographically random bytes the same length as datas, or null
        /// when datas is empty. As a side effect it disposes the bound provider and binds the
        /// HexBox to a new provider over datas.
        /// </summary>
        private List<Byte> GenerateRandomData(List<Byte> datas, DataType dataType)
        {
            Byte bitNum = 8;
            Int32 rLength = datas.Count;
            if (rLength > 0)
            {
                Byte[] buffer = new Byte[rLength];

                RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider();
                rng.GetBytes(buffer);

                // Word width for masking: EEPROM uses 16 bits when EEBitNum exceeds 8; info data
                // always uses 8; ROM and boot ROM use 16 only for CM8; everything else keeps 8.
                if (DataType.Eeprom == dataType)
                {
                    if (Global.WriterData[_mcuType].McuInfo.EEBitNum > 8)
                    {
                        bitNum = 16;
                    }
                }
                else if (DataType.Info == dataType)
                {
                    bitNum = 8;
                }
                else if (McuSeriesType.CM8 == _mcuType)
                {
                    bitNum = 16;
                }

                // Masking is done in place on buffer, so the returned list already carries the
                // limited values.
                this.GetLimitedRandomDatas(bitNum, buffer);

                CleanUp();
                hexBox.ByteProvider = new DynamicByteProvider(datas);

                return new List<Byte>(buffer);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns OK when nothing is bound or nothing changed, Yes or No after saving or
        /// discarding edits, and Cancel when the user cancels; in every case except Cancel the
        /// provider has been disposed and cleared.
        /// </summary>
        private DialogResult CloseFile()
        {
            if (hexBox.ByteProvider == null)
            {
                return DialogResult.OK;
            }

            try
            {
                if (hexBox.ByteProvider != null && hexBox.ByteProvider.HasChanges())
                {
                    DialogResult result = MessageBox.Show(
                        WriterStrings.SaveChangesQuestion,
                        Global.SoftwareName,
                        MessageBoxButtons.YesNoCancel,
                        MessageBoxIcon.Exclamation);
                    if (result == System.Windows.Forms.DialogResult.Yes)
                    {
                        // The provider is cleared after the save dialog whatever happens in it.
                        SaveFile();
                        CleanUp();
                    }
                    else if (result == System.Windows.Forms.DialogResult.No)
                    {
                        CleanUp();
                    }
                    else
                    {
                        // Cancel returns before CleanUp, so the provider and its unsaved edits
                        // stay bound.
                        return result;
                    }

                    return result;
                }
                else
                {
                    CleanUp();

                    return System.Windows.Forms.DialogResult.OK;
                }
            }
            catch (Exception ex)
            {
                Global.ShowError(ex);

                throw ex;
            }
            finally
            {
            }
        }

        private void OnUpdateCRCAndChecksum()
        {
            // The null check avoids invoking an event that has no subscribers.
            if (null != UpdateCRCAndChecksum)
            {
                UpdateCRCAndChecksum(this, null);
            }
        }

        /// <summary>
        /// Writes the bound bytes to a .hex or .bin file chosen by the user; other extensions
        /// produce no output.
        /// </summary>
        private void SaveFile()
        {
            if (hexBox.ByteProvider == null)
            {
                Global.ShowMessage(WriterStrings.NoDataSaved);
                return;
            }

            try
            {
                SaveFileDialog saveFile = new SaveFileDialog();
                saveFile.Filter = "*.hex;*.bin|*.hex;*.bin";

                if (saveFile.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    DynamicByteProvider dp = hexBox.ByteProvider as DynamicByteProvider;
                    String fileType = saveFile.FileName.Substring(saveFile.FileName.LastIndexOf('.') + 1).ToLower();
                    // This replaces the processor used for loading, so FileDataProcessor
                    // afterwards returns the writer created here.
                    _fileDataProcessor = null;

                    if ("hex" == fileType)
                    {
                        _fileDataProcessor = new HexFileDataProcessor(saveFile.FileName, dp.Bytes, 0x00);
                    }
                    else if ("bin" == fileType)
                    {
                        _fileDataProcessor = new BinFileDataProcessor(saveFile.FileName, dp.Bytes);
                    }

                    if (null != _fileDataProcessor)
                    {
                        _fileDataProcessor.SaveFile();
                    }
                }
            }
            catch (Exception ex)
            {
                Global.ShowError(ex);

                throw ex;
            }
            finally
            {
            }
        }

        /// <summary>
        /// Disposes the provider when it implements IDisposable, then unbinds it, so CloseFile and
        /// GenerateRandomData can rebind without leaking it.
        /// </summary>
        private void CleanUp()
        {
            if (hexBox.ByteProvider != null)
            {
                IDisposable disp = (hexBox.ByteProvider as IDisposable);
                if (disp != null)
                {
                    disp.Dispose();
                }
                hexBox.ByteProvider = null;
            }
        }

        private void tscmbBytesPerLine_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Maps combo index to a power of two; for example, index 3 gives 1 << 3 = 8 bytes per
            // line.
            hexBox.BytesPerLine = 1 << tscmbBytesPerLine.SelectedIndex;
        }

        /// <summary>
        /// ANDs each byte with the MCU's default value, so only bits set in the default can be set
        /// in the result. In 16-bit mode even offsets take the low byte and odd offsets the high
        /// byte.
        /// </summary>
        private void GetLimitedRandomDatas(Byte bitNum, Byte[] datas)
        {
            Int32 DefautValue = Global.WriterData[_mcuType].DefautValue;

            if (16 == bitNum)
            {
                Byte MSB = (Byte)(DefautValue >> 8);
                Byte LSB = (Byte)(DefautValue & 0x00FF);

                // The loop stops once no complete pair is left, so with an odd length the last
                // byte is not masked. For example, with a default of 0x3FFF the pair 0xA5, 0xC3
                // becomes 0xA5, 0x03.
                for (Int32 i = 0; ; ++i)
                {
                    if (i * 2 + 1 >= datas.Length)
                    {
                        break;
                    }

                    datas[i * 2] &= LSB;
                    datas[i * 2 + 1] &= MSB;
                }
            }
            else if (8 == bitNum)
            {
                // Only the low byte of the default is used in 8-bit mode.
                Byte value = (Byte)(DefautValue & 0x00FF);
                for (Int32 i = 0; i < datas.Length; ++i)
                {
                    datas[i] &= value;
                }
            }
        }

        /// <summary>
        /// Resets the global list for this data type to its defaults, then shows it through a fresh
        /// provider; the old provider is not passed through CloseFile, so unsaved edits are not
        /// offered for saving.
        /// </summary>
        private void tsmiFillDefault_Click(object sender, EventArgs e)
        {
            if (DataType.Rom == _dataType)
            {
                Global.WriterData[_mcuType].SetDefaultRomDatas();

                hexBox.ByteProvider = new DynamicByteProvider(Global.WriterData[_mcuType].RomDatas);
            }
            else if (DataType.BootRom == _dataType)
            {
                Global.WriterData[_mcuType].SetDefaultBootRomDatas();

                hexBox.ByteProvider = new DynamicByteProvider(Global.WriterData[_mcuType].BootRomDatas);
            }
            else if (DataType.Eeprom == _dataType)
            {
                Global.WriterData[_mcuType].SetDefaultEeDatas();

                hexBox.ByteProvider = new DynamicByteProvider(Global.WriterData[_mcuType].EeDatas);
            }
            else if (DataType.Info == _dataType)
            {
                Global.WriterData[_mcuType].SetDefaultInfoDatas();

                hexBox.ByteProvider = new DynamicByteProvider(Global.WriterData[_mcuType].InfoDatas);
            }

            OnUpdateCRCAndChecksum();
        }

        private void tsmiFill0_Click(object sender, EventArgs e)
        {
            // SetDatasAll0 is given the data type and clears the matching list; the view is then
            // rebound to that list.
            Global.WriterData[_mcuType].SetDatasAll0(this._dataType);
            if (DataType.Rom == _dataType)
            {
                hexBox.ByteProvider = new DynamicByteProvider(Global.WriterData[_mcuType].RomDatas);
            }
            else if (DataType.BootRom == _dataType)
            {
                hexBox.ByteProvider = new DynamicByteProvider(Global.WriterData[_mcuType].BootRomDatas);
            }
            else if (DataType.Eeprom == _dataType)
            {
                hexBox.ByteProvider = new DynamicByteProvider(Global.WriterData[_mcuType].EeDatas);
            }
            else if (DataType.Info == _dataType)
            {
                hexBox.ByteProvider = new DynamicByteProvider(Global.WriterData[_mcuType].InfoDatas);
            }

            OnUpdateCRCAndChecksum();
        }

        /// <summary>
        /// Runs after every byte edit in the HexBox.
        /// </summary>
        private void hexBox_ByteProviderByteChanged(object sender, EventArgs e)
        {
            // The configuration list view is refreshed only for MCUs whose configuration size is
            // zero.
            if (Global.WriterData[_mcuType].CfgDataProcessor.CfgSize == 0)
            {
                if (null != UpdateConfigListView)
                {
                    UpdateConfigListView(this, null);
                }
            }

            
            OnUpdateCRCAndChecksum();
        }

        private void InitHexBox(McuSeriesType mcuType)
        {
            hexBox.ReadOnly = true;
            // CM8 shows 16-bit cells from the start; LoadHexByteProvider can later change the cell
            // width for EEPROM and info data.
            hexBox.BitNumPerData = McuSeriesType.CM8 == mcuType ? BitNumPerData.Bit16 : BitNumPerData.Bit8;
            hexBox.Font = new Font(SystemFonts.MessageBoxFont.FontFamily, SystemFonts.MessageBoxFont.Size, SystemFonts.MessageBoxFont.Style);
            hexBox.LineInfoVisible = true;
            hexBox.ColumnInfoVisible = true;
            hexBox.VScrollBarVisible = true;
            hexBox.UseFixedBytesPerLine = true;
        }

        private void Position_Changed(object sender, EventArgs e)
        {
            if (hexBox.CurrentLine > 0 && hexBox.CurrentPositionInLine > 0)
            {
                Int64 selectionStart = (hexBox.CurrentLine - 1) * hexBox.BytesPerLine + (hexBox.CurrentPositionInLine - 1);

                tslbAddr.Text = string.Format("Address: {0:X8}", selectionStart);
            }
            else
            {
                tslbAddr.Text = "Address: 00000000";
            }
        }

        /// <summary>
        /// Disposes the designer components; the bound byte provider is disposed only through
        /// CleanUp.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the two tool strips, the edit checkbox and the HexBox, and wires the handlers:
        /// byte edits go to hexBox_ByteProviderByteChanged, and both line and column changes go to
        /// Position_Changed.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(FrmHexEditor));
            this.toolStrip1 = new ToolStrip();
            this.tsbtnOpen = new ToolStripButton();
            this.tsbtnSave = new ToolStripButton();
            this.toolStripSeparator3 = new ToolStripSeparator();
            this.toolStrip2 = new ToolStrip();
            this.tscmbBytesPerLine = new ToolStripComboBox();
            this.toolStripSeparator1 = new ToolStripSeparator();
            this.tsbtnGenRandom = new ToolStripButton();
            this.toolStripSeparator2 = new ToolStripSeparator();
            this.toolStripDropDownButton1 = new ToolStripDropDownButton();
            this.tsmiFillDefault = new ToolStripMenuItem();
            this.tsmiFill0 = new ToolStripMenuItem();
            this.toolStripSeparator4 = new ToolStripSeparator();
            this.tslbAddr = new ToolStripLabel();
            this.cbEnableEdit = new CheckBox();
            this.hexBox = new HexBox();
            this.toolStrip1.SuspendLayout();
            this.toolStrip2.SuspendLayout();
            base.SuspendLayout();
            this.toolStrip1.Items.AddRange(new ToolStripItem[] { this.tsbtnOpen, this.tsbtnSave, this.toolStripSeparator3 });
            resources.ApplyResources(this.toolStrip1, "toolStrip1");
            this.toolStrip1.Name = "toolStrip1";
            resources.ApplyResources(this.tsbtnOpen, "tsbtnOpen");
            this.tsbtnOpen.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.tsbtnOpen.Name = "tsbtnOpen";
            this.tsbtnOpen.Click += new EventHandler(this.tsbtnOpen_Click);
            resources.ApplyResources(this.tsbtnSave, "tsbtnSave");
            this.tsbtnSave.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.tsbtnSave.Name = "tsbtnSave";
            this.tsbtnSave.Click += new EventHandler(this.tsbtnSave_Click);
            resources.ApplyResources(this.toolStripSeparator3, "toolStripSeparator3");
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStrip2.Items.AddRange(new ToolStripItem[] { 
                this.tscmbBytesPerLine, this.toolStripSeparator1, this.tsbtnGenRandom, this.toolStripSeparator2, this.toolStripDropDownButton1, this.toolStripSeparator4, this.tslbAddr
             });
            resources.ApplyResources(this.toolStrip2, "toolStrip2");
            this.toolStrip2.Name = "toolStrip2";
            this.tscmbBytesPerLine.BackColor = SystemColors.ButtonFace;
            this.tscmbBytesPerLine.DropDownStyle = ComboBoxStyle.DropDownList;
            resources.ApplyResources(this.tscmbBytesPerLine, "tscmbBytesPerLine");
            this.tscmbBytesPerLine.Name = "tscmbBytesPerLine";
            this.tscmbBytesPerLine.SelectedIndexChanged += new EventHandler(this.tscmbBytesPerLine_SelectedIndexChanged);
            resources.ApplyResources(this.toolStripSeparator1, "toolStripSeparator1");
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.tsbtnGenRandom.BackColor = SystemColors.ScrollBar;
            this.tsbtnGenRandom.DisplayStyle = ToolStripItemDisplayStyle.Text;
            resources.ApplyResources(this.tsbtnGenRandom, "tsbtnGenRandom");
            this.tsbtnGenRandom.Name = "tsbtnGenRandom";
            this.tsbtnGenRandom.Click += new EventHandler(this.tsbtnGenRandom_Click);
            resources.ApplyResources(this.toolStripSeparator2, "toolStripSeparator2");
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripDropDownButton1.BackColor = SystemColors.ScrollBar;
            this.toolStripDropDownButton1.DisplayStyle = ToolStripItemDisplayStyle.Text;
            this.toolStripDropDownButton1.DropDownItems.AddRange(new ToolStripItem[] { this.tsmiFillDefault, this.tsmiFill0 });
            resources.ApplyResources(this.toolStripDropDownButton1, "toolStripDropDownButton1");
            this.toolStripDropDownButton1.Name = "toolStripDropDownButton1";
            this.tsmiFillDefault.Name = "tsmiFillDefault";
            resources.ApplyResources(this.tsmiFillDefault, "tsmiFillDefault");
            this.tsmiFillDefault.Click += new EventHandler(this.tsmiFillDefault_Click);
            this.tsmiFill0.Name = "tsmiFill0";
            resources.ApplyResources(this.tsmiFill0, "tsmiFill0");
            this.tsmiFill0.Click += new EventHandler(this.tsmiFill0_Click);
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            resources.ApplyResources(this.toolStripSeparator4, "toolStripSeparator4");
            this.tslbAddr.Name = "tslbAddr";
            resources.ApplyResources(this.tslbAddr, "tslbAddr");
            resources.ApplyResources(this.cbEnableEdit, "cbEnableEdit");
            this.cbEnableEdit.Name = "cbEnableEdit";
            this.cbEnableEdit.UseVisualStyleBackColor = true;
            this.cbEnableEdit.CheckedChanged += new EventHandler(this.cbEnableEdit_CheckedChanged);
            this.hexBox.BackColor = Color.DimGray;
            this.hexBox.ColumnInfoVisible = true;
            resources.ApplyResources(this.hexBox, "hexBox");
            this.hexBox.ForeColor = Color.White;
            this.hexBox.InfoForeColor = Color.PaleGreen;
            this.hexBox.LineInfoVisible = true;
            this.hexBox.Name = "hexBox";
            this.hexBox.SelectionBackColor = Color.CornflowerBlue;
            this.hexBox.ShadowSelectionColor = Color.FromArgb(100, 60, 188, 0xff);
            this.hexBox.StringViewVisible = true;
            this.hexBox.UseFixedBytesPerLine = true;
            this.hexBox.VScrollBarVisible = true;
            this.hexBox.ByteProviderByteChanged += new EventHandler(hexBox_ByteProviderByteChanged);
            this.hexBox.CurrentLineChanged += Position_Changed;
            this.hexBox.CurrentPositionInLineChanged += Position_Changed;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            base.Controls.Add(this.cbEnableEdit);
            base.Controls.Add(this.hexBox);
            base.Controls.Add(this.toolStrip2);
            base.Controls.Add(this.toolStrip1);
            base.Name = "FrmHexEditor";
            base.Load += new EventHandler(this.FrmHexEditor_Load);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.toolStrip2.ResumeLayout(false);
            this.toolStrip2.PerformLayout();
            base.ResumeLayout(false);
            base.PerformLayout();
        }
    }
}
