namespace belmeto
{
    partial class FrmConfig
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

        private void InitializeComponent()
        {
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmConfig));
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnDefault = new System.Windows.Forms.Button();
            this.cmbMcu = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.dgvCfgEditor = new System.Windows.Forms.DataGridView();
            this.panel1 = new System.Windows.Forms.Panel();
            ((System.ComponentModel.ISupportInitialize)(this.dgvCfgEditor)).BeginInit();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(488, 13);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 5;
            this.btnCancel.Text = "取消";
            this.btnCancel.UseVisualStyleBackColor = false;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(387, 13);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 4;
            this.btnOK.Text = "确定";
            this.btnOK.UseVisualStyleBackColor = false;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnDefault
            // 
            this.btnDefault.Location = new System.Drawing.Point(587, 13);
            this.btnDefault.Name = "btnDefault";
            this.btnDefault.Size = new System.Drawing.Size(75, 23);
            this.btnDefault.TabIndex = 6;
            this.btnDefault.Text = "恢复默认";
            this.btnDefault.UseVisualStyleBackColor = false;
            this.btnDefault.Click += new System.EventHandler(this.btnDefault_Click);
            // 
            // cmbMcu
            // 
            this.cmbMcu.FormattingEnabled = true;
            this.cmbMcu.Location = new System.Drawing.Point(73, 16);
            this.cmbMcu.Name = "cmbMcu";
            this.cmbMcu.Size = new System.Drawing.Size(247, 20);
            this.cmbMcu.TabIndex = 1;
            this.cmbMcu.TextUpdate += new System.EventHandler(this.cmbMcu_TextUpdate);
            this.cmbMcu.SelectedValueChanged += new System.EventHandler(this.cmbMcu_SelectedValueChanged);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(17, 20);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(47, 12);
            this.label2.TabIndex = 0;
            this.label2.Text = "MCU型号";
            // 
            // dgvCfgEditor
            // 
            this.dgvCfgEditor.AllowUserToAddRows = false;
            this.dgvCfgEditor.AllowUserToDeleteRows = false;
            this.dgvCfgEditor.AllowUserToResizeColumns = false;
            this.dgvCfgEditor.AllowUserToResizeRows = false;
            dataGridViewCellStyle1.BackColor = System.Drawing.Color.White;
            this.dgvCfgEditor.AlternatingRowsDefaultCellStyle = dataGridViewCellStyle1;
            this.dgvCfgEditor.BackgroundColor = System.Drawing.Color.White;
            this.dgvCfgEditor.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.dgvCfgEditor.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvCfgEditor.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgvCfgEditor.EditMode = System.Windows.Forms.DataGridViewEditMode.EditOnEnter;
            this.dgvCfgEditor.EnableHeadersVisualStyles = false;
            this.dgvCfgEditor.Location = new System.Drawing.Point(0, 0);
            this.dgvCfgEditor.Name = "dgvCfgEditor";
            this.dgvCfgEditor.ReadOnly = true;
            this.dgvCfgEditor.RowHeadersVisible = false;
            this.dgvCfgEditor.RowTemplate.Height = 23;
            this.dgvCfgEditor.Size = new System.Drawing.Size(699, 469);
            this.dgvCfgEditor.TabIndex = 5;
            this.dgvCfgEditor.Scroll += new System.Windows.Forms.ScrollEventHandler(this.dgvCfgEditor_Scroll);
            this.dgvCfgEditor.SelectionChanged += new System.EventHandler(this.dgvCfgEditor_SelectionChanged);
            this.dgvCfgEditor.Resize += new System.EventHandler(this.dgvCfgEditor_Resize);
            // 
            // panel1
            // 
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel1.Controls.Add(this.btnDefault);
            this.panel1.Controls.Add(this.cmbMcu);
            this.panel1.Controls.Add(this.btnCancel);
            this.panel1.Controls.Add(this.label2);
            this.panel1.Controls.Add(this.btnOK);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(699, 50);
            this.panel1.TabIndex = 6;
            // 
            // FrmConfig
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(699, 469);
            this.Controls.Add(this.dgvCfgEditor);
            this.Controls.Add(this.panel1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FrmConfig";
            this.Text = "芯片设置";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FrmConfig_FormClosing);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.FrmConfig_FormClosed);
            this.Load += new System.EventHandler(this.FrmConfig_Load);
            this.Shown += new System.EventHandler(this.FrmConfig_Shown);
            ((System.ComponentModel.ISupportInitialize)(this.dgvCfgEditor)).EndInit();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnDefault;
        private System.Windows.Forms.ComboBox cmbMcu;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.DataGridView dgvCfgEditor;
        private System.Windows.Forms.Panel panel1;
    }
}
