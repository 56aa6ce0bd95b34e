/*
 * Builds a chip-configuration dialog: it binds one row per configuration item into a three-column
 * grid and lays a live editor control over each row's value cell. On Load the global Mcu is cloned
 * into _mcuTemp, and every edit goes to that clone through CfgDataProcessor. OK copies the clone
 * back into Global.mcu and raises notifications; Cancel drops it. Each editor holds its own grid
 * row or data item, so its handler can find the config id, write the new value, re-read the linked
 * state and check for conflicts. Scrolling and resizing do not move the overlay controls, so
 * ShowCustomColumn places them again each time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using TALDARENUserControl;
using System.Data;
using System.Text.RegularExpressions;
using System.Drawing;


namespace belmeto
{
    public partial class FrmConfig : Form
    {
        #region

        /// <summary>
        /// Checked-list editors in the order they were built; GridCellDataInfo.ControlIndex points
        /// into this list for CheckBox rows.
        /// </summary>
        private readonly List<ColorCodedCheckedListBox> _clbAttrList=new List<ColorCodedCheckedListBox>();
        /// <summary>
        /// Radio-list editors, indexed by ControlIndex for RadioButton rows.
        /// </summary>
        private readonly List<RadioButtonList> _rbtnlAttrList = new List<RadioButtonList>();
        /// <summary>
        /// Hex text editors, indexed by ControlIndex for TextBox rows; each box's Tag holds its
        /// CurrentConfigData.
        /// </summary>
        private readonly List<TextBox> _tbList = new List<TextBox>();
        /// <summary>
        /// One shared tooltip, reused by every hex box for its length hint.
        /// </summary>
        private readonly ToolTip _tipInfo = new ToolTip();

        /// <summary>
        /// One entry per grid row, in row order; ShowCustomColumn and btnDefault_Click read it by
        /// row index, so row i must have added exactly one entry.
        /// </summary>
        private readonly List<GridCellDataInfo> _attrColumnInfo=new List<GridCellDataInfo>();

        /// <summary>
        /// Set true at the end of Load and false again in FormClosed, so other code can tell
        /// whether a config form is open.
        /// </summary>
        public static bool IsLoaded = false;

        /// <summary>
        /// Set by isExistConflict and read in FrmConfig_Shown; because it is static, a result from
        /// an earlier check carries over to the next form shown.
        /// </summary>
        public static bool IsConflict;
        public static string ConflictMsg;

        /// <summary>
        /// Working copy of Global.mcu that holds all edits until OK copies it back.
        /// </summary>
        private Mcu _mcuTemp;
        /// <summary>
        /// The grid column (the "value" column, index 1) under which every overlay control is
        /// placed, whatever its type.
        /// </summary>
        private const int CHECKEDLISTBOX_COLUMN_INDEX = 1;
        /// <summary>
        /// 数据量，非index值
        /// </summary>
        private int _curRowNum = 0;

        /// <summary>
        /// Dgv中显示数据的datatable
        /// </summary>
        private DataTable _dgvDatas;
        /// <summary>
        /// False while Load selects the first chip, so the handler that selection fires keeps the
        /// cloned data and does not reload chip data.
        /// </summary>
        private bool _isCompleteLoad;

        /// <summary>
        /// Links one grid row to its overlay editor: which list the editor is in (DispType) and its
        /// index there (ControlIndex).
        /// </summary>
        public class GridCellDataInfo
        {
            public ConfigAttrDispType DispType;
            public int ControlIndex;

            public GridCellDataInfo(ConfigAttrDispType type,int id)
            {
                DispType=type;
                ControlIndex=id;
            }
        }
        #endregion

        /// <summary>
        /// Raised from btnOK_Click only when the confirmed chip name differs from the one held
        /// before.
        /// </summary>
        public event Action McuNameChanged;

        /// <summary>
        /// Raised from btnOK_Click with the new ROM or boot ROM size taken from the first row that
        /// has a valid boot area.
        /// </summary>
        public event Action<DataType, int> DataSizeChanged;

        public FrmConfig()
        {
            InitializeComponent();
            // The control box is hidden as well, so the dialog's own way to close is through the
            // OK and Cancel buttons.
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ControlBox = false;
            this.StartPosition = FormStartPosition.CenterScreen;


            //为组合框添加所有芯片
            if (Global.McuNameList.Count > 0)
            {
                // Adding items does not change the selection, so the grid is first built when Load
                // sets SelectedIndex.
                cmbMcu.Items.AddRange(Global.McuNameList.ToArray());
            }

        }



        /// <summary>
        /// 更新Datasoure
        /// </summary>
        public void UpdateConfigDataSource()
        {
            // Rebuilds the bound table and the checked-list and radio editors from _mcuTemp's
            // current data table; any exception is caught here and ends the rebuild early with no
            // message.
            try
            {
                // The first call makes the three-column table; later calls empty it and unbind it
                // so the grid regenerates its columns when it is bound again.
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
                    dgvCfgEditor.DataSource = null;
                }



                // Clears the checked-list and radio lists and their row info, then removes those
                // two control types from the grid's children, copying the collection first because
                // it changes while the loop runs.
                _clbAttrList.Clear();
                _rbtnlAttrList.Clear();
                _attrColumnInfo.Clear();
                foreach (Control control in dgvCfgEditor.Controls.OfType<Control>().ToList() )
                {
                    if (control.GetType() == typeof(ColorCodedCheckedListBox) || control.GetType() == typeof(RadioButtonList))
                    {
                        dgvCfgEditor.Controls.Remove(control);
                    }
                }

                #region 按行设置数据源

                // _curRowNum counts rows as they are added, so while the loop runs it is the index
                // the next row will get, and the Init methods store it as their control's row.
                _curRowNum = 0;
                // Each row may add an editor for each non-empty attribute list; the lookups by row
                // in _attrColumnInfo need exactly one per row.
                foreach (CurrentConfigData item in _mcuTemp.CfgDataProcessor.CurrCfgDataTable)
                {
                    //为表格添加CheckedListbox列
                    if (item.CheckAttrList.Count>0)
                    {
                        InitGridCheckListBox(item);
                    }

                    //为表格添加RadioButtonList列
                    if(item.RadioAttrList.Count>0)
                    {
                        InitGridRadioButtonList(item);
                    }

                    //为表格添加TextBox列
                    if(item.TextBoxData.TextBoxDataList.Count >0)
                    {
                        InitGridTextBox(item);
                    }
                    //datatabel赋值
                    DataRow rowData = _dgvDatas.NewRow();
                    // Only the id and description are filled; the value cell stays empty because
                    // the editor control is drawn over it.
                    rowData[0] = item.CfgId;
                    rowData[2] = item.Describe;

                    _dgvDatas.Rows.Add(rowData);
                    _curRowNum += 1;

                }

                // Binding after all rows are added creates the grid columns that
                // SetDataGridViewStyle and ShowCustomColumn look up by index.
                dgvCfgEditor.DataSource = _dgvDatas;

                #endregion


            }
            catch (Exception)
            {
            }
           
        }



        /// <summary>
        /// Must run after UpdateConfigDataSource, because the styling reads bound columns by index
        /// and the placement reads _attrColumnInfo and the controls that call builds.
        /// </summary>
        public void ShowConfigView()
        {
            SetDataGridViewStyle(); //初始化gridview
            ShowCustomColumn();     //将checkedlistbox显示在表格上

        }

        /// <summary>
        /// Checks the given chip for a conflict and stores the result in the static IsConflict and
        /// ConflictMsg; a count of -1 from the processor means no conflict, and any other value
        /// selects which message to fetch.
        /// </summary>
        public static bool isExistConflict(Mcu mcu)
        {
            IsConflict = false;
            ConflictMsg = null;
            int cnt = mcu.CfgDataProcessor.IsExistConflict(mcu.McuConfigSeries);
            if (cnt!=-1)
            {
                IsConflict = true;
                ConflictMsg = XMLDataProcessor.GetInstance().GetConflictMsg(mcu.McuConfigSeries,cnt);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Work is done on a clone, so Cancel leaves Global.mcu untouched.
        /// </summary>
        private void FrmConfig_Load(object sender, EventArgs e)
        {
            
            _mcuTemp = (Mcu)Global.mcu.Clone();
            //设置下拉框选项为当前设置
            int index = cmbMcu.Items.IndexOf(_mcuTemp.Name);
            // Setting SelectedIndex fires cmbMcu_SelectedValueChanged, which builds the grid; when
            // the current chip name is not in the list, the first entry is chosen.
            if (index != -1)
            {
                cmbMcu.SelectedIndex = index;
            }
            else
            {
                 cmbMcu.SelectedIndex = 0;
             }

            // Set only after the selection above, so that first selection shows the cloned
            // settings rather than reloading chip data.
            _isCompleteLoad = true;
            IsLoaded = true;
        }



        /// <summary>
        /// Commits the working copy; the sizes are read from _mcuTemp before it is cloned into
        /// Global.mcu, and -1 marks "no row with a valid boot area".
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            int tempRomSize = -1;
            int tempBootRomSize = -1;
            foreach (CurrentConfigData item in _mcuTemp.CfgDataProcessor.CurrCfgDataTable)
            {
                if (item.ValidBootArea)
                {
                    // Worked example: OriginRomSize 65536 and RomDifSize 4096 give a ROM size of
                    // 61440.
                    tempRomSize = _mcuTemp.OriginRomSize - item.RomDifSize;
                    tempBootRomSize = item.BootRomSize;
                    break;
                }
            }
            // The old name must be kept before Global.mcu is replaced, since it is needed to tell
            // whether the chip changed.
            string oldMcuName = Global.mcu.Name;
            Global.mcu = (Mcu)_mcuTemp.Clone();

            if (!oldMcuName.Equals(Global.mcu.Name))
            {
                if (McuNameChanged != null)
                {
                    McuNameChanged();
                }
                // A different chip means the ROM, boot ROM and EEPROM buffers are loaded again.
                DelegateCollection.OnLoadHexByteProvider(DataType.Rom);
                DelegateCollection.OnLoadHexByteProvider(DataType.BootRom);
                DelegateCollection.OnLoadHexByteProvider(DataType.Eeprom);
            }


            // Each size is reported only if a row with a valid boot area was found; otherwise both
            // stay -1 and nothing is raised.
            if (DataSizeChanged != null)
            {
                  if (tempRomSize !=-1)
                    DataSizeChanged(DataType.Rom,tempRomSize );
                if (tempBootRomSize != -1)
                    DataSizeChanged(DataType.BootRom, tempBootRomSize);
            }

            // Setting DialogResult closes the form when it was shown with ShowDialog.
            DelegateCollection.OnConfigDatasChanged();
            DialogResult = System.Windows.Forms.DialogResult.OK;
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            DialogResult = System.Windows.Forms.DialogResult.Cancel;
        }

        /// <summary>
        /// Resets _mcuTemp to defaults, then pushes each row's default back into its existing
        /// editor without rebuilding the grid; an exception stops the loop, and any rows after it
        /// keep their old display.
        /// </summary>
        private void btnDefault_Click(object sender, EventArgs e)
        {
            try
            {
                //先把_mcuTemp中所有数据都设置为默认
                _mcuTemp.InitConfigDatas();
                _mcuTemp.CfgDataProcessor.IsInitCfgDataSource = false;
                //更新每个grid中的名称显示
                for (int i = 0; i < _curRowNum; i++)
                {
                    // The id read here is not used further in this loop.
                    string cfgId = dgvCfgEditor.Rows[i].Cells[(int)CfgDispMemberIndex.CfgIdColumn].Value.ToString();
                 
                    //checkedbox 特殊赋值
                    if (_attrColumnInfo[i].DispType == ConfigAttrDispType.CheckBox)
                    {
                        // Item j of the list box lines up with CheckAttrList[j], because
                        // InitGridCheckListBox added the items in that order.
                        for (int j = 0; j < _clbAttrList[_attrColumnInfo[i].ControlIndex].Items.Count; j++)
                        {
                            _clbAttrList[_attrColumnInfo[i].ControlIndex].SetItemChecked(j, _mcuTemp.CfgDataProcessor.CurrCfgDataTable[i].CheckAttrList[j].Checked);
                        }
                    }
                    //radiobuttonlist特殊赋值
                    else if (ConfigAttrDispType.RadioButton == _attrColumnInfo[i].DispType)
                    {
                         // Checks the default radio option by its index.
                         _rbtnlAttrList[_attrColumnInfo[i].ControlIndex].SetItemChecked(_mcuTemp.CfgDataProcessor.CurrCfgDataTable[i].SelRadioAttrIndex, true);
                   }
                //-----------------更新textbox控件为默认设置
                 else if (ConfigAttrDispType.TextBox == _attrColumnInfo[i].DispType)
                {
                   // Hex boxes keep their CurrentConfigData in Tag, so the offset and length come
                   // from there, and GetDatas fills tbList with the default values.
                   TextBox tb=_tbList[_attrColumnInfo[i].ControlIndex];
                   CurrentConfigData cfgdata = (CurrentConfigData) tb.Tag;
                   List<int> tbList = new List<int>();
                    _mcuTemp.CfgDataProcessor.GetDatas(cfgdata.TextBoxData.CfgOffset, cfgdata.TextBoxData.TextBoxDataList.Count, tbList);
                  SetTextBoxValueOfGrid(tbList,tb);
                   
                }
                    
              }
            }
            catch (Exception ex)
            {
                ex.ToString();

            }
          
        }


        private void FrmConfig_FormClosing(object sender, FormClosingEventArgs e)
        {
        }

        /// <summary>
        /// During Load (_isCompleteLoad false) the clone's data is shown as is; after Load a new
        /// choice reloads _mcuTemp with the named chip's data before the grid is rebuilt.
        /// </summary>
        private void cmbMcu_SelectedValueChanged(object sender, EventArgs e)
        {
            if(_isCompleteLoad)
                _mcuTemp.GetMcuDataInfo(cmbMcu.Text);

            UpdateConfigDataSource();
            ShowConfigView();
        }

        /// <summary>
        /// Filters the drop-down as the user types: each name that contains the upper-cased typed
        /// text is kept, so typing "f3" keeps names that contain "F3".
        /// </summary>
        private void cmbMcu_TextUpdate(object sender, EventArgs e)
        {
            cmbMcu.Items.Clear();
            List<string> strFind = new List<string>();

            foreach (string mcu in Global.McuNameList)
            {
                if (mcu.Contains(cmbMcu.Text.ToUpper()))
                {
                    strFind.Add(mcu);
                }
            }
            cmbMcu.Items.AddRange(strFind.ToArray());
            // After the items change, the caret is moved to the end of the typed text, and the
            // list is opened to show the matches.
            cmbMcu.SelectionStart = cmbMcu.Text.Length;
            Cursor = Cursors.Default;
            cmbMcu.DroppedDown = true;
        }


        /// <summary>
        /// checklistbox添加数据到grid  
        /// </summary>
        /// <param name="item"></param>
        private void InitGridCheckListBox(CurrentConfigData item)
        {
            // The row number stored in the control's Tag lets its handler find the config id in
            // the grid later.
            ColorCodedCheckedListBox checkedListBox = new ColorCodedCheckedListBox();
            InitCheckedListBox(_curRowNum, checkedListBox);

            for (int j = 0; j < item.CheckAttrList.Count; j++)
            {
                checkedListBox.Items.Add(item.CheckAttrList[j].Name);
                checkedListBox.SetItemChecked(j, item.CheckAttrList[j].Checked);
            }
            _clbAttrList.Add(checkedListBox);
            dgvCfgEditor.Controls.Add(checkedListBox);
            // The ControlIndex recorded is the position just added to _clbAttrList.
            _attrColumnInfo.Add(new GridCellDataInfo(ConfigAttrDispType.CheckBox,_clbAttrList.Count-1));
        }

        /// <summary>
        /// Radiobuttonlist添加数据到grid
        /// </summary>
        /// <param name="item"></param>
        private void InitGridRadioButtonList(CurrentConfigData item)
        {

            RadioButtonList radioButtonList = new RadioButtonList();
            InitRadioButtonList(_curRowNum, radioButtonList);
          
            // The radio list is bound to a table of option text and a "1"/"0" value that marks the
            // current selection.
            DataTable dataSource = new DataTable();
            dataSource.Columns.Add("Text");
            dataSource.Columns.Add("Value");

            for (int j = 0; j < item.RadioAttrList.Count; j++)
            {
                DataRow dr = dataSource.NewRow();
                dr[0] = item.RadioAttrList[j];
                dr[1] = (item.SelRadioAttrIndex == j ? "1" : "0");
                dataSource.Rows.Add(dr);
            }
            radioButtonList.DataSource = dataSource;
            radioButtonList.DisplayMember = "Text";
            radioButtonList.ValueMember = "Value";
            radioButtonList.DataBind();

            // The selection is set after DataBind so that it refers to the bound items.
            radioButtonList.SelectedIndex = item.SelRadioAttrIndex;
            _rbtnlAttrList.Add(radioButtonList);

            dgvCfgEditor.Controls.Add(radioButtonList);
            _attrColumnInfo.Add(new GridCellDataInfo(ConfigAttrDispType.RadioButton,_rbtnlAttrList.Count-1));


        }

        /// <summary>
        /// 设置ChecklistBox属性
        /// </summary>
        /// <param name="rowIndex"></param>
        /// <param name="clBox"></param>
        private void InitCheckedListBox(int rowIndex, ColorCodedCheckedListBox clBox)
        {
            // Tag gets the grid row index; clBox_SelectedIndexChanged casts it back to int to read
            // that row's config id.
            clBox.Items.Clear();
            clBox.CheckOnClick = true; //左键单击checkbox
            clBox.Sorted = false;   //是否按字母顺序排序
            clBox.IntegralHeight = false;   //调整大小时是否显示项目  
            clBox.Tag = rowIndex;    //设置单元格clickbox TAG为行标号            
            clBox.BorderStyle = BorderStyle.None;
            clBox.SelectedIndexChanged += new EventHandler(clBox_SelectedIndexChanged);
            clBox.KeyDown+=new KeyEventHandler(clBox_KeyDown);
        }

        /// <summary>
        /// 设置RadioButtonList属性
        /// </summary>
        /// <param name="rowIndex"></param>
        /// <param name="radioButtonList"></param>
        private void InitRadioButtonList(int rowIndex, RadioButtonList radioButtonList)
        {

            // As with checked lists, Tag holds the row index, which the selection handler casts
            // back.
            radioButtonList.Tag = rowIndex;    //设置单元格clickbox TAG为行标号            
            radioButtonList.BorderStyle = BorderStyle.None;
            radioButtonList.RadioItemSeleted += new RadioButtonList.RadioSelectedHandler(rbtnList_RadioItemSeleted);
        


        }


        /// <summary>
        /// radiobuttonlist选择后的处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>       
        private void rbtnList_RadioItemSeleted(object sender, RadioButtonList.SelectedEventArgs e)
        {
            // Writes the chosen option by its text, then asks the processor which option is now
            // selected, since linked settings may change it.
            RadioButtonList radioButtonList = sender as RadioButtonList;
            int rowIndex = (int)radioButtonList.Tag;
            string cfgId = dgvCfgEditor.Rows[rowIndex].Cells[(int)CfgDispMemberIndex.CfgIdColumn].Value.ToString();
            _mcuTemp.CfgDataProcessor.SetConfigDatas(cfgId, radioButtonList.SelectedItem.Text, _mcuTemp.McuConfigSeries, null);
           int index=_mcuTemp.CfgDataProcessor.UpdateCurCfgDataTableOnRadioSelChanged(cfgId ,rowIndex);

            // If the processor picked a different option than the user clicked, the control is
            // made to match the data.
            if(index!=radioButtonList.SelectedIndex)
            {
                radioButtonList.SetItemChecked(index, true);
            }
            // Both buttons are enabled first and then disabled again while a conflict remains, so
            // clearing a conflict restores them.
            btnOK.Enabled = true;
            btnCancel.Enabled = true;
            if(isExistConflict(_mcuTemp))
            {
                btnOK.Enabled = false;
                btnCancel.Enabled = false;
                Global.ShowError(ConflictMsg);
                return;
            }


        }

        /// <summary>
        /// checklistbox 选择后处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void clBox_SelectedIndexChanged(object sender, EventArgs e)
        {
          
            // Row index from Tag, then config id from that row's first column, then the selected
            // item's name and its current checked state are written to the processor.
            ColorCodedCheckedListBox clBox = sender as ColorCodedCheckedListBox;
            int rowIndex = (int)clBox.Tag;
            string cfgId = dgvCfgEditor.Rows[rowIndex].Cells[(int)CfgDispMemberIndex.CfgIdColumn].Value.ToString();
            //设置新值
          string cfgItem = clBox.SelectedItem.ToString();
          bool cfgValue = clBox.GetItemChecked(clBox.SelectedIndex);




          _mcuTemp.CfgDataProcessor.SetConfigDatas(cfgId, cfgItem, cfgValue, _mcuTemp.McuConfigSeries);
           // The processor returns the item's checked state after linked items are applied, which
           // can differ from what was clicked.
           bool checkedvalue= _mcuTemp.CfgDataProcessor.UpdateCurCfgDataTableOnCheckChanged(cfgId, clBox.SelectedIndex, rowIndex);
           
      
            //比较clbox和currentconfigdata中的状态是否一致，如果不一致，要在此强制设置一下clbox
            //为什么会不一致，因为某些boolattr之间有相互联动的效果，比如fcfg附加块和iap区，温度传感器和lcd控制之间
           if (cfgValue != checkedvalue)
            {
                clBox.SetItemChecked(clBox.SelectedIndex, checkedvalue);
            }
          
            // As in the radio handler, the buttons are re-enabled and then disabled while a
            // conflict remains.
            btnOK.Enabled = true;
            btnCancel.Enabled = true;
            if (isExistConflict(_mcuTemp))
            {
                btnOK.Enabled = false;
                btnCancel.Enabled = false;
                Global.ShowError(ConflictMsg);
                return;
            }
        }
        private void clBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Swallowing Space stops the keyboard from toggling items, so check changes come from
            // mouse clicks.
            if(e.KeyCode==Keys.Space)
            {
                e.SuppressKeyPress = true;
            }
        }


        /// <summary>
        /// 改变窗体尺寸事件，重置自定义column
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dgvCfgEditor_Resize(object sender, EventArgs e)
        {
            // The overlay controls sit in fixed positions inside the grid, so they are placed
            // again whenever cell positions can change.
            ShowCustomColumn();
        }

        private void dgvCfgEditor_Scroll(object sender, ScrollEventArgs e)
        {
            //拉动滚动条，重绘自定义columns
           ShowCustomColumn();
        }


        /// <summary>
        /// The grid is read-only and the controls do the editing, so no cell is left highlighted.
        /// </summary>
        private void dgvCfgEditor_SelectionChanged(object sender, EventArgs e)
        {
            //避免出现文字选定时被框上框的情况
            dgvCfgEditor.ClearSelection();
        }

        /// <summary>
        /// 设置gridview显示格式
        /// </summary>
        private void SetDataGridViewStyle()
        {
            //设置标题样式
            dgvCfgEditor.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.EnableResizing;
            // The header height is applied only when its size mode is not AutoSize, so resizing is
            // enabled before the height is set and then disabled.
            dgvCfgEditor.EnableHeadersVisualStyles = false;
            dgvCfgEditor.ColumnHeadersDefaultCellStyle.BackColor = Color.LightYellow;
            // 设置标题高度
            dgvCfgEditor.ColumnHeadersHeight = 50;
            // 不能拖动改变标题头尺寸
            dgvCfgEditor.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;

            //设置列宽
            dgvCfgEditor.Columns[(int)CfgDispMemberIndex.CfgIdColumn].Width = dgvCfgEditor.Width / 7;              // 宽
            // Worked example at the designer width of 699: the id and value columns get 699/7 = 99
            // each, and the description gets 699 - 99 - 99 - 3 = 498.
            dgvCfgEditor.Columns[(int)CfgDispMemberIndex.ValueColumn].Width = dgvCfgEditor.Width / 7;              // 宽
            dgvCfgEditor.Columns[(int)CfgDispMemberIndex.DescribeColumn].Width =
                dgvCfgEditor.Width - dgvCfgEditor.Columns[(int)CfgDispMemberIndex.CfgIdColumn].Width -
                dgvCfgEditor.Columns[(int)CfgDispMemberIndex.ValueColumn].Width - 3;//筛选字段
            //取消排序功能
            dgvCfgEditor.Columns[(int)CfgDispMemberIndex.CfgIdColumn].SortMode = DataGridViewColumnSortMode.NotSortable;
            dgvCfgEditor.Columns[(int)CfgDispMemberIndex.ValueColumn].SortMode = DataGridViewColumnSortMode.NotSortable;
            dgvCfgEditor.Columns[(int)CfgDispMemberIndex.DescribeColumn].SortMode = DataGridViewColumnSortMode.NotSortable;
            //设置换行
            dgvCfgEditor.Columns[(int)CfgDispMemberIndex.DescribeColumn].DefaultCellStyle.WrapMode = DataGridViewTriState.True;

            // Expects the grid to be bound already, because the columns are reached by index.
            dgvCfgEditor.Update();
        }

        /// <summary>
        /// 显示自定义column
        /// </summary>
        private void ShowCustomColumn()
        {
            //全部checkedlistbox隐藏
            foreach (ColorCodedCheckedListBox clbox in _clbAttrList)
            {
                // Every editor is hidden first, so only those placed in the loop below are shown.
                clbox.Visible = false;
            }
            //全部隐藏radiobuttonlist
            foreach (RadioButtonList rbList in _rbtnlAttrList)
            {
                rbList.Visible = false;
            }

            foreach(TextBox tb in _tbList)
            {
                tb.Visible = false;
            }

            // Every editor type goes in the value column, whatever its type.
            int cellId = CHECKEDLISTBOX_COLUMN_INDEX;
            int controlIndex =0 ; //checklistbox和radiobuttonlist共用index
            for (int rowIndex = 0; rowIndex < _curRowNum; rowIndex++)
            {
                  // ControlIndex points into the list that matches DispType, so the same variable
                  // serves all three branches.
                  controlIndex = _attrColumnInfo[rowIndex].ControlIndex;
               //checlistbox赋值
              if ( _attrColumnInfo[rowIndex].DispType==ConfigAttrDispType.CheckBox)
                {
               
                    // A row grows to fit its control plus 5 pixels but is never shrunk here, so a
                    // tall row stays tall.
                    if (dgvCfgEditor.Rows[rowIndex].Height < _clbAttrList[controlIndex].PreferredHeight + 5) //5是偏移量
                    {
                        dgvCfgEditor.Rows[rowIndex].Height = _clbAttrList[controlIndex].PreferredHeight + 5;
                    }
                    _clbAttrList[controlIndex].Height = _clbAttrList[controlIndex].PreferredHeight;

                    // The control is laid over the cell's rectangle with a 1-pixel inset and 5
                    // pixels less width, so the grid lines stay visible.
                    Rectangle rect = dgvCfgEditor.GetCellDisplayRectangle(cellId, rowIndex, false);

                    _clbAttrList[controlIndex].Left = rect.Left + 1;
                    _clbAttrList[controlIndex].Top = rect.Top + 1;
                    _clbAttrList[controlIndex].Width = rect.Width - 5;
                    _clbAttrList[controlIndex].Visible = true;
                }
              else if (ConfigAttrDispType.RadioButton ==_attrColumnInfo[rowIndex].DispType )
              {
                  if (dgvCfgEditor.Rows[rowIndex].Height < _rbtnlAttrList[controlIndex].PreferredHeight + 5) //5是偏移量
                  {
                      dgvCfgEditor.Rows[rowIndex].Height = _rbtnlAttrList[controlIndex].PreferredHeight + 5;
                  }
                  _rbtnlAttrList[controlIndex].Height = _rbtnlAttrList[controlIndex].PreferredHeight;

                  Rectangle rect = dgvCfgEditor.GetCellDisplayRectangle(cellId, rowIndex, false);

                  _rbtnlAttrList[controlIndex].Left = rect.Left + 1;
                  _rbtnlAttrList[controlIndex].Top = rect.Top + 1;
                  _rbtnlAttrList[controlIndex].Width = rect.Width - 5;
                  _rbtnlAttrList[controlIndex].Visible = true;
              }
              else
                    {
                        // Rows that are neither CheckBox nor RadioButton are treated as TextBox
                        // rows.
                        if (dgvCfgEditor.Rows[rowIndex].Height < _tbList[controlIndex].PreferredHeight + 5) //5是偏移量
                        {
                            dgvCfgEditor.Rows[rowIndex].Height = _tbList[controlIndex].PreferredHeight + 5;
                        }
                        _tbList[controlIndex].Height = _tbList[controlIndex].PreferredHeight;

                        Rectangle rect = dgvCfgEditor.GetCellDisplayRectangle(cellId, rowIndex, false);

                        _tbList[controlIndex].Left = rect.Left + 1;
                        _tbList[controlIndex].Top = rect.Top + 1;
                        _tbList[controlIndex].Width = rect.Width - 5;
                        _tbList[controlIndex].Visible = true;
                    }

            }

        }



        /// <summary>
        /// textbox数据显示到
        /// </summary>
        /// <param name="item"></param>
        private void InitGridTextBox(CurrentConfigData item)
        {
            // The box's Tag holds the whole CurrentConfigData rather than a row number; the Leave,
            // Enter and hover handlers cast it back.
            TextBox hexEditor = new TextBox();
            hexEditor.BackColor = Color.White;
            hexEditor.Tag = item;
            SetTextBoxValueOfGrid(item.TextBoxData.TextBoxDataList, hexEditor);

            hexEditor.MouseHover += Tb_MouseHover;
            hexEditor.Enter += Tb_Enter;
            hexEditor.Leave += Tb_Leave;
        
            // As with the other editors, the recorded ControlIndex is the position just added.
            _tbList.Add(hexEditor);
            dgvCfgEditor.Controls.Add(hexEditor);
            _attrColumnInfo.Add(new GridCellDataInfo(ConfigAttrDispType.TextBox, _tbList.Count - 1));

        }

        /// <summary>
        /// 进入textbox因为Leave失败而要变红，改回背景白色
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Tb_Enter(object sender, EventArgs e)
        {
            // Clears the red error color that Tb_Leave sets when input is rejected.
            TextBox tb = sender as TextBox;
            tb.BackColor = Color.White;

        }

     
        /// <summary>
        /// textbox失去焦点处理
        /// </summary>
        /// <param name="item"></param>
        private void Tb_Leave(object sender, EventArgs e)
        {
            TextBox tb = sender as TextBox;

            // The allowed length is the number of elements in TextBoxDataList, and each element
            // holds one parsed chunk.
            CurrentConfigData item = (CurrentConfigData)(tb.Tag);

            int maxByteLen = item.TextBoxData.TextBoxDataList.Count; 
         
            try
            {
                //将hex文本数字转换成byte数据输出数组
                List<int> outputBytes = new List<int>();

                string outputString = tb.Text ;
                // Text that fails the hex check turns the box red and shows a message; an error
                // thrown while converting is caught below and only turns the box red.
                if(IsHexademical(outputString))
                {



                    // Text is cut from the right end into chunks of 4 hex digits for C8051F chips
                    // and 2 for other chips, so the list holds the rightmost chunk first.
                    if (_mcuTemp.McuType == McuTypes.C8051F)
                    {
                        while (outputString.Length >= 4)
                        {
                            outputBytes.Add(Convert.ToInt32(outputString.Substring(outputString.Length - 4, 4), 16));
                            outputString = outputString.Substring(0, outputString.Length - 4);
                        }

                    }
                    else
                    {
                        while (outputString.Length >= 2)
                        {
                            outputBytes.Add(Convert.ToInt32(outputString.Substring(outputString.Length - 2, 2), 16));
                            outputString = outputString.Substring(0, outputString.Length - 2);
                        }
                    }

                    // Worked example (2-digit chunks, 4 elements): "ABCDE" yields 0xDE, then 0xBC,
                    // then a leftover "A" as 0x0A, and padding makes it [DE, BC, 0A, 00].
                    if (outputString.Length > 0)
                        {
                            outputBytes.Add(Convert.ToInt32(outputString, 16));
                        }

                        // When there are more chunks than elements, the input is rejected before
                        // any data is written.
                        if (outputBytes.Count > maxByteLen)
                        {
                      
                            tb.BackColor = Color.Red;
                            Global.ShowError(string.Format("数据格式不正确，最长只能输入{0}byte！", item.TextBoxData.byteLen));
                            return;
                        }
                    
                        //byte长度如果不够，后面补0
                        for (int i = outputBytes.Count; i < maxByteLen; i++)
                        {
                            outputBytes.Add(0);
                        }

                       
                        //更新tempmcu中数据
                       string cfgId= item.CfgId;
                       // The processor's stored data is updated first, then the current data
                       // table, and the box is then redrawn from the padded list.
                       _mcuTemp.CfgDataProcessor.SetConfigDatas(cfgId, _mcuTemp.McuConfigSeries, outputBytes);
                       _mcuTemp.CfgDataProcessor.UpdateCurCfgDataTableOnTextBoxChanged(cfgId, outputBytes);
                    //显示
                        SetTextBoxValueOfGrid(outputBytes, tb);
                }
                else
                        {
                            
                            tb.BackColor = Color.Red;
                            Global.ShowError("数据格式不正确，请输入十六进制数！");
                        }

            }
            catch (Exception)
            {
                // The box turns red but no message is shown, and _mcuTemp is left as it was.
                tb.BackColor = Color.Red;

            }
        }

        private void Tb_MouseHover(object sender, EventArgs e)
        {
            TextBox tb = sender as TextBox;
            //显示提示资料长度

            int  maxByteLen = ((CurrentConfigData)tb.Tag).TextBoxData.TextBoxDataList.Count;

            // The hint shows the element count of TextBoxDataList as the maximum length.
            _tipInfo.Show(string.Format("16进制显示，最大字节数：{0}byte",maxByteLen), tb);
       
        }

        /// <summary>
        /// 判断是否是十六进制数
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        private bool IsHexademical(string str)
        {
          // Matches with Regex.IsMatch using this pattern; the result decides whether Tb_Leave
          // converts the text or rejects it.
          return Regex.IsMatch(str, "([A-Fa-f0-9]+$)");
        }
        /// <summary>
        /// 将list<int>数据显示到textboxdata中
        /// </summary>
        /// <param name="datas"></param>
        private void SetTextBoxValueOfGrid(List<int> datas, TextBox tb)
        {
            // Writes each value as 4 uppercase hex digits for C8051F chips and 2 otherwise,
            // padding with zeros, so 10 is shown as "000A" or "0A".
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < datas.Count; i++)
            {
                if (_mcuTemp.McuType == McuTypes.C8051F)
                {
                    sb.AppendFormat("{0:X4}", datas[i]);
                }
                else
                {
                    sb.AppendFormat("{0:X2}", datas[i]);
                }
            }
            tb.Text = sb.ToString();
        }

        private void FrmConfig_FormClosed(object sender, FormClosedEventArgs e)
        {
            // The form is disposed when it closes, and IsLoaded is set back to false.
            this.Dispose();
            IsLoaded = false;

        }

        private void FrmConfig_Shown(object sender, EventArgs e)
        {
            // A conflict already recorded in the static flag disables both buttons as soon as the
            // form appears, until a later edit clears it.
            if(IsConflict)
            {
                btnOK.Enabled = false;
                btnCancel.Enabled = false;
                Global.ShowError(ConflictMsg);

            }
        }
    }


    /// <summary>
    /// 自定义带颜色CHECKLISTBOX
    /// </summary>
    public class ColorCodedCheckedListBox : CheckedListBox
    {
        /// <summary>
        /// Draws each item with the focus state kept and all other states dropped, in black on the
        /// control's back color, so a selected item gets no selection highlight.
        /// </summary>
        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            DrawItemEventArgs dea = new DrawItemEventArgs(
                e.Graphics,
                e.Font,
                new Rectangle(e.Bounds.Location, e.Bounds.Size),
                e.Index,
                (e.State & DrawItemState.Focus) == DrawItemState.Focus ? DrawItemState.Focus : DrawItemState.None,
                Color.Black,
                BackColor);
            base.OnDrawItem(dea);
        }


    }
}
