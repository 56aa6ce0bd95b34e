namespace TALDAREN.Writer
{
    partial class FrmOnlineWriter
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmOnlineWriter));
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.tsbtnRead = new System.Windows.Forms.ToolStripButton();
            this.tsbtnVerify = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.tsbtnSync = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.tscmbBytesPerLine = new System.Windows.Forms.ToolStripComboBox();
            this.gpConfigDisp = new System.Windows.Forms.GroupBox();
            this.lvConfigDisp = new System.Windows.Forms.ListView();
            this.plLayout = new System.Windows.Forms.Panel();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tpRom = new System.Windows.Forms.TabPage();
            this.hbRom = new TALDAREN.Forms.HexBox();
            this.tpBootRom = new System.Windows.Forms.TabPage();
            this.hbBootRom = new TALDAREN.Forms.HexBox();
            this.tpEEPRom = new System.Windows.Forms.TabPage();
            this.hbEEPRom = new TALDAREN.Forms.HexBox();
            this.gpOutput = new System.Windows.Forms.GroupBox();
            this.rtbLog = new System.Windows.Forms.RichTextBox();
            this.helpProvider1 = new System.Windows.Forms.HelpProvider();
            this.toolStrip1.SuspendLayout();
            this.gpConfigDisp.SuspendLayout();
            this.plLayout.SuspendLayout();
            this.tabControl1.SuspendLayout();
            this.tpRom.SuspendLayout();
            this.tpBootRom.SuspendLayout();
            this.tpEEPRom.SuspendLayout();
            this.gpOutput.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStrip1
            // 
            resources.ApplyResources(this.toolStrip1, "toolStrip1");
            this.helpProvider1.SetHelpKeyword(this.toolStrip1, resources.GetString("toolStrip1.HelpKeyword"));
            this.helpProvider1.SetHelpNavigator(this.toolStrip1, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("toolStrip1.HelpNavigator"))));
            this.helpProvider1.SetHelpString(this.toolStrip1, resources.GetString("toolStrip1.HelpString"));
            this.toolStrip1.ImageScalingSize = new System.Drawing.Size(24, 24);
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsbtnRead,
            this.tsbtnVerify,
            this.toolStripSeparator1,
            this.tsbtnSync,
            this.toolStripSeparator3,
            this.tscmbBytesPerLine});
            this.toolStrip1.Name = "toolStrip1";
            // 
            // tsbtnRead
            // 
            resources.ApplyResources(this.tsbtnRead, "tsbtnRead");
            this.tsbtnRead.Name = "tsbtnRead";
            this.tsbtnRead.Click += new System.EventHandler(this.tsbtnRead_Click);
            // 
            // tsbtnVerify
            // 
            resources.ApplyResources(this.tsbtnVerify, "tsbtnVerify");
            this.tsbtnVerify.Name = "tsbtnVerify";
            this.tsbtnVerify.Click += new System.EventHandler(this.tsbtnVerify_Click);
            // 
            // toolStripSeparator1
            // 
            resources.ApplyResources(this.toolStripSeparator1, "toolStripSeparator1");
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            // 
            // tsbtnSync
            // 
            resources.ApplyResources(this.tsbtnSync, "tsbtnSync");
            this.tsbtnSync.Name = "tsbtnSync";
            this.tsbtnSync.Click += new System.EventHandler(this.tsbtnSync_Click);
            // 
            // toolStripSeparator3
            // 
            resources.ApplyResources(this.toolStripSeparator3, "toolStripSeparator3");
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            // 
            // tscmbBytesPerLine
            // 
            resources.ApplyResources(this.tscmbBytesPerLine, "tscmbBytesPerLine");
            this.tscmbBytesPerLine.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.tscmbBytesPerLine.Margin = new System.Windows.Forms.Padding(5, 0, 1, 0);
            this.tscmbBytesPerLine.Name = "tscmbBytesPerLine";
            this.tscmbBytesPerLine.SelectedIndexChanged += new System.EventHandler(this.tscmbBytesPerLine_SelectedIndexChanged);
            // 
            // gpConfigDisp
            // 
            resources.ApplyResources(this.gpConfigDisp, "gpConfigDisp");
            this.gpConfigDisp.Controls.Add(this.lvConfigDisp);
            this.helpProvider1.SetHelpKeyword(this.gpConfigDisp, resources.GetString("gpConfigDisp.HelpKeyword"));
            this.helpProvider1.SetHelpNavigator(this.gpConfigDisp, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("gpConfigDisp.HelpNavigator"))));
            this.helpProvider1.SetHelpString(this.gpConfigDisp, resources.GetString("gpConfigDisp.HelpString"));
            this.gpConfigDisp.Name = "gpConfigDisp";
            this.gpConfigDisp.TabStop = false;
            // 
            // lvConfigDisp
            // 
            resources.ApplyResources(this.lvConfigDisp, "lvConfigDisp");
            this.lvConfigDisp.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.helpProvider1.SetHelpKeyword(this.lvConfigDisp, resources.GetString("lvConfigDisp.HelpKeyword"));
            this.helpProvider1.SetHelpNavigator(this.lvConfigDisp, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("lvConfigDisp.HelpNavigator"))));
            this.helpProvider1.SetHelpString(this.lvConfigDisp, resources.GetString("lvConfigDisp.HelpString"));
            this.lvConfigDisp.Name = "lvConfigDisp";
            this.lvConfigDisp.UseCompatibleStateImageBehavior = false;
            // 
            // plLayout
            // 
            resources.ApplyResources(this.plLayout, "plLayout");
            this.plLayout.Controls.Add(this.tabControl1);
            this.plLayout.Controls.Add(this.gpOutput);
            this.plLayout.Controls.Add(this.gpConfigDisp);
            this.helpProvider1.SetHelpKeyword(this.plLayout, resources.GetString("plLayout.HelpKeyword"));
            this.helpProvider1.SetHelpNavigator(this.plLayout, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("plLayout.HelpNavigator"))));
            this.helpProvider1.SetHelpString(this.plLayout, resources.GetString("plLayout.HelpString"));
            this.plLayout.Name = "plLayout";
            // 
            // tabControl1
            // 
            resources.ApplyResources(this.tabControl1, "tabControl1");
            this.tabControl1.Controls.Add(this.tpRom);
            this.tabControl1.Controls.Add(this.tpBootRom);
            this.tabControl1.Controls.Add(this.tpEEPRom);
            this.helpProvider1.SetHelpKeyword(this.tabControl1, resources.GetString("tabControl1.HelpKeyword"));
            this.helpProvider1.SetHelpNavigator(this.tabControl1, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("tabControl1.HelpNavigator"))));
            this.helpProvider1.SetHelpString(this.tabControl1, resources.GetString("tabControl1.HelpString"));
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            // 
            // tpRom
            // 
            resources.ApplyResources(this.tpRom, "tpRom");
            this.tpRom.Controls.Add(this.hbRom);
            this.helpProvider1.SetHelpKeyword(this.tpRom, resources.GetString("tpRom.HelpKeyword"));
            this.helpProvider1.SetHelpNavigator(this.tpRom, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("tpRom.HelpNavigator"))));
            this.helpProvider1.SetHelpString(this.tpRom, resources.GetString("tpRom.HelpString"));
            this.tpRom.Name = "tpRom";
            this.tpRom.UseVisualStyleBackColor = true;
            // 
            // hbRom
            // 
            resources.ApplyResources(this.hbRom, "hbRom");
            this.hbRom.BackColor = System.Drawing.Color.DimGray;
            this.hbRom.BuiltInContextMenu.CopyMenuItemText = resources.GetString("hbRom.BuiltInContextMenu.CopyMenuItemText");
            this.hbRom.BuiltInContextMenu.CutMenuItemText = resources.GetString("hbRom.BuiltInContextMenu.CutMenuItemText");
            this.hbRom.BuiltInContextMenu.PasteMenuItemText = resources.GetString("hbRom.BuiltInContextMenu.PasteMenuItemText");
            this.hbRom.BuiltInContextMenu.SelectAllMenuItemText = resources.GetString("hbRom.BuiltInContextMenu.SelectAllMenuItemText");
            this.hbRom.ColumnInfoVisible = true;
            this.hbRom.ForeColor = System.Drawing.Color.White;
            this.helpProvider1.SetHelpKeyword(this.hbRom, resources.GetString("hbRom.HelpKeyword"));
            this.helpProvider1.SetHelpNavigator(this.hbRom, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("hbRom.HelpNavigator"))));
            this.helpProvider1.SetHelpString(this.hbRom, resources.GetString("hbRom.HelpString"));
            this.hbRom.InfoForeColor = System.Drawing.Color.PaleGreen;
            this.hbRom.LineInfoVisible = true;
            this.hbRom.Name = "hbRom";
            this.hbRom.ShadowSelectionColor = System.Drawing.Color.FromArgb(100, 60, 188, 255);
            this.hbRom.VScrollBarVisible = true;
            // 
            // tpBootRom
            // 
            resources.ApplyResources(this.tpBootRom, "tpBootRom");
            this.tpBootRom.Controls.Add(this.hbBootRom);
            this.helpProvider1.SetHelpKeyword(this.tpBootRom, resources.GetString("tpBootRom.HelpKeyword"));
            this.helpProvider1.SetHelpNavigator(this.tpBootRom, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("tpBootRom.HelpNavigator"))));
            this.helpProvider1.SetHelpString(this.tpBootRom, resources.GetString("tpBootRom.HelpString"));
            this.tpBootRom.Name = "tpBootRom";
            this.tpBootRom.UseVisualStyleBackColor = true;
            // 
            // hbBootRom
            // 
            resources.ApplyResources(this.hbBootRom, "hbBootRom");
            this.hbBootRom.BackColor = System.Drawing.Color.DimGray;
            this.hbBootRom.BuiltInContextMenu.CopyMenuItemText = resources.GetString("hbBootRom.BuiltInContextMenu.CopyMenuItemText");
            this.hbBootRom.BuiltInContextMenu.CutMenuItemText = resources.GetString("hbBootRom.BuiltInContextMenu.CutMenuItemText");
            this.hbBootRom.BuiltInContextMenu.PasteMenuItemText = resources.GetString("hbBootRom.BuiltInContextMenu.PasteMenuItemText");
            this.hbBootRom.BuiltInContextMenu.SelectAllMenuItemText = resources.GetString("hbBootRom.BuiltInContextMenu.SelectAllMenuItemText");
            this.hbBootRom.ForeColor = System.Drawing.Color.White;
            this.helpProvider1.SetHelpKeyword(this.hbBootRom, resources.GetString("hbBootRom.HelpKeyword"));
            this.helpProvider1.SetHelpNavigator(this.hbBootRom, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("hbBootRom.HelpNavigator"))));
            this.helpProvider1.SetHelpString(this.hbBootRom, resources.GetString("hbBootRom.HelpString"));
            this.hbBootRom.InfoForeColor = System.Drawing.Color.PaleGreen;
            this.hbBootRom.LineInfoVisible = true;
            this.hbBootRom.Name = "hbBootRom";
            this.hbBootRom.ShadowSelectionColor = System.Drawing.Color.FromArgb(100, 60, 188, 255);
            this.hbBootRom.VScrollBarVisible = true;
            // 
            // tpEEPRom
            // 
            resources.ApplyResources(this.tpEEPRom, "tpEEPRom");
            this.tpEEPRom.Controls.Add(this.hbEEPRom);
            this.helpProvider1.SetHelpKeyword(this.tpEEPRom, resources.GetString("tpEEPRom.HelpKeyword"));
            this.helpProvider1.SetHelpNavigator(this.tpEEPRom, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("tpEEPRom.HelpNavigator"))));
            this.helpProvider1.SetHelpString(this.tpEEPRom, resources.GetString("tpEEPRom.HelpString"));
            this.tpEEPRom.Name = "tpEEPRom";
            this.tpEEPRom.UseVisualStyleBackColor = true;
            // 
            // hbEEPRom
            // 
            resources.ApplyResources(this.hbEEPRom, "hbEEPRom");
            this.hbEEPRom.BackColor = System.Drawing.Color.DimGray;
            this.hbEEPRom.BuiltInContextMenu.CopyMenuItemText = resources.GetString("hbEEPRom.BuiltInContextMenu.CopyMenuItemText");
            this.hbEEPRom.BuiltInContextMenu.CutMenuItemText = resources.GetString("hbEEPRom.BuiltInContextMenu.CutMenuItemText");
            this.hbEEPRom.BuiltInContextMenu.PasteMenuItemText = resources.GetString("hbEEPRom.BuiltInContextMenu.PasteMenuItemText");
            this.hbEEPRom.BuiltInContextMenu.SelectAllMenuItemText = resources.GetString("hbEEPRom.BuiltInContextMenu.SelectAllMenuItemText");
            this.hbEEPRom.ColumnInfoVisible = true;
            this.hbEEPRom.ForeColor = System.Drawing.Color.White;
            this.helpProvider1.SetHelpKeyword(this.hbEEPRom, resources.GetString("hbEEPRom.HelpKeyword"));
            this.helpProvider1.SetHelpNavigator(this.hbEEPRom, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("hbEEPRom.HelpNavigator"))));
            this.helpProvider1.SetHelpString(this.hbEEPRom, resources.GetString("hbEEPRom.HelpString"));
            this.hbEEPRom.InfoForeColor = System.Drawing.Color.PaleGreen;
            this.hbEEPRom.LineInfoVisible = true;
            this.hbEEPRom.Name = "hbEEPRom";
            this.hbEEPRom.ShadowSelectionColor = System.Drawing.Color.FromArgb(100, 60, 188, 255);
            this.hbEEPRom.VScrollBarVisible = true;
            // 
            // gpOutput
            // 
            resources.ApplyResources(this.gpOutput, "gpOutput");
            this.gpOutput.Controls.Add(this.rtbLog);
            this.helpProvider1.SetHelpKeyword(this.gpOutput, resources.GetString("gpOutput.HelpKeyword"));
            this.helpProvider1.SetHelpNavigator(this.gpOutput, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("gpOutput.HelpNavigator"))));
            this.helpProvider1.SetHelpString(this.gpOutput, resources.GetString("gpOutput.HelpString"));
            this.gpOutput.Name = "gpOutput";
            this.gpOutput.TabStop = false;
            // 
            // rtbLog
            // 
            resources.ApplyResources(this.rtbLog, "rtbLog");
            this.helpProvider1.SetHelpKeyword(this.rtbLog, resources.GetString("rtbLog.HelpKeyword"));
            this.helpProvider1.SetHelpNavigator(this.rtbLog, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("rtbLog.HelpNavigator"))));
            this.helpProvider1.SetHelpString(this.rtbLog, resources.GetString("rtbLog.HelpString"));
            this.rtbLog.Name = "rtbLog";
            // 
            // helpProvider1
            // 
            resources.ApplyResources(this.helpProvider1, "helpProvider1");
            // 
            // FrmOnlineWriter
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.plLayout);
            this.Controls.Add(this.toolStrip1);
            this.helpProvider1.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
            this.helpProvider1.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
            this.helpProvider1.SetHelpString(this, resources.GetString("$this.HelpString"));
            this.Name = "FrmOnlineWriter";
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.gpConfigDisp.ResumeLayout(false);
            this.plLayout.ResumeLayout(false);
            this.tabControl1.ResumeLayout(false);
            this.tpRom.ResumeLayout(false);
            this.tpBootRom.ResumeLayout(false);
            this.tpEEPRom.ResumeLayout(false);
            this.gpOutput.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton tsbtnRead;
        private System.Windows.Forms.ToolStripButton tsbtnVerify;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.GroupBox gpConfigDisp;
        private System.Windows.Forms.ListView lvConfigDisp;
        private System.Windows.Forms.Panel plLayout;
        private System.Windows.Forms.GroupBox gpOutput;
        private TALDAREN.Forms.HexBox hbRom;
        private TALDAREN.Forms.HexBox hbEEPRom;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tpRom;
        private System.Windows.Forms.TabPage tpEEPRom;
        private System.Windows.Forms.RichTextBox rtbLog;
        private System.Windows.Forms.ToolStripButton tsbtnSync;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripComboBox tscmbBytesPerLine;
        private System.Windows.Forms.TabPage tpBootRom;
        private TALDAREN.Forms.HexBox hbBootRom;
        private System.Windows.Forms.HelpProvider helpProvider1;
    }
}
