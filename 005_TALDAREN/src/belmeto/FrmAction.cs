/*
 * Shows the current MCU configuration as a two-column Config/Value list in a dockable panel, and
 * logs what changed each time the configuration is updated. A single shared form is reached
 * through Instance, which builds a new one after the previous one has closed. The constructor
 * subscribes to DelegateCollection.ConfigDatasChanged. Each notification snapshots the last
 * displayed key/value map, rebuilds the list and map from Global.mcu through DisplayConfigInfo,
 * and then either opens FrmConfig when a conflict exists or compares the snapshot with the new map
 * and writes the differences to the FrmOutput log. Double-clicking a row also opens FrmConfig
 * modally.
 */
namespace belmeto
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Runtime.CompilerServices;
    using System.Text;
    using System.Windows.Forms;
    using WeifenLuo.WinFormsUI.Docking;

    public class FrmAction : DockContent
    {
        /// <summary>
        /// Backing field for Instance; FormClosed sets it to null so the next Instance access
        /// creates a fresh form.
        /// </summary>
        private static FrmAction _instance;
        /// <summary>
        /// Mirror of the rows last shown, keyed by the Config column text. It stays empty until the
        /// first DisplayConfigInfo call, so the first notification reports no changes.
        /// </summary>
        private Dictionary<string, string> _configItemsDic;
        private IContainer components;
        private DoubleBufferListView lvConfigDisp;
        /// <summary>
        /// Key of the MCU row, which DisplayConfigInfo always adds first, so ConfigDatasChanged can
        /// index it in both maps without a ContainsKey check.
        /// </summary>
        private readonly string MCU_NAME_LABLE = "McuType";
        /// <summary>
        /// Lines of the last change report: a header followed by one line per changed value. It is
        /// cleared at each comparison and left untouched when a conflict dialog is shown instead.
        /// </summary>
        public List<string> _cfgDatasChangedInfos = new List<string>();

        public FrmAction()
        {
            this.InitializeComponent();
            base.MaximizeBox = false;
            base.MinimizeBox = false;
            base.AutoScaleMode = AutoScaleMode.Font;
            // Replaces the font that InitializeComponent set with a 13-pixel one.
            this.Font = new Font("Microsoft Sans Serif", 13f, FontStyle.Regular, GraphicsUnit.Pixel, 134);
            this._configItemsDic = new Dictionary<string, string>();
            // From here on every configuration change refreshes this form, whether it is visible
            // or hidden.
            DelegateCollection.ConfigDatasChanged += new DelegateCollection.ConfigDatasChangedHandler(this.ConfigDatasChanged);
        }

        private void ConfigDatasChanged()
        {
            // Copy taken before DisplayConfigInfo clears and refills _configItemsDic; it is the
            // "before" side of the comparison.
            Dictionary<string, string> dictionary = new Dictionary<string, string>(this._configItemsDic);
            this.DisplayConfigInfo();
            // A conflict opens the config dialog instead of producing a change report, so nothing
            // is logged in that case.
            if (FrmConfig.isExistConflict(Global.mcu))
            {
                if (!FrmConfig.IsLoaded)
                {
                    FrmConfig config = new FrmConfig();
                    config.ShowDialog();
                }
            }
            else if (dictionary.Count != 0)
            {
                this._cfgDatasChangedInfos.Clear();
                // With the same MCU type, values are compared key by key, and keys found in only
                // one map are not reported. With a different MCU type, only the MCU line is
                // reported.
                if (dictionary[this.MCU_NAME_LABLE] == this._configItemsDic[this.MCU_NAME_LABLE])
                {
                    foreach (KeyValuePair<string, string> pair in this._configItemsDic)
                    {
                        if (dictionary.ContainsKey(pair.Key) && (dictionary[pair.Key] != pair.Value))
                        {
                            // Example: key "OSC" with old value "4M" and new value "8M" gives
                            // "OSC" padded to 16 characters followed by ":4M->8M ".
                            this._cfgDatasChangedInfos.Add(string.Format("{0}:{1}->{2} ", pair.Key.PadRight(0x10), dictionary[pair.Key], pair.Value));
                        }
                    }
                }
                else
                {
                    this._cfgDatasChangedInfos.Add(string.Format("{0}:{1}->{2} ", this.MCU_NAME_LABLE.PadRight(0x10), dictionary[this.MCU_NAME_LABLE], this._configItemsDic[this.MCU_NAME_LABLE]));
                }
                if (this._cfgDatasChangedInfos.Count > 0)
                {
                    // The header is added only once at least one change exists, so a comparison
                    // with no differences logs nothing.
                    this._cfgDatasChangedInfos.Insert(0, "更改配置信息如下：");
                    StringBuilder builder = new StringBuilder();
                    foreach (string str in this._cfgDatasChangedInfos)
                    {
                        builder.AppendLine(str);
                    }
                    // The whole report goes out as one log entry in black, with a newline after
                    // each line.
                    FrmOutput.Instance.LogAppend(builder.ToString(), Color.Black);
                }
            }
        }

        /// <summary>
        /// Rebuilds the list rows and _configItemsDic together: the MCU row first, then for each
        /// current config item a radio row, one row per check attribute, and a hex row for text-box
        /// data. Keys must be unique, because Dictionary.Add throws ArgumentException on a repeated
        /// key.
        /// </summary>
        public void DisplayConfigInfo()
        {
            // BeginUpdate/EndUpdate hold off repainting while every row is replaced.
            this.lvConfigDisp.BeginUpdate();
            this.lvConfigDisp.Items.Clear();
            this._configItemsDic.Clear();
            ListViewItem item1 = new ListViewItem();
            item1.Text = this.MCU_NAME_LABLE;
            item1.SubItems.Add(Global.mcu.Name);
            this.lvConfigDisp.Items.Add(item1);
            this._configItemsDic.Add(this.MCU_NAME_LABLE, Global.mcu.Name);
            foreach (CurrentConfigData data in Global.mcu.CfgDataProcessor.CurrCfgDataTable)
            {
                if (data.RadioAttrList.Count > 0)
                {
                    ListViewItem item = new ListViewItem();
                    item.Text = data.CfgId;
                    // SelRadioAttrIndex must be a valid index into RadioAttrList.
                    item.SubItems.Add(data.RadioAttrList[data.SelRadioAttrIndex]);
                    this.lvConfigDisp.Items.Add(item);
                    this._configItemsDic.Add(data.CfgId, data.RadioAttrList[data.SelRadioAttrIndex]);
                }
                foreach (CurrentCheckAttr attr in data.CheckAttrList)
                {
                    ListViewItem item2 = new ListViewItem();
                    // Check rows use the key CfgId[Name], for example "PORT[P0]", with ENABLE or
                    // DISABLE as the value.
                    item2.Text = $"{data.CfgId}[{attr.Name}]";
                    item2.SubItems.Add(attr.Checked ? "ENABLE" : "DISABLE");
                    this.lvConfigDisp.Items.Add(item2);
                    this._configItemsDic.Add(item2.Text, item2.SubItems[1].Text);
                }
                if (data.TextBoxData.TextBoxDataList.Count > 0)
                {
                    StringBuilder builder = new StringBuilder("0x");
                    // Elements are written from last to first, so the elements 0x34 then 0x12
                    // display as "0x1234".
                    for (int i = data.TextBoxData.TextBoxDataList.Count - 1; i >= 0; i--)
                    {
                        builder.AppendFormat("{0:X2}", data.TextBoxData.TextBoxDataList[i]);
                    }
                    ListViewItem item3 = new ListViewItem();
                    item3.Text = data.CfgId;
                    item3.SubItems.Add(builder.ToString());
                    this.lvConfigDisp.Items.Add(item3);
                    this._configItemsDic.Add(data.CfgId, item3.SubItems[1].Text);
                }
            }
            this.lvConfigDisp.EndUpdate();
        }

        /// <summary>
        /// Builds the single list that fills the panel and wires the dock-state, close, load and
        /// resize events; the form's Name is FrmConfigDisp, matching the handler names.
        /// </summary>
        private void InitializeComponent()
        {
            this.lvConfigDisp = new DoubleBufferListView();
            base.SuspendLayout();
            this.lvConfigDisp.Dock = DockStyle.Fill;
            this.lvConfigDisp.Font = new Font("Courier New", 11.25f, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.lvConfigDisp.GridLines = true;
            this.lvConfigDisp.Location = new Point(0, 0);
            this.lvConfigDisp.Name = "lvConfigDisp";
            this.lvConfigDisp.Size = new Size(420, 491);
            this.lvConfigDisp.TabIndex = 0;
            this.lvConfigDisp.UseCompatibleStateImageBehavior = false;
            this.lvConfigDisp.DoubleClick += new EventHandler(this.lvConfigDisp_DoubleClick);
            base.AutoScaleDimensions = new SizeF(6f, 12f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.ClientSize = new Size(420, 491);
            base.Controls.Add(this.lvConfigDisp);
            base.DockAreas = DockAreas.Float | DockAreas.DockLeft | DockAreas.DockRight | DockAreas.DockTop | DockAreas.DockBottom | DockAreas.Document;
            this.DoubleBuffered = true;
            this.Font = new Font("宋体", 9f, FontStyle.Regular, GraphicsUnit.Point, 134);
            base.HideOnClose = true;
            base.Name = "FrmConfigDisp";
            base.ShowHint = DockState.Unknown;
            base.ShowIcon = false;
            this.Text = "配置信息";
            base.DockStateChanged += new EventHandler(this.FrmConfigDisp_DockStateChanged);
            this.FormClosed += new FormClosedEventHandler(this.FrmConfigDisp_FormClosed);
            base.Load += new EventHandler(this.FrmConfigDisp_Load);
            base.Resize += new EventHandler(this.FrmConfigDisp_Resize);
            base.ResumeLayout(false);
        }

        private void FrmConfigDisp_DockStateChanged(object sender, EventArgs e)
        {
            if (Instance != null)
            {
                // Unknown and Hidden are not stored, so Global.ms_FrmConfigDisp keeps the last
                // visible dock position.
                if ((base.DockState == DockState.Unknown) || (base.DockState == DockState.Hidden))
                {
                    return;
                }
                Global.ms_FrmConfigDisp = base.DockState;
            }
        }

        private void FrmConfigDisp_FormClosed(object sender, FormClosedEventArgs e)
        {
            _instance = null;
        }

        private void FrmConfigDisp_Load(object sender, EventArgs e)
        {
            this.lvConfigDisp.View = View.Details;
            // Columns are added here, each half the form width; the Resize handler keeps that
            // split.
            this.lvConfigDisp.Columns.Add("Config", base.Width / 2, HorizontalAlignment.Center);
            this.lvConfigDisp.Columns.Add("Value", base.Width / 2, HorizontalAlignment.Center);
        }

        private void FrmConfigDisp_Resize(object sender, EventArgs e)
        {
            foreach (ColumnHeader header in this.lvConfigDisp.Columns)
            {
                header.Width = base.Width / 2;
            }
        }

        private void lvConfigDisp_DoubleClick(object sender, EventArgs e)
        {
            string text = this.lvConfigDisp.SelectedItems[0].Text;
            // FrmConfig is shown modally, so this handler returns only after that dialog closes.
            FrmConfig config = new FrmConfig();
            config.ShowDialog();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        public static FrmAction Instance
        {
            get
            {
                // Created on first access, and again after FormClosed has cleared _instance.
                if (_instance == null)
                {
                    _instance = new FrmAction();
                }
                return _instance;
            }
        }
    }
}
