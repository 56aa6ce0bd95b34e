namespace TALDAREN.Writer
{
    partial class FrmConfigEditor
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmConfigEditor));
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            this.panel3 = new System.Windows.Forms.Panel();
            this.btnExport = new System.Windows.Forms.Button();
            this.btnLoad = new System.Windows.Forms.Button();
            this.btnReset = new System.Windows.Forms.Button();
            this.dgvCfgEditor = new DoubleBufferDataGridView();
            this.panel3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvCfgEditor)).BeginInit();
            this.SuspendLayout();
            // 
            // panel3
            // 
            this.panel3.Controls.Add(this.btnExport);
            this.panel3.Controls.Add(this.btnLoad);
            this.panel3.Controls.Add(this.btnReset);
            resources.ApplyResources(this.panel3, "panel3");
            this.panel3.Name = "panel3";
            // 
            // btnExport
            // 
            this.btnExport.BackColor = System.Drawing.SystemColors.Control;
            resources.ApplyResources(this.btnExport, "btnExport");
            this.btnExport.Name = "btnExport";
            this.btnExport.UseVisualStyleBackColor = false;
            this.btnExport.Click += new System.EventHandler(this.btnExport_Click);
            // 
            // btnLoad
            // 
            this.btnLoad.BackColor = System.Drawing.SystemColors.Control;
            resources.ApplyResources(this.btnLoad, "btnLoad");
            this.btnLoad.Name = "btnLoad";
            this.btnLoad.UseVisualStyleBackColor = false;
            this.btnLoad.Click += new System.EventHandler(this.btnLoad_Click);
            // 
            // btnReset
            // 
            this.btnReset.BackColor = System.Drawing.SystemColors.Control;
            resources.ApplyResources(this.btnReset, "btnReset");
            this.btnReset.Name = "btnReset";
            this.btnReset.UseVisualStyleBackColor = false;
            this.btnReset.Click += new System.EventHandler(this.btnReset_Click);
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
            this.dgvCfgEditor.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            resources.ApplyResources(this.dgvCfgEditor, "dgvCfgEditor");
            this.dgvCfgEditor.EditMode = System.Windows.Forms.DataGridViewEditMode.EditOnEnter;
            this.dgvCfgEditor.EnableHeadersVisualStyles = false;
            this.dgvCfgEditor.Name = "dgvCfgEditor";
            this.dgvCfgEditor.ReadOnly = true;
            this.dgvCfgEditor.RowHeadersVisible = false;
            dataGridViewCellStyle2.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.dgvCfgEditor.RowsDefaultCellStyle = dataGridViewCellStyle2;
            this.dgvCfgEditor.RowTemplate.Height = 23;
            this.dgvCfgEditor.Scroll += new System.Windows.Forms.ScrollEventHandler(this.dgvCfgEditor_Scroll);
            this.dgvCfgEditor.SelectionChanged += new System.EventHandler(this.dgvCfgEditor_SelectionChanged);
            this.dgvCfgEditor.Resize += new System.EventHandler(this.dgvCfgEditor_Resize);
            // 
            // FrmConfigEditor
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.dgvCfgEditor);
            this.Controls.Add(this.panel3);
            this.Name = "FrmConfigEditor";
            this.panel3.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dgvCfgEditor)).EndInit();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.Button btnReset;
        private DoubleBufferDataGridView dgvCfgEditor;
        private System.Windows.Forms.Button btnLoad;
        private System.Windows.Forms.Button btnExport;
    }
}
