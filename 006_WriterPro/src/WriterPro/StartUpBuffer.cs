/*
 * Lets the user pick a writer type at startup and applies the choice to the shared `Global`
 * settings. The constructor fills the combo box from the writer type indexes and preselects the
 * type saved in the WriterType key of .\data\data.dat. The click handler maps the selection back
 * to its stored value and sets the feature flags, writer type and both VID/PID pairs. It then
 * saves the value and closes the dialog with OK.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using TALDAREN.Writer;

namespace WriterPro
{
    public class StartUpBuffer : Form
    {
        private IContainer components;
        private Label label1;
        private ComboBox cmbMcuType;
        private Button btnStartup;
        /// <summary>
        /// Combo box position N holds the writer type whose index is element N of this list,
        /// because items are added in list order.
        /// </summary>
        private List<int> _writerTypeIndexList = new List<int>();

        public StartUpBuffer()
        {
            this.InitializeComponent();
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = string.Format("{0} Startup", Global.SoftwareName);
            this.AcceptButton = this.btnStartup;
            this._writerTypeIndexList.AddRange(Global.GetAllWriterTypeIndex());
            foreach (var index in this._writerTypeIndexList)
            {
                this.cmbMcuType.Items.Add(Global.WriterTypeStrings[index]);
            }
            // Stays -1 unless a saved value maps to an entry in the combo box.
            int num = -1;
            byte writerType = 1;
            if (File.Exists(@".\data\data.dat") && byte.TryParse(FileUtility.GetKeyValue("WriterType", "Data", @".\data\data.dat"), out writerType))
            {
                // The saved value is stored as a power of two, so log2 turns it back into a writer
                // type index (e.g. 2 gives 1). IndexOf then turns that index into a combo box
                // position, or -1 if the type is not listed.
                int index = (int)(Math.Log((double)writerType) / Math.Log(2.0));
                index = this._writerTypeIndexList.IndexOf(index);
                if (index != -1)
                {
                    num = index;
                }
            }
            // With no usable saved value, the first listed writer type is selected.
            if (num == -1)
            {
                num = 0;
            }
            this.cmbMcuType.SelectedIndex = num;
        }

        private void btnStartup_Click(object sender, EventArgs e)
        {
            // Reverses the constructor's mapping: the selected writer type index 1 becomes 2^1 =
            // 2.
            byte num = (byte)Math.Pow(2.0, (double)this._writerTypeIndexList[this.cmbMcuType.SelectedIndex]);
            // Only the value 2 turns on 4-roll data and multi-file upgrade with writer type 130;
            // every other selection clears both flags and uses 129.
            if (num == 2)
            {
                Global.IsEnable4RollData = true;
                Global.IsMultiFileUpgrade = true;
                Global.CurrentWriterType = 130;
            }
            else
            {
                Global.IsEnable4RollData = false;
                Global.IsMultiFileUpgrade = false;
                Global.CurrentWriterType = 129;
            }
            // Takes the first entry whose Hardware matches. If none matches, the existing Global
            // VID/PID are left unchanged, and the same holds for the upgrade pair below.
            UsbHidInfo info = (from it in Global.UsbHidInfoList
                where it.Hardware == num
                select it).FirstOrDefault<UsbHidInfo>();
            if (info != null)
            {
                Global.VID = info.VID;
                Global.PID = info.PID;
            }
            info = (from it in Global.UpgradeUsbHidInfoList
                where it.Hardware == num
                select it).FirstOrDefault<UsbHidInfo>();
            if (info != null)
            {
                Global.UpgradeVID = info.VID;
                Global.UpgradePID = info.PID;
            }
            // Saving the value lets the next startup preselect this type.
            FileUtility.SetKeyValue("WriterType", "Data", Convert.ToString(num), @".\data\data.dat");
            this.DialogResult = DialogResult.OK;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(StartUpBuffer));
            this.label1 = new Label();
            this.cmbMcuType = new ComboBox();
            this.btnStartup = new Button();
            base.SuspendLayout();
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            this.cmbMcuType.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmbMcuType.FormattingEnabled = true;
            resources.ApplyResources(this.cmbMcuType, "cmbMcuType");
            this.cmbMcuType.Name = "cmbMcuType";
            resources.ApplyResources(this.btnStartup, "btnStartup");
            this.btnStartup.Name = "btnStartup";
            this.btnStartup.UseVisualStyleBackColor = true;
            this.btnStartup.Click += new EventHandler(this.btnStartup_Click);
            this.AcceptButton = this.btnStartup;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            base.Controls.Add(this.btnStartup);
            base.Controls.Add(this.cmbMcuType);
            base.Controls.Add(this.label1);
            base.MaximizeBox = false;
            base.MinimizeBox = false;
            base.Name = "StartUpBuffer";
            base.ShowIcon = false;
            base.ResumeLayout(false);
            base.PerformLayout();
        }
    }
}
