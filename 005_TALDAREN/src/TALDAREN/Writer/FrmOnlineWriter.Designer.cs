namespace TALDAREN.Writer
{
    partial class FrmOnlineWriter
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmOnlineWriter));
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.tsbtnRead = new System.Windows.Forms.ToolStripButton();
            this.tsbtnVerify = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.tsbtnSync = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.tscmbBytesPerLine = new System.Windows.Forms.ToolStripComboBox();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.tsbtnSaveRom = new System.Windows.Forms.ToolStripButton();
            this.tsbtnSaveData = new System.Windows.Forms.ToolStripButton();
            this.tsbtnSaveInfoData = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.tsbtnReadInfoInMcu = new System.Windows.Forms.ToolStripButton();
            this.gpConfigDisp = new System.Windows.Forms.GroupBox();
            this.dgvCfgInfo = new System.Windows.Forms.DataGridView();
            this.plLayout = new System.Windows.Forms.Panel();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tpRom = new System.Windows.Forms.TabPage();
            this.hbRom = new TALDAREN.Forms.HexBox();
            this.tpBootRom = new System.Windows.Forms.TabPage();
            this.hbBootRom = new TALDAREN.Forms.HexBox();
            this.tpEEPRom = new System.Windows.Forms.TabPage();
            this.hbEEPRom = new TALDAREN.Forms.HexBox();
            this.tpInfoData = new System.Windows.Forms.TabPage();
            this.hbInfoData = new TALDAREN.Forms.HexBox();
            this.gpOutput = new System.Windows.Forms.GroupBox();
            this.rtbLog = new System.Windows.Forms.RichTextBox();
            this.helpProvider1 = new System.Windows.Forms.HelpProvider();
            this.toolStrip1.SuspendLayout();
            this.gpConfigDisp.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvCfgInfo)).BeginInit();
            this.plLayout.SuspendLayout();
            this.tabControl1.SuspendLayout();
            this.tpRom.SuspendLayout();
            this.tpBootRom.SuspendLayout();
            this.tpEEPRom.SuspendLayout();
            this.tpInfoData.SuspendLayout();
            this.gpOutput.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStrip1
            // 
            resources.ApplyResources(this.toolStrip1, "toolStrip1");
            this.toolStrip1.ImageScalingSize = new System.Drawing.Size(24, 24);
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsbtnRead,
            this.tsbtnVerify,
            this.toolStripSeparator1,
            this.tsbtnSync,
            this.toolStripSeparator3,
            this.tscmbBytesPerLine,
            this.toolStripSeparator2,
            this.tsbtnSaveRom,
            this.tsbtnSaveData,
            this.tsbtnSaveInfoData,
            this.toolStripSeparator4,
            this.tsbtnReadInfoInMcu});
            this.toolStrip1.Name = "toolStrip1";
            this.helpProvider1.SetShowHelp(this.toolStrip1, ((bool)(resources.GetObject("toolStrip1.ShowHelp"))));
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
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            resources.ApplyResources(this.toolStripSeparator1, "toolStripSeparator1");
            // 
            // tsbtnSync
            // 
            resources.ApplyResources(this.tsbtnSync, "tsbtnSync");
            this.tsbtnSync.Name = "tsbtnSync";
            this.tsbtnSync.Click += new System.EventHandler(this.tsbtnSync_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            resources.ApplyResources(this.toolStripSeparator3, "toolStripSeparator3");
            // 
            // tscmbBytesPerLine
            // 
            this.tscmbBytesPerLine.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            resources.ApplyResources(this.tscmbBytesPerLine, "tscmbBytesPerLine");
            this.tscmbBytesPerLine.Margin = new System.Windows.Forms.Padding(5, 0, 1, 0);
            this.tscmbBytesPerLine.Name = "tscmbBytesPerLine";
            this.tscmbBytesPerLine.SelectedIndexChanged += new System.EventHandler(this.tscmbBytesPerLine_SelectedIndexChanged);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            resources.ApplyResources(this.toolStripSeparator2, "toolStripSeparator2");
            // 
            // tsbtnSaveRom
            // 
            resources.ApplyResources(this.tsbtnSaveRom, "tsbtnSaveRom");
            this.tsbtnSaveRom.Name = "tsbtnSaveRom";
            this.tsbtnSaveRom.Click += new System.EventHandler(this.tsbtnSaveRom_Click);
            // 
            // tsbtnSaveData
            // 
            resources.ApplyResources(this.tsbtnSaveData, "tsbtnSaveData");
            this.tsbtnSaveData.Name = "tsbtnSaveData";
            this.tsbtnSaveData.Click += new System.EventHandler(this.tsbtnSaveData_Click);
            // 
            // tsbtnSaveInfoData
            // 
            resources.ApplyResources(this.tsbtnSaveInfoData, "tsbtnSaveInfoData");
            this.tsbtnSaveInfoData.Image = TALDAREN.Writer.WriterStrings.saverom;
            this.tsbtnSaveInfoData.Name = "tsbtnSaveInfoData";
            this.tsbtnSaveInfoData.Click += new System.EventHandler(this.tsbtnSaveInfoData_Click);
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            resources.ApplyResources(this.toolStripSeparator4, "toolStripSeparator4");
            // 
            // tsbtnReadInfoInMcu
            // 
            resources.ApplyResources(this.tsbtnReadInfoInMcu, "tsbtnReadInfoInMcu");
            this.tsbtnReadInfoInMcu.Name = "tsbtnReadInfoInMcu";
            this.tsbtnReadInfoInMcu.Click += new System.EventHandler(this.tsbtnReadInfoInMcu_Click);
            // 
            // gpConfigDisp
            // 
            this.gpConfigDisp.Controls.Add(this.dgvCfgInfo);
            resources.ApplyResources(this.gpConfigDisp, "gpConfigDisp");
            this.gpConfigDisp.Name = "gpConfigDisp";
            this.helpProvider1.SetShowHelp(this.gpConfigDisp, ((bool)(resources.GetObject("gpConfigDisp.ShowHelp"))));
            this.gpConfigDisp.TabStop = false;
            // 
            // dgvCfgInfo
            // 
            this.dgvCfgInfo.AllowUserToAddRows = false;
            this.dgvCfgInfo.AllowUserToDeleteRows = false;
            this.dgvCfgInfo.AllowUserToResizeColumns = false;
            this.dgvCfgInfo.AllowUserToResizeRows = false;
            dataGridViewCellStyle1.BackColor = System.Drawing.Color.White;
            this.dgvCfgInfo.AlternatingRowsDefaultCellStyle = dataGridViewCellStyle1;
            this.dgvCfgInfo.BackgroundColor = System.Drawing.Color.White;
            this.dgvCfgInfo.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.dgvCfgInfo.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            resources.ApplyResources(this.dgvCfgInfo, "dgvCfgInfo");
            this.dgvCfgInfo.EnableHeadersVisualStyles = false;
            this.dgvCfgInfo.Name = "dgvCfgInfo";
            this.dgvCfgInfo.ReadOnly = true;
            this.dgvCfgInfo.RowHeadersVisible = false;
            dataGridViewCellStyle2.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.dgvCfgInfo.RowsDefaultCellStyle = dataGridViewCellStyle2;
            this.dgvCfgInfo.RowTemplate.Height = 23;
            this.helpProvider1.SetShowHelp(this.dgvCfgInfo, ((bool)(resources.GetObject("dgvCfgInfo.ShowHelp"))));
            this.dgvCfgInfo.SelectionChanged += new System.EventHandler(this.dgvCfgInfo_SelectionChanged);
            // 
            // plLayout
            // 
            resources.ApplyResources(this.plLayout, "plLayout");
            this.plLayout.Controls.Add(this.tabControl1);
            this.plLayout.Controls.Add(this.gpOutput);
            this.plLayout.Controls.Add(this.gpConfigDisp);
            this.plLayout.Name = "plLayout";
            this.helpProvider1.SetShowHelp(this.plLayout, ((bool)(resources.GetObject("plLayout.ShowHelp"))));
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tpRom);
            this.tabControl1.Controls.Add(this.tpBootRom);
            this.tabControl1.Controls.Add(this.tpEEPRom);
            this.tabControl1.Controls.Add(this.tpInfoData);
            resources.ApplyResources(this.tabControl1, "tabControl1");
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.helpProvider1.SetShowHelp(this.tabControl1, ((bool)(resources.GetObject("tabControl1.ShowHelp"))));
            // 
            // tpRom
            // 
            this.tpRom.Controls.Add(this.hbRom);
            resources.ApplyResources(this.tpRom, "tpRom");
            this.tpRom.Name = "tpRom";
            this.helpProvider1.SetShowHelp(this.tpRom, ((bool)(resources.GetObject("tpRom.ShowHelp"))));
            this.tpRom.UseVisualStyleBackColor = true;
            // 
            // hbRom
            // 
            this.hbRom.BackColor = System.Drawing.Color.DimGray;
            this.hbRom.ColumnInfoVisible = true;
            resources.ApplyResources(this.hbRom, "hbRom");
            this.hbRom.ForeColor = System.Drawing.Color.White;
            this.hbRom.InfoForeColor = System.Drawing.Color.PaleGreen;
            this.hbRom.LineInfoVisible = true;
            this.hbRom.Name = "hbRom";
            this.hbRom.ShadowSelectionColor = System.Drawing.Color.FromArgb(((int)(((byte)(100)))), ((int)(((byte)(60)))), ((int)(((byte)(188)))), ((int)(((byte)(255)))));
            this.helpProvider1.SetShowHelp(this.hbRom, ((bool)(resources.GetObject("hbRom.ShowHelp"))));
            this.hbRom.VScrollBarVisible = true;
            // 
            // tpBootRom
            // 
            this.tpBootRom.Controls.Add(this.hbBootRom);
            resources.ApplyResources(this.tpBootRom, "tpBootRom");
            this.tpBootRom.Name = "tpBootRom";
            this.helpProvider1.SetShowHelp(this.tpBootRom, ((bool)(resources.GetObject("tpBootRom.ShowHelp"))));
            this.tpBootRom.UseVisualStyleBackColor = true;
            // 
            // hbBootRom
            // 
            this.hbBootRom.BackColor = System.Drawing.Color.DimGray;
            resources.ApplyResources(this.hbBootRom, "hbBootRom");
            this.hbBootRom.ForeColor = System.Drawing.Color.White;
            this.hbBootRom.InfoForeColor = System.Drawing.Color.PaleGreen;
            this.hbBootRom.LineInfoVisible = true;
            this.hbBootRom.Name = "hbBootRom";
            this.hbBootRom.ShadowSelectionColor = System.Drawing.Color.FromArgb(((int)(((byte)(100)))), ((int)(((byte)(60)))), ((int)(((byte)(188)))), ((int)(((byte)(255)))));
            this.helpProvider1.SetShowHelp(this.hbBootRom, ((bool)(resources.GetObject("hbBootRom.ShowHelp"))));
            this.hbBootRom.VScrollBarVisible = true;
            // 
            // tpEEPRom
            // 
            this.tpEEPRom.Controls.Add(this.hbEEPRom);
            resources.ApplyResources(this.tpEEPRom, "tpEEPRom");
            this.tpEEPRom.Name = "tpEEPRom";
            this.helpProvider1.SetShowHelp(this.tpEEPRom, ((bool)(resources.GetObject("tpEEPRom.ShowHelp"))));
            this.tpEEPRom.UseVisualStyleBackColor = true;
            // 
            // hbEEPRom
            // 
            this.hbEEPRom.BackColor = System.Drawing.Color.DimGray;
            this.hbEEPRom.ColumnInfoVisible = true;
            resources.ApplyResources(this.hbEEPRom, "hbEEPRom");
            this.hbEEPRom.ForeColor = System.Drawing.Color.White;
            this.hbEEPRom.InfoForeColor = System.Drawing.Color.PaleGreen;
            this.hbEEPRom.LineInfoVisible = true;
            this.hbEEPRom.Name = "hbEEPRom";
            this.hbEEPRom.ShadowSelectionColor = System.Drawing.Color.FromArgb(((int)(((byte)(100)))), ((int)(((byte)(60)))), ((int)(((byte)(188)))), ((int)(((byte)(255)))));
            this.helpProvider1.SetShowHelp(this.hbEEPRom, ((bool)(resources.GetObject("hbEEPRom.ShowHelp"))));
            this.hbEEPRom.VScrollBarVisible = true;
            // 
            // tpInfoData
            // 
            this.tpInfoData.Controls.Add(this.hbInfoData);
            resources.ApplyResources(this.tpInfoData, "tpInfoData");
            this.tpInfoData.Name = "tpInfoData";
            this.helpProvider1.SetShowHelp(this.tpInfoData, ((bool)(resources.GetObject("tpInfoData.ShowHelp"))));
            this.tpInfoData.UseVisualStyleBackColor = true;
            // 
            // hbInfoData
            // 
            this.hbInfoData.BackColor = System.Drawing.Color.DimGray;
            this.hbInfoData.ColumnInfoVisible = true;
            resources.ApplyResources(this.hbInfoData, "hbInfoData");
            this.hbInfoData.ForeColor = System.Drawing.Color.White;
            this.hbInfoData.Name = "hbInfoData";
            this.hbInfoData.ShadowSelectionColor = System.Drawing.Color.FromArgb(((int)(((byte)(100)))), ((int)(((byte)(60)))), ((int)(((byte)(188)))), ((int)(((byte)(255)))));
            this.helpProvider1.SetShowHelp(this.hbInfoData, ((bool)(resources.GetObject("hbInfoData.ShowHelp"))));
            this.hbInfoData.VScrollBarVisible = true;
            // 
            // gpOutput
            // 
            this.gpOutput.Controls.Add(this.rtbLog);
            resources.ApplyResources(this.gpOutput, "gpOutput");
            this.gpOutput.Name = "gpOutput";
            this.helpProvider1.SetShowHelp(this.gpOutput, ((bool)(resources.GetObject("gpOutput.ShowHelp"))));
            this.gpOutput.TabStop = false;
            // 
            // rtbLog
            // 
            resources.ApplyResources(this.rtbLog, "rtbLog");
            this.rtbLog.Name = "rtbLog";
            this.helpProvider1.SetShowHelp(this.rtbLog, ((bool)(resources.GetObject("rtbLog.ShowHelp"))));
            // 
            // FrmOnlineWriter
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.plLayout);
            this.Controls.Add(this.toolStrip1);
            this.Name = "FrmOnlineWriter";
            this.helpProvider1.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.gpConfigDisp.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dgvCfgInfo)).EndInit();
            this.plLayout.ResumeLayout(false);
            this.tabControl1.ResumeLayout(false);
            this.tpRom.ResumeLayout(false);
            this.tpBootRom.ResumeLayout(false);
            this.tpEEPRom.ResumeLayout(false);
            this.tpInfoData.ResumeLayout(false);
            this.gpOutput.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton tsbtnRead;
        private System.Windows.Forms.ToolStripButton tsbtnVerify;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.GroupBox gpConfigDisp;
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
        private System.Windows.Forms.DataGridView dgvCfgInfo;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripButton tsbtnSaveRom;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
        private System.Windows.Forms.ToolStripButton tsbtnReadInfoInMcu;
        private System.Windows.Forms.ToolStripButton tsbtnSaveData;
        private System.Windows.Forms.TabPage tpInfoData;
        private System.Windows.Forms.ToolStripButton tsbtnSaveInfoData;
        private TALDAREN.Forms.HexBox hbInfoData;
    }
}
