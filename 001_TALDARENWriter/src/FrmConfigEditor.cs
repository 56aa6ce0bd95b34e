/*
 * Edits the configuration data of one MCU series in a three-column grid (config id, value,
 * describe). UpdateConfigDataSource walks
 * Global.WriterData[_mcuType].CfgDataProcessor.CurrCfgDataTable and adds one grid row per entry.
 * For each entry it creates a checked list, radio list or text box, which becomes a child of the
 * grid rather than a cell. ShowConfigView must follow it, because it sizes the bound columns and
 * lays those controls over column 1; scrolling and resizing repeat that layout. Each user edit is
 * written back to CfgDataProcessor by config id, the control is corrected to the processor's
 * answer, and OnUpdateCRC recomputes checksums and reports them through UpdateCRCAndChecksum.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Text.RegularExpressions;
using TALDARENUserControl;
using System.Linq;
using TALDAREN.Writer.DelegateSet;
namespace TALDAREN.Writer
{
    public partial class FrmConfigEditor : Form
    {
        /// <summary>
        /// The "value" column; hosted controls are positioned over its cells instead of showing
        /// cell text.
        /// </summary>
        private const int CHECKEDLISTBOX_COLUMN_INDEX  = 1;
        // -------------------------------------------
        //Events and delegates
        public event DelegateCollection.UpdateChecksum UpdateCRCAndChecksum;
        /// <summary>
        /// Raised from the radio handler only when the edited row reports both RomDifSize and
        /// BootRomSize as something other than -1.
        /// </summary>
        public event DelegateCollection.BootRomLenChanged BootRomLenChanged;
        // -------------------------------------------
        int _curRowNum  = 0;
        /// <summary>
        /// Bound to the grid. It is created with its three columns on the first rebuild, then
        /// emptied and reused on later rebuilds.
        /// </summary>
        DataTable _dgvDatas  = null;
        /// <summary>
        /// Key into Global.WriterData for every read and write in this form; the constructor
        /// replaces this default.
        /// </summary>
        McuSeriesType _mcuType  = McuSeriesType.M3A1206;
        IFileDataProcessor _fileDataProcessor  = null;
        /// <summary>
        /// These three lists are in creation order, and a GridCellDataInfo.ControlIndex is a
        /// position in the list matching its DispType.
        /// </summary>
        List<ColorCodedCheckedListBox> _clbList  = new List<ColorCodedCheckedListBox> { };
        List<RadioButtonList> _rblList  = new List<RadioButtonList> { };
        List<TextBox> _tbList  = new List<TextBox> { };
        ToolTip _tipInfo  = new ToolTip();
        /// <summary>
        /// Entries are appended as controls are created; layout and reset read entry i as the one
        /// for grid row i.
        /// </summary>
        List<GridCellDataInfo> _attrColumnInfo  = new List<GridCellDataInfo> { };
        // -------------------------------------------
        public FrmConfigEditor(McuSeriesType type)
        {
            InitializeComponent();
            // Assigned after InitializeComponent, so nothing that runs during designer setup sees
            // the chosen series.
            _mcuType = type;
            this.ForeColor  = Color.Black;
        }
        // ---------------------------------------------------------------
        public McuSeriesType McuType
        {
            get { return _mcuType; }
        }
        public IFileDataProcessor FileDataProcessor
        {
            get { return _fileDataProcessor; }
            set { _fileDataProcessor  = value; }
        }
        // ---------------------------------------------------------------
        public void UpdateConfigDataSource()
        {
            try
            {
                // DataSource is still null only before the first binding. Later calls unbind so
                // the grid drops its columns, then rebind the same table below.
                if (dgvCfgEditor.DataSource == null)
                {
                    _dgvDatas = new DataTable();
                    _dgvDatas.Columns.Add("config");
                    _dgvDatas.Columns.Add("value");
                    _dgvDatas.Columns.Add("describe");
                }
                else
                {
                    _dgvDatas.Rows.Clear();
                    dgvCfgEditor.DataSource  = null;
                }
                // ------------------------------------------
                _clbList.Clear();
                _rblList.Clear();
                _tbList.Clear();
                _attrColumnInfo.Clear();
                // ------------------------------------------
                List<Control> controls  = dgvCfgEditor.Controls.OfType<Control>( ).ToList( );
                foreach ( Control item in controls )
                {
                    string type  = item.GetType( ).ToString( );
                    if ( item.GetType( ) == typeof( ColorCodedCheckedListBox ) || item.GetType( ) == typeof( RadioButtonList ) || item.GetType( ) == typeof( TextBox ) )
                    {
                        dgvCfgEditor.Controls.Remove( item );
                    }
                }
                // ------------------------------------------
                _curRowNum = 0;
                // Grid row order equals table order, which the handlers rely on when they use
                // CurrCfgDataTable[rowIndex] with a row index taken from a control's Tag.
                foreach ( CurrentConfigData item in Global.WriterData[ _mcuType ].CfgDataProcessor.CurrCfgDataTable )
                {
                    //Switch checkbox attribute config data
                    if ( item.CheckAttrList.Count > 0 )
                    {
                        InitGridCheckListBox( item );
                    }
                    //Switch radiobutton attribute config data
                    if ( item.RadioAttrList.Count > 0 )
                    {
                        InitGridRadioButtonList( item );
                    }
                    //Switch textbox attribute config data
                    if ( item.TextBoxData.TextBoxDataList.Count > 0 )
                    {
                        InitGridTextBox( item );
                    }
                    // Column 1 stays empty; its content is the overlaid control.
                    DataRow rowData  = _dgvDatas.NewRow( );
                    rowData[ 0 ]  = item.CfgId;
                    rowData[ 2 ]  = item.Describe;
                    _dgvDatas.Rows.Add( rowData );
                    ++_curRowNum;
                }
                //Assign DataGridView DataSource 
                dgvCfgEditor.DataSource  = _dgvDatas;
            }
            catch ( Exception e )
            {

                throw e;
            }
          
        }
        /// <summary>
        /// Needs a prior UpdateConfigDataSource: it indexes Columns[0..2], which exist only after
        /// binding, and lays out the controls it created.
        /// </summary>
        public void ShowConfigView()
        {
            SetDataGridViewStyle();
            ShowCustomColumn( );
        }
        // ---------------------------------------------------------------
        public void ExportConfigToFile(string fileName)
        {
            try
            {
                // OpenOrCreate followed by seeking to Length keeps any existing content and
                // appends a record. The record is an ASCII "<type name>@<grid name>=" header, a
                // length prefix, then the config bytes.
                FileStream fileStream  = File.Open( fileName, FileMode.OpenOrCreate, FileAccess.Write, FileShare.Read );
                fileStream.Position  = fileStream.Length;
                StringBuilder h  = new StringBuilder( );
                h.AppendFormat( "{0}@{1}=", Global.DATAGRIDVIEW_TYPENAME, dgvCfgEditor.Name );
                byte[ ] adrar  = Encoding.ASCII.GetBytes( h.ToString( ) );
                fileStream.Write( adrar, 0, adrar.Length );
                byte[ ] writeBuffer  = Global.WriterData[ _mcuType ].CfgDataProcessor.GetConfigByteDatas( ).ToArray( );
                // BitConverter gives all 8 bytes of the long in machine byte order, and only the
                // first CONFIGURATION_DATA_LENGTH_BYTES of them are written. On a little-endian
                // machine those are the low-order bytes; for 256 config bytes they start 0x00,
                // 0x01.
                byte[ ] bufferLen  = BitConverter.GetBytes( ( long ) writeBuffer.Length );
                fileStream.Write( bufferLen, 0, ( int ) Global.CONFIGURATION_DATA_LENGTH_BYTES );
                fileStream.Write( writeBuffer, 0, writeBuffer.Length );
                fileStream.Close( );
            }
            catch ( Exception e )
            {

                throw e;
            }
        }
        // ---------------------------------------------------------------
        private void btnLoad_Click(object sender, EventArgs e)
        {
            OpenFileDialog ofd  = new OpenFileDialog( );            
            ofd.Filter  = "hex(*.hex)|*.hex";
            
            // Cancelling the dialog leaves data, grid and checksums untouched.
            if (ofd.ShowDialog( ) == DialogResult.OK)
            {
                _fileDataProcessor  = new HexFileDataProcessor(ofd.FileName, _mcuType, false);
                _fileDataProcessor.ReadDatas();
                // The loaded bytes are applied from offset 0 before the rebuild, so the grid is
                // built from the processor state this call leaves behind.
                Global.WriterData[_mcuType].SetConfigDatas( (_fileDataProcessor as HexFileDataProcessor).Datas , 0);
              
                UpdateConfigDataSource();
                ShowConfigView();
                OnUpdateCRC();
            }
        }
        private void btnExport_Click(object sender, EventArgs e)
        {
            SaveFileDialog sfd  = new SaveFileDialog( );
            sfd.Filter  = "hex文件|*.hex";
            if( sfd.ShowDialog( ) == DialogResult.OK )
            {
                // Writes a hex file of the current config bytes starting at offset 0, not the
                // appended record format of ExportConfigToFile.
                _fileDataProcessor  = new HexFileDataProcessor( sfd.FileName , Global.WriterData[ _mcuType ].CfgDataProcessor.GetConfigByteDatas( ) , 0 );
                _fileDataProcessor.SaveFile( );
            }
        }
        private void btnReset_Click(object sender, EventArgs e)
        {
            try
            {
                // Restores the data keyed by the MCU name and recomputes checksums. It then pushes
                // values into the existing controls instead of rebuilding them, so the grid layout
                // is kept.
                Global.WriterData[_mcuType].SetConfigDatas(Global.WriterData[_mcuType].McuInfo.Name);
                Global.WriterData[_mcuType].CfgDataProcessor.IsInitCfgDataSource = false;
                OnUpdateCRC();
                // Row i must match both _attrColumnInfo[i] and CurrCfgDataTable[i], as set up
                // during the rebuild.
                for (int i = 0; i < _curRowNum; i++)
                {
                    dgvCfgEditor.Rows[i].Cells[0].Value.ToString();
                    if (_attrColumnInfo[i].DispType == ConfigAttrDispType.CheckBox)
                    {
                        for (int j = 0; j < _clbList[_attrColumnInfo[i].ControlIndex].Items.Count; j++)
                        {
                            // Item j corresponds to CheckAttrList[j] because InitGridCheckListBox
                            // added items in that order.
                            _clbList[_attrColumnInfo[i].ControlIndex].SetItemChecked(j, Global.WriterData[_mcuType].CfgDataProcessor.CurrCfgDataTable[i].CheckAttrList[j].Checked);
                        }
                    }
                    else if (ConfigAttrDispType.RadioButton == _attrColumnInfo[i].DispType)
                    {
                        _rblList[_attrColumnInfo[i].ControlIndex].SetItemChecked(Global.WriterData[_mcuType].CfgDataProcessor.CurrCfgDataTable[i].SelRadioAttrIndex, true);
                    }
                    else if (ConfigAttrDispType.TextBox == _attrColumnInfo[i].DispType)
                    {
                        // The text box Tag holds its config entry. The byte count it displays is
                        // read back from the processor at that entry's CfgOffset.
                        TextBox tb = _tbList[_attrColumnInfo[i].ControlIndex];
                        CurrentConfigData item = (CurrentConfigData)tb.Tag;
                        List<byte> datas = new List<byte> { };
                        Global.WriterData[_mcuType].CfgDataProcessor.GetDatas(item.TextBoxData.CfgOffset, item.TextBoxData.TextBoxDataList.Count, datas);
                        SetTextBoxValueOfGrid(datas, tb);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        private void dgvCfgEditor_SelectionChanged(object sender, EventArgs e)
        {
            // Cancels every selection as soon as it happens, so no row is ever shown highlighted
            // behind the overlaid controls.
            dgvCfgEditor.ClearSelection();
        }        
        // ---------------------------------------------------------------
        private void OnUpdateCRC()
        {
            // Without a subscriber nothing is recomputed, so checksums go stale until a handler is
            // attached.
            if ( UpdateCRCAndChecksum != null )
            {
                Global.WriterData[_mcuType].UpdateCrcAndChecksum();
                UpdateCRCAndChecksum(Global.WriterData[_mcuType].CodeCRC16, Global.WriterData[_mcuType].ConfigCRC16, Global.WriterData[_mcuType].DataCRC16, Global.WriterData[_mcuType].ConfigChecksum);
            }
        }
        // ---------------------------------------------------------------
        private void InitCheckedListBox(int rowIndex, ColorCodedCheckedListBox clBox)
        {
            clBox.Items.Clear();
            // CheckOnClick makes one click both select and toggle an item, and that change of
            // selection is what clBox_SelectedIndexChanged reacts to.
            clBox.CheckOnClick = true;
            clBox.Sorted = false;
            clBox.IntegralHeight = false;
            // The row index later lets the handler read the config id from column 0 and find the
            // matching CurrCfgDataTable entry.
            clBox.Tag = rowIndex;
            clBox.BorderStyle = BorderStyle.None;
            clBox.SelectedIndexChanged += new EventHandler(clBox_SelectedIndexChanged);
            clBox.KeyDown += new KeyEventHandler(clBox_KeyDown);
        }
        private void InitRadioButtonList(int rowIndex, RadioButtonList rbtnList)
        {
            rbtnList.Tag = rowIndex;
            rbtnList.BorderStyle = BorderStyle.None;
            rbtnList.RadioItemSeleted += new RadioButtonList.RadioSelectedHandler( rbtnList_RadioItemSeleted );
        }

        /// <summary>
        /// Writes the clicked item's new check state by config id and attribute name. It then asks
        /// the processor for the state that results, since the processor may refuse the change.
        /// </summary>
        private void clBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            ColorCodedCheckedListBox clBox = sender as ColorCodedCheckedListBox;
            int rowIndex = (int)clBox.Tag;
            string strCfgIdTmp = dgvCfgEditor.Rows[rowIndex].Cells[ 0 ].Value.ToString();
            string attrName = clBox.SelectedItem.ToString();
            bool attrSel = clBox.GetItemChecked(clBox.SelectedIndex);
            Global.WriterData[_mcuType].CfgDataProcessor.SetConfigDatas(strCfgIdTmp, attrName, attrSel, Global.WriterData[_mcuType].McuInfo.McuConfigSeries);
            bool ret = Global.WriterData[_mcuType].CfgDataProcessor.UpdateCurCfgDataTableOnCheckChanged(strCfgIdTmp, clBox.SelectedIndex, Global.WriterData[ _mcuType ].CfgDataProcessor.CurrCfgDataTable[ rowIndex ] );
            // When the processor's answer differs, the check is set back. For example, checking an
            // item the processor answers false for leaves it unchecked.
            if( attrSel != ret )
            {
                clBox.SetItemChecked(clBox.SelectedIndex, ret);
            }
            OnUpdateCRC();
        }

        /// <summary>
        /// Same flow as the checked list. The processor returns the index that is actually
        /// selected, and the control is moved there when it differs from the user's pick.
        /// </summary>
        private void rbtnList_RadioItemSeleted(object sender, RadioButtonList.SelectedEventArgs e)
        {
            RadioButtonList rBtnList = sender as RadioButtonList;
            int rowIndex = (int)rBtnList.Tag;
            string id = dgvCfgEditor.Rows[ rowIndex ].Cells[ 0 ].Value.ToString( );
            // ---------------------------------------------------------
            Global.WriterData[ _mcuType ].CfgDataProcessor.SetConfigDatas( id , rBtnList.SelectedItem.Text , Global.WriterData[ _mcuType ].McuInfo.McuConfigSeries , null );
            int ret  = Global.WriterData[ _mcuType ].CfgDataProcessor.UpdateCurCfgDataTableOnRadioSelChanged( id , rBtnList.SelectedIndex , Global.WriterData[ _mcuType ].CfgDataProcessor.CurrCfgDataTable[ rowIndex ] );
            if( ret != rBtnList.SelectedIndex )
            {
                rBtnList.SetItemChecked( ret , true );
            }
            // The BootRomLenChanged check uses values the processor left on this row after the
            // update above.
            if (Global.WriterData[_mcuType].CfgDataProcessor.CurrCfgDataTable[rowIndex].RomDifSize != -1 && Global.WriterData[_mcuType].CfgDataProcessor.CurrCfgDataTable[rowIndex].BootRomSize != -1 && BootRomLenChanged != null)
            {
                BootRomLenChanged(Global.WriterData[_mcuType].CfgDataProcessor.CurrCfgDataTable[rowIndex].RomDifSize, Global.WriterData[_mcuType].CfgDataProcessor.CurrCfgDataTable[rowIndex].BootRomSize);
            }
            OnUpdateCRC( );
        }

        private void clBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Space would toggle the focused item without changing the selection, bypassing the
            // write-back handler; suppressing it leaves mouse clicks as the only way to toggle.
            if (e.KeyCode == Keys.Space)
            {
                e.SuppressKeyPress = true;
            }
        }
        // ---------------------------------------------------------------
        private void SetDataGridViewStyle()
        {
            // The header height cannot be set while the mode is AutoSize, as the designer
            // configures it. Switching to EnableResizing lets the 50 px height take effect, and
            // DisableResizing then locks it.
            dgvCfgEditor.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.EnableResizing;
            dgvCfgEditor.EnableHeadersVisualStyles = false;
            dgvCfgEditor.ColumnHeadersDefaultCellStyle.BackColor = Color.LightYellow;
            dgvCfgEditor.ColumnHeadersHeight = 50;
            dgvCfgEditor.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            // For a 700 px wide grid, columns 0 and 1 get 100 px each and column 2 gets
            // 700-100-100-5 = 495 px.
            dgvCfgEditor.Columns[ 0 ].Width = dgvCfgEditor.Width / 7;
            dgvCfgEditor.Columns[ 1 ].Width = dgvCfgEditor.Width / 7;
            dgvCfgEditor.Columns[ 2 ].Width = dgvCfgEditor.Width - dgvCfgEditor.Columns[ 0 ].Width - dgvCfgEditor.Columns[ 1 ].Width - 5;
            dgvCfgEditor.Columns[ 0 ].SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            dgvCfgEditor.Columns[ 1 ].SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            dgvCfgEditor.Columns[ 2 ].SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            dgvCfgEditor.Columns[ 2 ].DefaultCellStyle.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            dgvCfgEditor.Update();
        }
        /// <summary>
        /// Hides every hosted control, then sizes and places each row's control at that row's value
        /// cell.
        /// </summary>
        private void ShowCustomColumn()
        {
            int i = 0;
            foreach (ColorCodedCheckedListBox clb in _clbList)
            {
                clb.Visible = false;
            }
            foreach (RadioButtonList clb in _rblList)
            {
                clb.Visible = false;
            }
            foreach (TextBox tb in _tbList)
            {
                tb.Visible = false;
            }
            Rectangle rect;
            int index = 0; ;
            for (i = 0; i < _curRowNum; i++)
            {
                index = _attrColumnInfo[i].ControlIndex;
                if (_attrColumnInfo[i].DispType == ConfigAttrDispType.CheckBox)
                {
                    // Rows only grow to fit, never shrink. A 23 px row holding a list with a
                    // preferred height of 60 becomes 65 px, and the list is 60 px high at the cell
                    // top plus 1.
                    if (dgvCfgEditor.Rows[i].Height < _clbList[index].PreferredHeight + 5)
                    {
                        dgvCfgEditor.Rows[i].Height = _clbList[index].PreferredHeight + 5;
                    }
                    _clbList[index].Height = _clbList[index].PreferredHeight;
                    // Read after the row height is adjusted, so the rectangle includes it. With
                    // cutOverflow false it is the whole cell in grid coordinates and follows
                    // scrolling.
                    rect = dgvCfgEditor.GetCellDisplayRectangle(CHECKEDLISTBOX_COLUMN_INDEX, i, false);
                    _clbList[index].Left = rect.Left + 1;
                    _clbList[index].Top = rect.Top + 1;
                    // Width 5 px narrower than the cell, offset 1 px from its left edge.
                    _clbList[index].Width = rect.Width - 5;
                    _clbList[index].Visible = true;
                }
                else if (ConfigAttrDispType.RadioButton == _attrColumnInfo[i].DispType)
                {
                    if (dgvCfgEditor.Rows[i].Height < _rblList[index].PreferredHeight + 5)
                    {
                        dgvCfgEditor.Rows[i].Height = _rblList[index].PreferredHeight + 5;
                    }
                    _rblList[index].Height = _rblList[index].PreferredHeight;
                    rect = dgvCfgEditor.GetCellDisplayRectangle(CHECKEDLISTBOX_COLUMN_INDEX, i, false);
                    _rblList[index].Left = rect.Left + 1;
                    _rblList[index].Top = rect.Top + 1;
                    _rblList[index].Width = rect.Width - 5;
                    _rblList[index].Visible = true;
                }
                else
                {
                    //TextBox
                    if (dgvCfgEditor.Rows[i].Height < _tbList[index].PreferredHeight + 5)
                    {
                        dgvCfgEditor.Rows[i].Height = _tbList[index].PreferredHeight + 5;
                    }
                    _tbList[index].Height = _tbList[index].PreferredHeight;
                    rect = dgvCfgEditor.GetCellDisplayRectangle(CHECKEDLISTBOX_COLUMN_INDEX, i, false);
                    _tbList[index].Left = rect.Left + 1;
                    _tbList[index].Top = rect.Top + 1;
                    _tbList[index].Width = rect.Width - 5;
                    _tbList[index].Visible = true;
                }
            }
        }
        // ---------------------------------------------------------------
        private void dgvCfgEditor_Scroll(object sender, ScrollEventArgs e)
        {
            // Hosted controls are grid children, not cells, so they do not move with scrolling or
            // resizing unless laid out again.
            ShowCustomColumn();
        }
        private void dgvCfgEditor_Resize(object sender, EventArgs e)
        {
            ShowCustomColumn();

        }
        /// <summary>
        /// Maps a grid row to its control kind and the control's position in that kind's list;
        /// ControlIndex defaults to -1 when no index is given.
        /// </summary>
        public class GridCellDataInfo
        {
            public ConfigAttrDispType DispType;
            public int ControlIndex;
            public GridCellDataInfo(ConfigAttrDispType type, int id = -1)
            {
                DispType = type;
                ControlIndex = id;
            }
        }
        private void InitGridCheckListBox(CurrentConfigData item)
        {
            ColorCodedCheckedListBox clBox = new ColorCodedCheckedListBox();
            // _curRowNum is the index the row will get, because it is incremented only after the
            // row is added.
            InitCheckedListBox(_curRowNum, clBox);
            for (int i = 0; i < item.CheckAttrList.Count; i++)
            {
                clBox.Items.Add(item.CheckAttrList[i].Name);
                clBox.SetItemChecked(i, item.CheckAttrList[i].Checked);
            }
            _clbList.Add(clBox);
            dgvCfgEditor.Controls.Add(clBox);
            _attrColumnInfo.Add(new GridCellDataInfo(ConfigAttrDispType.CheckBox, _clbList.Count - 1));
        }

        private void InitGridRadioButtonList(CurrentConfigData item)
        {
            RadioButtonList rbtnList = new RadioButtonList();
            InitRadioButtonList(_curRowNum, rbtnList);
            // Column "Value" holds "1" for the selected index and "0" for the others;
            // SelectedIndex is also set explicitly after binding.
            DataTable dataTable = new DataTable();
            dataTable.Columns.Add("Text");
            dataTable.Columns.Add("Value");
            for (int j = 0; j < item.RadioAttrList.Count; j++)
            {
                DataRow row = dataTable.NewRow();
                row[0] = item.RadioAttrList[j];
                row[1] = ((item.SelRadioAttrIndex == j) ? "1" : "0");
                dataTable.Rows.Add(row);
            }
            rbtnList.DataSource = dataTable;
            rbtnList.DisplayMember = "Text";
            rbtnList.ValueMember = "Value";
            rbtnList.DataBind();
            rbtnList.SelectedIndex = item.SelRadioAttrIndex;
            _rblList.Add(rbtnList);
            dgvCfgEditor.Controls.Add(rbtnList);
            _attrColumnInfo.Add(new GridCellDataInfo(ConfigAttrDispType.RadioButton, _rblList.Count - 1));
        }

        private void InitGridTextBox(CurrentConfigData item)
        {
            TextBox tb = new TextBox();
            tb.BackColor = Color.White;
            // The Tag holds the config entry itself, not a row index; Tb_Leave and Tb_MouseHover
            // take the id and maximum length from it.
            tb.Tag = item;
            SetTextBoxValueOfGrid(item.TextBoxData.TextBoxDataList, tb);
            tb.MouseHover += new EventHandler(Tb_MouseHover);
            tb.Enter += new EventHandler(Tb_Enter);
            tb.Leave += new EventHandler(Tb_Leave);
            _tbList.Add(tb);
            dgvCfgEditor.Controls.Add(tb);
            _attrColumnInfo.Add(new GridCellDataInfo(ConfigAttrDispType.TextBox, _tbList.Count - 1));
        }

        /// <summary>
        /// Clears the red error background when the box is focused again.
        /// </summary>
        private void Tb_Enter(object sender, EventArgs e)
        {
            ((TextBox)sender).BackColor = Color.White;
        }

        /// <summary>
        /// Parses the text as hex and writes it back only when valid.
        /// </summary>
        private void Tb_Leave(object sender, EventArgs e)
        {
            TextBox tb = (TextBox)sender;
            CurrentConfigData item = (CurrentConfigData)(tb.Tag);
            int maxDataCount = item.TextBoxData.TextBoxDataList.Count;
            try
            {
                List<byte> datas = new List<byte>();
                string text = tb.Text;
                if (IsHexademical(text))
                {
                    // Pairs are read from the right, so the list is least significant byte first.
                    // "1A2B3" yields 0xB3, 0xA2, then the leftover "1" as 0x01.
                    while (text.Length >= 2)
                    {
                        datas.Add(Convert.ToByte(text.Substring(text.Length - 2, 2), 16));
                        text = text.Substring(0, text.Length - 2);
                    }
                    if ( text.Length > 0 )
                    {
                        datas.Add( Convert.ToByte( text , 16 ) );
                    }
                    // Too many bytes shows an error and returns before anything is written,
                    // leaving the invalid text in place.
                    if (datas.Count > maxDataCount)
                    {
                        tb.BackColor = Color.Red;
                        Global.ShowError(String.Format("数据格式不正确，最长只能输入{0}byte！", maxDataCount));
                        return;
                    }
                    // Zero padding fills the high-order end: with a 4-byte field, B3 A2 01 becomes
                    // B3 A2 01 00, redisplayed as "0001A2B3".
                    for (int i = datas.Count; i < maxDataCount; i++)
                    {
                        datas.Add((byte)0);
                    }
                    string id = item.CfgId;
                    Global.WriterData[_mcuType].CfgDataProcessor.SetConfigDatas(id, Global.WriterData[_mcuType].McuInfo.McuConfigSeries, datas);
                    Global.WriterData[_mcuType].CfgDataProcessor.UpdateCurCfgDataTableOnTextBoxChanged(id, datas);
                    SetTextBoxValueOfGrid(datas, tb);
                    OnUpdateCRC();
                }
                else
                {
                    // Reached also for empty text, since the pattern requires at least one digit.
                    tb.BackColor = Color.Red;
                    Global.ShowError("数据格式不正确，请输入十六进制数！");
                }
            }
            catch (Exception ex)
            {
                // Marks the box red before passing the exception on.
                tb.BackColor = Color.Red;
                throw ex;
            }
        }

        private void Tb_MouseHover(object sender, EventArgs e)
        {
            TextBox tb = (TextBox)sender;
            int maxDataCount = ((CurrentConfigData)tb.Tag).TextBoxData.TextBoxDataList.Count;
            // Tooltip shows the field's maximum byte count.
            _tipInfo.Show(String.Format("16进制显示，最大字节数：{0}byte", maxDataCount), tb);
        }

        private bool IsHexademical(string str)
        {
            // One or more hex digits and nothing else; a "0x" prefix or spaces fail the match.
            return Regex.IsMatch(str, @"^([A-Fa-f0-9]+$)");
        }

        /// <summary>
        /// Inverse of the parsing in Tb_Leave. Bytes are written last to first as two uppercase hex
        /// digits, so [0x0A, 0x01] shows as "010A".
        /// </summary>
        private void SetTextBoxValueOfGrid(List<byte> datas, TextBox tb)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = (datas.Count - 1); i >= 0; i--)
            {
                sb.Append(String.Format("{0:X2}", datas[i]));
            }
            tb.Text = sb.ToString();
        }
    }
}
