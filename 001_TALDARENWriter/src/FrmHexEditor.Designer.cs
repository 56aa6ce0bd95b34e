namespace TALDAREN.Writer
{
    partial class FrmHexEditor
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmHexEditor));
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.tsbtnOpen = new System.Windows.Forms.ToolStripButton();
            this.tsbtnSave = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStrip2 = new System.Windows.Forms.ToolStrip();
            this.tscmbBytesPerLine = new System.Windows.Forms.ToolStripComboBox();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.tsbtnGenRandom = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripDropDownButton1 = new System.Windows.Forms.ToolStripDropDownButton();
            this.tsmiFillDefault = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiFill0 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.tslbAddr = new System.Windows.Forms.ToolStripLabel();
            this.cbEnableEdit = new System.Windows.Forms.CheckBox();
            this.hexBox = new TALDAREN.Forms.HexBox();
            this.toolStrip1.SuspendLayout();
            this.toolStrip2.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStrip1
            // 
            resources.ApplyResources(this.toolStrip1, "toolStrip1");
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsbtnOpen,
            this.tsbtnSave,
            this.toolStripSeparator3});
            this.toolStrip1.Name = "toolStrip1";
            // 
            // tsbtnOpen
            // 
            resources.ApplyResources(this.tsbtnOpen, "tsbtnOpen");
            this.tsbtnOpen.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbtnOpen.Name = "tsbtnOpen";
            this.tsbtnOpen.Click += new System.EventHandler(this.tsbtnOpen_Click);
            // 
            // tsbtnSave
            // 
            resources.ApplyResources(this.tsbtnSave, "tsbtnSave");
            this.tsbtnSave.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbtnSave.Name = "tsbtnSave";
            this.tsbtnSave.Click += new System.EventHandler(this.tsbtnSave_Click);
            // 
            // toolStripSeparator3
            // 
            resources.ApplyResources(this.toolStripSeparator3, "toolStripSeparator3");
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            // 
            // toolStrip2
            // 
            resources.ApplyResources(this.toolStrip2, "toolStrip2");
            this.toolStrip2.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tscmbBytesPerLine,
            this.toolStripSeparator1,
            this.tsbtnGenRandom,
            this.toolStripSeparator2,
            this.toolStripDropDownButton1,
            this.toolStripSeparator4,
            this.tslbAddr});
            this.toolStrip2.Name = "toolStrip2";
            // 
            // tscmbBytesPerLine
            // 
            resources.ApplyResources(this.tscmbBytesPerLine, "tscmbBytesPerLine");
            this.tscmbBytesPerLine.BackColor = System.Drawing.SystemColors.ButtonFace;
            this.tscmbBytesPerLine.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.tscmbBytesPerLine.Name = "tscmbBytesPerLine";
            this.tscmbBytesPerLine.SelectedIndexChanged += new System.EventHandler(this.tscmbBytesPerLine_SelectedIndexChanged);
            // 
            // toolStripSeparator1
            // 
            resources.ApplyResources(this.toolStripSeparator1, "toolStripSeparator1");
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            // 
            // tsbtnGenRandom
            // 
            resources.ApplyResources(this.tsbtnGenRandom, "tsbtnGenRandom");
            this.tsbtnGenRandom.BackColor = System.Drawing.SystemColors.ScrollBar;
            this.tsbtnGenRandom.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsbtnGenRandom.Name = "tsbtnGenRandom";
            this.tsbtnGenRandom.Click += new System.EventHandler(this.tsbtnGenRandom_Click);
            // 
            // toolStripSeparator2
            // 
            resources.ApplyResources(this.toolStripSeparator2, "toolStripSeparator2");
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            // 
            // toolStripDropDownButton1
            // 
            resources.ApplyResources(this.toolStripDropDownButton1, "toolStripDropDownButton1");
            this.toolStripDropDownButton1.BackColor = System.Drawing.SystemColors.ScrollBar;
            this.toolStripDropDownButton1.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.toolStripDropDownButton1.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsmiFillDefault,
            this.tsmiFill0});
            this.toolStripDropDownButton1.Name = "toolStripDropDownButton1";
            // 
            // tsmiFillDefault
            // 
            resources.ApplyResources(this.tsmiFillDefault, "tsmiFillDefault");
            this.tsmiFillDefault.Name = "tsmiFillDefault";
            this.tsmiFillDefault.Click += new System.EventHandler(this.tsmiFillDefault_Click);
            // 
            // tsmiFill0
            // 
            resources.ApplyResources(this.tsmiFill0, "tsmiFill0");
            this.tsmiFill0.Name = "tsmiFill0";
            this.tsmiFill0.Click += new System.EventHandler(this.tsmiFill0_Click);
            // 
            // toolStripSeparator4
            // 
            resources.ApplyResources(this.toolStripSeparator4, "toolStripSeparator4");
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            // 
            // tslbAddr
            // 
            resources.ApplyResources(this.tslbAddr, "tslbAddr");
            this.tslbAddr.Name = "tslbAddr";
            // 
            // cbEnableEdit
            // 
            resources.ApplyResources(this.cbEnableEdit, "cbEnableEdit");
            this.cbEnableEdit.Name = "cbEnableEdit";
            this.cbEnableEdit.UseVisualStyleBackColor = true;
            this.cbEnableEdit.CheckedChanged += new System.EventHandler(this.cbEnableEdit_CheckedChanged);
            // 
            // hexBox
            // 
            resources.ApplyResources(this.hexBox, "hexBox");
            this.hexBox.BackColor = System.Drawing.Color.DimGray;
            this.hexBox.BuiltInContextMenu.CopyMenuItemText = resources.GetString("hexBox.BuiltInContextMenu.CopyMenuItemText");
            this.hexBox.BuiltInContextMenu.CutMenuItemText = resources.GetString("hexBox.BuiltInContextMenu.CutMenuItemText");
            this.hexBox.BuiltInContextMenu.PasteMenuItemText = resources.GetString("hexBox.BuiltInContextMenu.PasteMenuItemText");
            this.hexBox.BuiltInContextMenu.SelectAllMenuItemText = resources.GetString("hexBox.BuiltInContextMenu.SelectAllMenuItemText");
            this.hexBox.ColumnInfoVisible = true;
            this.hexBox.ForeColor = System.Drawing.Color.White;
            this.hexBox.InfoForeColor = System.Drawing.Color.PaleGreen;
            this.hexBox.LineInfoVisible = true;
            this.hexBox.Name = "hexBox";
            this.hexBox.SelectionBackColor = System.Drawing.Color.CornflowerBlue;
            this.hexBox.ShadowSelectionColor = System.Drawing.Color.FromArgb(((int)(((byte)(100)))), ((int)(((byte)(60)))), ((int)(((byte)(188)))), ((int)(((byte)(255)))));
            this.hexBox.StringViewVisible = true;
            this.hexBox.UseFixedBytesPerLine = true;
            this.hexBox.VScrollBarVisible = true;
            this.hexBox.ByteProviderByteChanged += new System.EventHandler(this.hexBox_ByteProviderByteChanged);
            this.hexBox.CurrentLineChanged += new System.EventHandler(this.Position_Changed);
            this.hexBox.CurrentPositionInLineChanged += new System.EventHandler(this.Position_Changed);
            // 
            // FrmHexEditor
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.cbEnableEdit);
            this.Controls.Add(this.hexBox);
            this.Controls.Add(this.toolStrip2);
            this.Controls.Add(this.toolStrip1);
            this.Name = "FrmHexEditor";
            this.Load += new System.EventHandler(this.FrmHexEditor_Load);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.toolStrip2.ResumeLayout(false);
            this.toolStrip2.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton tsbtnOpen;
        private System.Windows.Forms.ToolStripButton tsbtnSave;
        private System.Windows.Forms.ToolStrip toolStrip2;
        private System.Windows.Forms.ToolStripComboBox tscmbBytesPerLine;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripButton tsbtnGenRandom;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripDropDownButton toolStripDropDownButton1;
        private System.Windows.Forms.ToolStripMenuItem tsmiFillDefault;
        private System.Windows.Forms.ToolStripMenuItem tsmiFill0;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private TALDAREN.Forms.HexBox hexBox;
        private System.Windows.Forms.CheckBox cbEnableEdit;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
        private System.Windows.Forms.ToolStripLabel tslbAddr;
    }
}
