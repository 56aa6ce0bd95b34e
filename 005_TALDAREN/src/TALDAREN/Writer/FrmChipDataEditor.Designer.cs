namespace TALDAREN.Writer
{
    partial class FrmChipDataEditor
    {
        /// <summary> 
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form 设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmChipDataEditor));
            this.tcChipDataEditor = new System.Windows.Forms.TabControl();
            this.tpCfg = new System.Windows.Forms.TabPage();
            this.tpFlashEditor = new System.Windows.Forms.TabPage();
            this.tpBootRom = new System.Windows.Forms.TabPage();
            this.tpEEEditor = new System.Windows.Forms.TabPage();
            this.tpInfoEditor = new System.Windows.Forms.TabPage();
            this.tpCfgEditor = new System.Windows.Forms.TabPage();
            this.tpOnline = new System.Windows.Forms.TabPage();
            this.tcChipDataEditor.SuspendLayout();
            this.SuspendLayout();
            // 
            // tcChipDataEditor
            // 
            resources.ApplyResources(this.tcChipDataEditor, "tcChipDataEditor");
            this.tcChipDataEditor.Controls.Add(this.tpCfg);
            this.tcChipDataEditor.Controls.Add(this.tpFlashEditor);
            this.tcChipDataEditor.Controls.Add(this.tpBootRom);
            this.tcChipDataEditor.Controls.Add(this.tpEEEditor);
            this.tcChipDataEditor.Controls.Add(this.tpInfoEditor);
            this.tcChipDataEditor.Controls.Add(this.tpCfgEditor);
            this.tcChipDataEditor.Controls.Add(this.tpOnline);
            this.tcChipDataEditor.Name = "tcChipDataEditor";
            this.tcChipDataEditor.SelectedIndex = 0;
            this.tcChipDataEditor.SelectedIndexChanged += new System.EventHandler(this.tcChipDataEditor_SelectedIndexChanged);
            this.tcChipDataEditor.Selecting += new System.Windows.Forms.TabControlCancelEventHandler(this.tcChipDataEditor_Selecting);
            // 
            // tpCfg
            // 
            resources.ApplyResources(this.tpCfg, "tpCfg");
            this.tpCfg.BackColor = System.Drawing.Color.Transparent;
            this.tpCfg.Name = "tpCfg";
            this.tpCfg.UseVisualStyleBackColor = true;
            // 
            // tpFlashEditor
            // 
            resources.ApplyResources(this.tpFlashEditor, "tpFlashEditor");
            this.tpFlashEditor.Name = "tpFlashEditor";
            this.tpFlashEditor.UseVisualStyleBackColor = true;
            // 
            // tpBootRom
            // 
            resources.ApplyResources(this.tpBootRom, "tpBootRom");
            this.tpBootRom.Name = "tpBootRom";
            this.tpBootRom.UseVisualStyleBackColor = true;
            // 
            // tpEEEditor
            // 
            resources.ApplyResources(this.tpEEEditor, "tpEEEditor");
            this.tpEEEditor.Name = "tpEEEditor";
            this.tpEEEditor.UseVisualStyleBackColor = true;
            // 
            // tpInfoEditor
            // 
            resources.ApplyResources(this.tpInfoEditor, "tpInfoEditor");
            this.tpInfoEditor.Name = "tpInfoEditor";
            this.tpInfoEditor.UseVisualStyleBackColor = true;
            // 
            // tpCfgEditor
            // 
            resources.ApplyResources(this.tpCfgEditor, "tpCfgEditor");
            this.tpCfgEditor.Name = "tpCfgEditor";
            this.tpCfgEditor.UseVisualStyleBackColor = true;
            // 
            // tpOnline
            // 
            resources.ApplyResources(this.tpOnline, "tpOnline");
            this.tpOnline.Name = "tpOnline";
            this.tpOnline.UseVisualStyleBackColor = true;
            // 
            // FrmChipDataEditor
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tcChipDataEditor);
            this.Name = "FrmChipDataEditor";
            this.Load += new System.EventHandler(this.FrmChipDataEditor_Load);
            this.tcChipDataEditor.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.TabControl tcChipDataEditor;
        private System.Windows.Forms.TabPage tpCfg;
        private System.Windows.Forms.TabPage tpFlashEditor;
        private System.Windows.Forms.TabPage tpEEEditor;
        private System.Windows.Forms.TabPage tpCfgEditor;
        private System.Windows.Forms.TabPage tpOnline;
        private System.Windows.Forms.TabPage tpBootRom;
        private System.Windows.Forms.TabPage tpInfoEditor;
    }
}
