namespace TALDAREN.Writer
{
    partial class FrmConfiguration
    {
        private System.ComponentModel.IContainer components;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmConfiguration));
            this.gbFlowCfg = new System.Windows.Forms.GroupBox();
            this.cbModifyCfgFlow = new System.Windows.Forms.CheckBox();
            this.cbEraseCfg = new System.Windows.Forms.CheckBox();
            this.label1 = new System.Windows.Forms.Label();
            this.cbWriteMethod2 = new System.Windows.Forms.CheckBox();
            this.cbWriteMethod1 = new System.Windows.Forms.CheckBox();
            this.cbWriteMethod0 = new System.Windows.Forms.CheckBox();
            this.label17 = new System.Windows.Forms.Label();
            this.cbEraseEE = new System.Windows.Forms.CheckBox();
            this.cmbOutPower = new System.Windows.Forms.ComboBox();
            this.label11 = new System.Windows.Forms.Label();
            this.cbVerifyCfg = new System.Windows.Forms.CheckBox();
            this.cbVerifyRC = new System.Windows.Forms.CheckBox();
            this.label39 = new System.Windows.Forms.Label();
            this.cmbTailOpt = new System.Windows.Forms.ComboBox();
            this.cbWriteCfg = new System.Windows.Forms.CheckBox();
            this.cbWriteRC = new System.Windows.Forms.CheckBox();
            this.cbVerifyEE = new System.Windows.Forms.CheckBox();
            this.cbWriteEE = new System.Windows.Forms.CheckBox();
            this.cbVerifyRom = new System.Windows.Forms.CheckBox();
            this.cbWriteRom = new System.Windows.Forms.CheckBox();
            this.cbErase = new System.Windows.Forms.CheckBox();
            this.groupBox6 = new System.Windows.Forms.GroupBox();
            this.lbCodeCRC = new System.Windows.Forms.Label();
            this.lbDataCRC = new System.Windows.Forms.Label();
            this.lbWrCfgValue = new System.Windows.Forms.Label();
            this.lbConfigCRC = new System.Windows.Forms.Label();
            this.lbChecksum = new System.Windows.Forms.Label();
            this.cmbTarImg = new System.Windows.Forms.ComboBox();
            this.label36 = new System.Windows.Forms.Label();
            this.cmbMcu = new System.Windows.Forms.ComboBox();
            this.label6 = new System.Windows.Forms.Label();
            this.groupBox24 = new System.Windows.Forms.GroupBox();
            this.tbProgramCount = new System.Windows.Forms.TextBox();
            this.label14 = new System.Windows.Forms.Label();
            this.label13 = new System.Windows.Forms.Label();
            this.tbAnnotation = new System.Windows.Forms.TextBox();
            this.gbConfigInfo = new System.Windows.Forms.GroupBox();
            this.cbRoll1 = new System.Windows.Forms.CheckBox();
            this.cmbBytes_1 = new System.Windows.Forms.ComboBox();
            this.tbStep_1 = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.tbStartValue_1 = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.tbStartAddr_1 = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.cbRoll2 = new System.Windows.Forms.CheckBox();
            this.cmbBytes_2 = new System.Windows.Forms.ComboBox();
            this.tbStep_2 = new System.Windows.Forms.TextBox();
            this.label7 = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.tbStartValue_2 = new System.Windows.Forms.TextBox();
            this.label9 = new System.Windows.Forms.Label();
            this.tbStartAddr_2 = new System.Windows.Forms.TextBox();
            this.label10 = new System.Windows.Forms.Label();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.btnExpCfgFile = new System.Windows.Forms.Button();
            this.btnLoadCfgFile = new System.Windows.Forms.Button();
            this.btnConfigPage = new System.Windows.Forms.Button();
            this.btnLoadCfGData = new System.Windows.Forms.Button();
            this.btnLoadFile = new System.Windows.Forms.Button();
            this.groupBox5 = new System.Windows.Forms.GroupBox();
            this.rtbLog = new System.Windows.Forms.RichTextBox();
            this.groupBox25 = new System.Windows.Forms.GroupBox();
            this.btnEraseAll = new System.Windows.Forms.Button();
            this.btnErase = new System.Windows.Forms.Button();
            this.btnReadImgInfo = new System.Windows.Forms.Button();
            this.btnWriteData = new System.Windows.Forms.Button();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tpRc1Config = new System.Windows.Forms.TabPage();
            this.cmbRC1Pos = new System.Windows.Forms.ComboBox();
            this.label12 = new System.Windows.Forms.Label();
            this.tbStartValue_1_1 = new System.Windows.Forms.TextBox();
            this.tpRc2Config = new System.Windows.Forms.TabPage();
            this.cmbRC2Pos = new System.Windows.Forms.ComboBox();
            this.label15 = new System.Windows.Forms.Label();
            this.tbStartValue_2_1 = new System.Windows.Forms.TextBox();
            this.lvConfigDisp = new DoubleBufferListView();
            this.gbFlowCfg.SuspendLayout();
            this.groupBox6.SuspendLayout();
            this.groupBox24.SuspendLayout();
            this.gbConfigInfo.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.groupBox5.SuspendLayout();
            this.groupBox25.SuspendLayout();
            this.tabControl1.SuspendLayout();
            this.tpRc1Config.SuspendLayout();
            this.tpRc2Config.SuspendLayout();
            this.SuspendLayout();
            // 
            // gbFlowCfg
            // 
            resources.ApplyResources(this.gbFlowCfg, "gbFlowCfg");
            this.gbFlowCfg.Controls.Add(this.cbModifyCfgFlow);
            this.gbFlowCfg.Controls.Add(this.cbEraseCfg);
            this.gbFlowCfg.Controls.Add(this.label1);
            this.gbFlowCfg.Controls.Add(this.cbWriteMethod2);
            this.gbFlowCfg.Controls.Add(this.cbWriteMethod1);
            this.gbFlowCfg.Controls.Add(this.cbWriteMethod0);
            this.gbFlowCfg.Controls.Add(this.label17);
            this.gbFlowCfg.Controls.Add(this.cbEraseEE);
            this.gbFlowCfg.Controls.Add(this.cmbOutPower);
            this.gbFlowCfg.Controls.Add(this.label11);
            this.gbFlowCfg.Controls.Add(this.cbVerifyCfg);
            this.gbFlowCfg.Controls.Add(this.cbVerifyRC);
            this.gbFlowCfg.Controls.Add(this.label39);
            this.gbFlowCfg.Controls.Add(this.cmbTailOpt);
            this.gbFlowCfg.Controls.Add(this.cbWriteCfg);
            this.gbFlowCfg.Controls.Add(this.cbWriteRC);
            this.gbFlowCfg.Controls.Add(this.cbVerifyEE);
            this.gbFlowCfg.Controls.Add(this.cbWriteEE);
            this.gbFlowCfg.Controls.Add(this.cbVerifyRom);
            this.gbFlowCfg.Controls.Add(this.cbWriteRom);
            this.gbFlowCfg.Controls.Add(this.cbErase);
            this.gbFlowCfg.Name = "gbFlowCfg";
            this.gbFlowCfg.TabStop = false;
            // 
            // cbModifyCfgFlow
            // 
            resources.ApplyResources(this.cbModifyCfgFlow, "cbModifyCfgFlow");
            this.cbModifyCfgFlow.Name = "cbModifyCfgFlow";
            this.cbModifyCfgFlow.UseVisualStyleBackColor = true;
            this.cbModifyCfgFlow.CheckedChanged += new System.EventHandler(this.cbModifyCfgFlow_CheckedChanged);
            // 
            // cbEraseCfg
            // 
            resources.ApplyResources(this.cbEraseCfg, "cbEraseCfg");
            this.cbEraseCfg.Checked = true;
            this.cbEraseCfg.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbEraseCfg.Name = "cbEraseCfg";
            this.cbEraseCfg.UseVisualStyleBackColor = true;
            this.cbEraseCfg.CheckedChanged += new System.EventHandler(this.cbWriterOption_CheckedChanged);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // cbWriteMethod2
            // 
            resources.ApplyResources(this.cbWriteMethod2, "cbWriteMethod2");
            this.cbWriteMethod2.Name = "cbWriteMethod2";
            this.cbWriteMethod2.UseVisualStyleBackColor = true;
            this.cbWriteMethod2.CheckedChanged += new System.EventHandler(this.cbWriterMethodAuto_CheckedChanged);
            // 
            // cbWriteMethod1
            // 
            resources.ApplyResources(this.cbWriteMethod1, "cbWriteMethod1");
            this.cbWriteMethod1.Checked = true;
            this.cbWriteMethod1.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbWriteMethod1.Name = "cbWriteMethod1";
            this.cbWriteMethod1.UseVisualStyleBackColor = true;
            this.cbWriteMethod1.CheckedChanged += new System.EventHandler(this.cbWriterMethodManual_CheckedChanged);
            // 
            // cbWriteMethod0
            // 
            resources.ApplyResources(this.cbWriteMethod0, "cbWriteMethod0");
            this.cbWriteMethod0.Checked = true;
            this.cbWriteMethod0.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbWriteMethod0.Name = "cbWriteMethod0";
            this.cbWriteMethod0.UseVisualStyleBackColor = true;
            this.cbWriteMethod0.CheckedChanged += new System.EventHandler(this.cbWriterMethodManual_CheckedChanged);
            // 
            // label17
            // 
            resources.ApplyResources(this.label17, "label17");
            this.label17.Name = "label17";
            // 
            // cbEraseEE
            // 
            resources.ApplyResources(this.cbEraseEE, "cbEraseEE");
            this.cbEraseEE.Name = "cbEraseEE";
            this.cbEraseEE.UseVisualStyleBackColor = true;
            this.cbEraseEE.CheckedChanged += new System.EventHandler(this.cbWriterOption_CheckedChanged);
            // 
            // cmbOutPower
            // 
            resources.ApplyResources(this.cmbOutPower, "cmbOutPower");
            this.cmbOutPower.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbOutPower.FormattingEnabled = true;
            this.cmbOutPower.Name = "cmbOutPower";
            this.cmbOutPower.Tag = "电源输出";
            this.cmbOutPower.SelectedIndexChanged += new System.EventHandler(this.cmbWriterPower_SelectedIndexChanged);
            // 
            // label11
            // 
            resources.ApplyResources(this.label11, "label11");
            this.label11.Name = "label11";
            // 
            // cbVerifyCfg
            // 
            resources.ApplyResources(this.cbVerifyCfg, "cbVerifyCfg");
            this.cbVerifyCfg.Checked = true;
            this.cbVerifyCfg.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbVerifyCfg.Name = "cbVerifyCfg";
            this.cbVerifyCfg.UseVisualStyleBackColor = true;
            this.cbVerifyCfg.CheckedChanged += new System.EventHandler(this.cbWriterOption_CheckedChanged);
            // 
            // cbVerifyRC
            // 
            resources.ApplyResources(this.cbVerifyRC, "cbVerifyRC");
            this.cbVerifyRC.Name = "cbVerifyRC";
            this.cbVerifyRC.UseVisualStyleBackColor = true;
            this.cbVerifyRC.CheckedChanged += new System.EventHandler(this.cbWriterOption_CheckedChanged);
            // 
            // label39
            // 
            resources.ApplyResources(this.label39, "label39");
            this.label39.Name = "label39";
            // 
            // cmbTailOpt
            // 
            resources.ApplyResources(this.cmbTailOpt, "cmbTailOpt");
            this.cmbTailOpt.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbTailOpt.FormattingEnabled = true;
            this.cmbTailOpt.Name = "cmbTailOpt";
            this.cmbTailOpt.Tag = "尾部操作";
            // 
            // cbWriteCfg
            // 
            resources.ApplyResources(this.cbWriteCfg, "cbWriteCfg");
            this.cbWriteCfg.Checked = true;
            this.cbWriteCfg.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbWriteCfg.Name = "cbWriteCfg";
            this.cbWriteCfg.UseVisualStyleBackColor = true;
            this.cbWriteCfg.CheckedChanged += new System.EventHandler(this.cbWriterOption_CheckedChanged);
            // 
            // cbWriteRC
            // 
            resources.ApplyResources(this.cbWriteRC, "cbWriteRC");
            this.cbWriteRC.Name = "cbWriteRC";
            this.cbWriteRC.UseVisualStyleBackColor = true;
            this.cbWriteRC.CheckedChanged += new System.EventHandler(this.cbWriterOption_CheckedChanged);
            // 
            // cbVerifyEE
            // 
            resources.ApplyResources(this.cbVerifyEE, "cbVerifyEE");
            this.cbVerifyEE.Name = "cbVerifyEE";
            this.cbVerifyEE.UseVisualStyleBackColor = true;
            this.cbVerifyEE.CheckedChanged += new System.EventHandler(this.cbWriterOption_CheckedChanged);
            // 
            // cbWriteEE
            // 
            resources.ApplyResources(this.cbWriteEE, "cbWriteEE");
            this.cbWriteEE.Name = "cbWriteEE";
            this.cbWriteEE.UseVisualStyleBackColor = true;
            this.cbWriteEE.CheckedChanged += new System.EventHandler(this.cbWriterOption_CheckedChanged);
            // 
            // cbVerifyRom
            // 
            resources.ApplyResources(this.cbVerifyRom, "cbVerifyRom");
            this.cbVerifyRom.Checked = true;
            this.cbVerifyRom.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbVerifyRom.Name = "cbVerifyRom";
            this.cbVerifyRom.UseVisualStyleBackColor = true;
            this.cbVerifyRom.CheckedChanged += new System.EventHandler(this.cbWriterOption_CheckedChanged);
            // 
            // cbWriteRom
            // 
            resources.ApplyResources(this.cbWriteRom, "cbWriteRom");
            this.cbWriteRom.Checked = true;
            this.cbWriteRom.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbWriteRom.Name = "cbWriteRom";
            this.cbWriteRom.UseVisualStyleBackColor = true;
            this.cbWriteRom.CheckedChanged += new System.EventHandler(this.cbWriterOption_CheckedChanged);
            // 
            // cbErase
            // 
            resources.ApplyResources(this.cbErase, "cbErase");
            this.cbErase.Checked = true;
            this.cbErase.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbErase.Name = "cbErase";
            this.cbErase.UseVisualStyleBackColor = true;
            this.cbErase.CheckedChanged += new System.EventHandler(this.cbWriterOption_CheckedChanged);
            // 
            // groupBox6
            // 
            resources.ApplyResources(this.groupBox6, "groupBox6");
            this.groupBox6.Controls.Add(this.lbCodeCRC);
            this.groupBox6.Controls.Add(this.lbDataCRC);
            this.groupBox6.Controls.Add(this.lbWrCfgValue);
            this.groupBox6.Controls.Add(this.lbConfigCRC);
            this.groupBox6.Controls.Add(this.lbChecksum);
            this.groupBox6.Controls.Add(this.cmbTarImg);
            this.groupBox6.Controls.Add(this.label36);
            this.groupBox6.Controls.Add(this.cmbMcu);
            this.groupBox6.Controls.Add(this.label6);
            this.groupBox6.Name = "groupBox6";
            this.groupBox6.TabStop = false;
            // 
            // lbCodeCRC
            // 
            resources.ApplyResources(this.lbCodeCRC, "lbCodeCRC");
            this.lbCodeCRC.Name = "lbCodeCRC";
            // 
            // lbDataCRC
            // 
            resources.ApplyResources(this.lbDataCRC, "lbDataCRC");
            this.lbDataCRC.Name = "lbDataCRC";
            // 
            // lbWrCfgValue
            // 
            resources.ApplyResources(this.lbWrCfgValue, "lbWrCfgValue");
            this.lbWrCfgValue.Name = "lbWrCfgValue";
            // 
            // lbConfigCRC
            // 
            resources.ApplyResources(this.lbConfigCRC, "lbConfigCRC");
            this.lbConfigCRC.Name = "lbConfigCRC";
            // 
            // lbChecksum
            // 
            resources.ApplyResources(this.lbChecksum, "lbChecksum");
            this.lbChecksum.Name = "lbChecksum";
            // 
            // cmbTarImg
            // 
            resources.ApplyResources(this.cmbTarImg, "cmbTarImg");
            this.cmbTarImg.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbTarImg.FormattingEnabled = true;
            this.cmbTarImg.Name = "cmbTarImg";
            this.cmbTarImg.Tag = "目标镜像号";
            // 
            // label36
            // 
            resources.ApplyResources(this.label36, "label36");
            this.label36.Name = "label36";
            // 
            // cmbMcu
            // 
            resources.ApplyResources(this.cmbMcu, "cmbMcu");
            this.cmbMcu.FormattingEnabled = true;
            this.cmbMcu.Name = "cmbMcu";
            this.cmbMcu.TextUpdate += new System.EventHandler(this.cmbMcu_TextUpdate);
            this.cmbMcu.SelectedValueChanged += new System.EventHandler(this.cmbMcu_SelectedValueChanged);
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            // 
            // groupBox24
            // 
            resources.ApplyResources(this.groupBox24, "groupBox24");
            this.groupBox24.Controls.Add(this.tbProgramCount);
            this.groupBox24.Controls.Add(this.label14);
            this.groupBox24.Controls.Add(this.label13);
            this.groupBox24.Controls.Add(this.tbAnnotation);
            this.groupBox24.Name = "groupBox24";
            this.groupBox24.TabStop = false;
            // 
            // tbProgramCount
            // 
            resources.ApplyResources(this.tbProgramCount, "tbProgramCount");
            this.tbProgramCount.Name = "tbProgramCount";
            this.tbProgramCount.TextChanged += new System.EventHandler(this.tbProgramCount_TextChanged);
            this.tbProgramCount.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.tbProgramCount_KeyPress);
            // 
            // label14
            // 
            resources.ApplyResources(this.label14, "label14");
            this.label14.Name = "label14";
            // 
            // label13
            // 
            resources.ApplyResources(this.label13, "label13");
            this.label13.Name = "label13";
            // 
            // tbAnnotation
            // 
            resources.ApplyResources(this.tbAnnotation, "tbAnnotation");
            this.tbAnnotation.Name = "tbAnnotation";
            this.tbAnnotation.TextChanged += new System.EventHandler(this.tbAnnotation_TextChanged);
            // 
            // gbConfigInfo
            // 
            resources.ApplyResources(this.gbConfigInfo, "gbConfigInfo");
            this.gbConfigInfo.Controls.Add(this.lvConfigDisp);
            this.gbConfigInfo.Name = "gbConfigInfo";
            this.gbConfigInfo.TabStop = false;
            // 
            // cbRoll1
            // 
            resources.ApplyResources(this.cbRoll1, "cbRoll1");
            this.cbRoll1.Name = "cbRoll1";
            this.cbRoll1.UseVisualStyleBackColor = true;
            this.cbRoll1.CheckedChanged += new System.EventHandler(this.cbRoll1_CheckedChanged);
            // 
            // cmbBytes_1
            // 
            resources.ApplyResources(this.cmbBytes_1, "cmbBytes_1");
            this.cmbBytes_1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbBytes_1.FormattingEnabled = true;
            this.cmbBytes_1.Items.AddRange(new object[] {
            resources.GetString("cmbBytes_1.Items"),
            resources.GetString("cmbBytes_1.Items1"),
            resources.GetString("cmbBytes_1.Items2"),
            resources.GetString("cmbBytes_1.Items3")});
            this.cmbBytes_1.Name = "cmbBytes_1";
            this.cmbBytes_1.Tag = "滚码字节数";
            this.cmbBytes_1.SelectedIndexChanged += new System.EventHandler(this.cmbBytes_SelectedIndexChanged);
            // 
            // tbStep_1
            // 
            resources.ApplyResources(this.tbStep_1, "tbStep_1");
            this.tbStep_1.Name = "tbStep_1";
            this.tbStep_1.TextChanged += new System.EventHandler(this.tbStep_TextChanged);
            this.tbStep_1.MouseHover += new System.EventHandler(this.tbStep_MouseHover);
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // tbStartValue_1
            // 
            resources.ApplyResources(this.tbStartValue_1, "tbStartValue_1");
            this.tbStartValue_1.Name = "tbStartValue_1";
            this.tbStartValue_1.TextChanged += new System.EventHandler(this.tbStartValue_TextChanged);
            this.tbStartValue_1.Enter += new System.EventHandler(this.tbStartAddrValue_Enter);
            this.tbStartValue_1.Leave += new System.EventHandler(this.tbStartValue_Leave);
            this.tbStartValue_1.MouseHover += new System.EventHandler(this.tbStartValueFormart1_MouseHover);
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // tbStartAddr_1
            // 
            resources.ApplyResources(this.tbStartAddr_1, "tbStartAddr_1");
            this.tbStartAddr_1.Name = "tbStartAddr_1";
            this.tbStartAddr_1.TextChanged += new System.EventHandler(this.tbStartAddr_TextChanged);
            this.tbStartAddr_1.Enter += new System.EventHandler(this.tbStartAddrValue_Enter);
            this.tbStartAddr_1.Leave += new System.EventHandler(this.tbStartAddr_Leave);
            this.tbStartAddr_1.MouseHover += new System.EventHandler(this.tbStartAddr_MouseHover);
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // cbRoll2
            // 
            resources.ApplyResources(this.cbRoll2, "cbRoll2");
            this.cbRoll2.Name = "cbRoll2";
            this.cbRoll2.UseVisualStyleBackColor = true;
            this.cbRoll2.CheckedChanged += new System.EventHandler(this.cbRoll2_CheckedChanged);
            // 
            // cmbBytes_2
            // 
            resources.ApplyResources(this.cmbBytes_2, "cmbBytes_2");
            this.cmbBytes_2.BackColor = System.Drawing.SystemColors.Window;
            this.cmbBytes_2.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbBytes_2.FormattingEnabled = true;
            this.cmbBytes_2.Items.AddRange(new object[] {
            resources.GetString("cmbBytes_2.Items"),
            resources.GetString("cmbBytes_2.Items1"),
            resources.GetString("cmbBytes_2.Items2"),
            resources.GetString("cmbBytes_2.Items3")});
            this.cmbBytes_2.Name = "cmbBytes_2";
            this.cmbBytes_2.SelectedIndexChanged += new System.EventHandler(this.cmbBytes_SelectedIndexChanged);
            // 
            // tbStep_2
            // 
            resources.ApplyResources(this.tbStep_2, "tbStep_2");
            this.tbStep_2.Name = "tbStep_2";
            this.tbStep_2.TextChanged += new System.EventHandler(this.tbStep_TextChanged);
            this.tbStep_2.MouseHover += new System.EventHandler(this.tbStep_MouseHover);
            // 
            // label7
            // 
            resources.ApplyResources(this.label7, "label7");
            this.label7.Name = "label7";
            // 
            // label8
            // 
            resources.ApplyResources(this.label8, "label8");
            this.label8.Name = "label8";
            // 
            // tbStartValue_2
            // 
            resources.ApplyResources(this.tbStartValue_2, "tbStartValue_2");
            this.tbStartValue_2.Name = "tbStartValue_2";
            this.tbStartValue_2.TextChanged += new System.EventHandler(this.tbStartValue_TextChanged);
            this.tbStartValue_2.Enter += new System.EventHandler(this.tbStartAddrValue_Enter);
            this.tbStartValue_2.Leave += new System.EventHandler(this.tbStartValue_Leave);
            this.tbStartValue_2.MouseHover += new System.EventHandler(this.tbStartValueFormart1_MouseHover);
            // 
            // label9
            // 
            resources.ApplyResources(this.label9, "label9");
            this.label9.Name = "label9";
            // 
            // tbStartAddr_2
            // 
            resources.ApplyResources(this.tbStartAddr_2, "tbStartAddr_2");
            this.tbStartAddr_2.Name = "tbStartAddr_2";
            this.tbStartAddr_2.TextChanged += new System.EventHandler(this.tbStartAddr_TextChanged);
            this.tbStartAddr_2.Enter += new System.EventHandler(this.tbStartAddrValue_Enter);
            this.tbStartAddr_2.Leave += new System.EventHandler(this.tbStartAddr_Leave);
            this.tbStartAddr_2.MouseHover += new System.EventHandler(this.tbStartAddr_MouseHover);
            // 
            // label10
            // 
            resources.ApplyResources(this.label10, "label10");
            this.label10.Name = "label10";
            // 
            // groupBox3
            // 
            resources.ApplyResources(this.groupBox3, "groupBox3");
            this.groupBox3.Controls.Add(this.btnExpCfgFile);
            this.groupBox3.Controls.Add(this.btnLoadCfgFile);
            this.groupBox3.Controls.Add(this.btnConfigPage);
            this.groupBox3.Controls.Add(this.btnLoadCfGData);
            this.groupBox3.Controls.Add(this.btnLoadFile);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.TabStop = false;
            // 
            // btnExpCfgFile
            // 
            resources.ApplyResources(this.btnExpCfgFile, "btnExpCfgFile");
            this.btnExpCfgFile.BackColor = System.Drawing.SystemColors.Control;
            this.btnExpCfgFile.Name = "btnExpCfgFile";
            this.btnExpCfgFile.UseVisualStyleBackColor = true;
            this.btnExpCfgFile.Click += new System.EventHandler(this.btnExpCfgFile_Click);
            // 
            // btnLoadCfgFile
            // 
            resources.ApplyResources(this.btnLoadCfgFile, "btnLoadCfgFile");
            this.btnLoadCfgFile.BackColor = System.Drawing.SystemColors.Control;
            this.btnLoadCfgFile.Name = "btnLoadCfgFile";
            this.btnLoadCfgFile.UseVisualStyleBackColor = true;
            this.btnLoadCfgFile.Click += new System.EventHandler(this.btnLoadCfgFile_Click);
            // 
            // btnConfigPage
            // 
            resources.ApplyResources(this.btnConfigPage, "btnConfigPage");
            this.btnConfigPage.BackColor = System.Drawing.SystemColors.Control;
            this.btnConfigPage.Name = "btnConfigPage";
            this.btnConfigPage.UseVisualStyleBackColor = true;
            this.btnConfigPage.Click += new System.EventHandler(this.btnConfigPage_Click);
            // 
            // btnLoadCfGData
            // 
            resources.ApplyResources(this.btnLoadCfGData, "btnLoadCfGData");
            this.btnLoadCfGData.BackColor = System.Drawing.SystemColors.Control;
            this.btnLoadCfGData.Name = "btnLoadCfGData";
            this.btnLoadCfGData.UseVisualStyleBackColor = true;
            // 
            // btnLoadFile
            // 
            resources.ApplyResources(this.btnLoadFile, "btnLoadFile");
            this.btnLoadFile.BackColor = System.Drawing.SystemColors.Control;
            this.btnLoadFile.Name = "btnLoadFile";
            this.btnLoadFile.UseVisualStyleBackColor = true;
            this.btnLoadFile.Click += new System.EventHandler(this.btnLoadFile_Click);
            // 
            // groupBox5
            // 
            resources.ApplyResources(this.groupBox5, "groupBox5");
            this.groupBox5.Controls.Add(this.rtbLog);
            this.groupBox5.Name = "groupBox5";
            this.groupBox5.TabStop = false;
            // 
            // rtbLog
            // 
            resources.ApplyResources(this.rtbLog, "rtbLog");
            this.rtbLog.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.rtbLog.Name = "rtbLog";
            this.rtbLog.ReadOnly = true;
            this.rtbLog.TextChanged += new System.EventHandler(this.rtbLog_TextChanged);
            // 
            // groupBox25
            // 
            resources.ApplyResources(this.groupBox25, "groupBox25");
            this.groupBox25.Controls.Add(this.btnEraseAll);
            this.groupBox25.Controls.Add(this.btnErase);
            this.groupBox25.Controls.Add(this.btnReadImgInfo);
            this.groupBox25.Controls.Add(this.btnWriteData);
            this.groupBox25.Name = "groupBox25";
            this.groupBox25.TabStop = false;
            // 
            // btnEraseAll
            // 
            resources.ApplyResources(this.btnEraseAll, "btnEraseAll");
            this.btnEraseAll.BackColor = System.Drawing.SystemColors.Control;
            this.btnEraseAll.Name = "btnEraseAll";
            this.btnEraseAll.UseVisualStyleBackColor = true;
            this.btnEraseAll.Click += new System.EventHandler(this.btnEraseAll_Click);
            // 
            // btnErase
            // 
            resources.ApplyResources(this.btnErase, "btnErase");
            this.btnErase.BackColor = System.Drawing.SystemColors.Control;
            this.btnErase.Name = "btnErase";
            this.btnErase.UseVisualStyleBackColor = true;
            this.btnErase.Click += new System.EventHandler(this.btnErase_Click);
            // 
            // btnReadImgInfo
            // 
            resources.ApplyResources(this.btnReadImgInfo, "btnReadImgInfo");
            this.btnReadImgInfo.BackColor = System.Drawing.SystemColors.Control;
            this.btnReadImgInfo.Name = "btnReadImgInfo";
            this.btnReadImgInfo.UseVisualStyleBackColor = true;
            this.btnReadImgInfo.Click += new System.EventHandler(this.btnReadImgInfo_Click);
            // 
            // btnWriteData
            // 
            resources.ApplyResources(this.btnWriteData, "btnWriteData");
            this.btnWriteData.BackColor = System.Drawing.SystemColors.Control;
            this.btnWriteData.Name = "btnWriteData";
            this.btnWriteData.UseVisualStyleBackColor = true;
            this.btnWriteData.Click += new System.EventHandler(this.btnWriteData_Click);
            // 
            // tabControl1
            // 
            resources.ApplyResources(this.tabControl1, "tabControl1");
            this.tabControl1.Controls.Add(this.tpRc1Config);
            this.tabControl1.Controls.Add(this.tpRc2Config);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            // 
            // tpRc1Config
            // 
            resources.ApplyResources(this.tpRc1Config, "tpRc1Config");
            this.tpRc1Config.BackColor = System.Drawing.SystemColors.Control;
            this.tpRc1Config.Controls.Add(this.cmbRC1Pos);
            this.tpRc1Config.Controls.Add(this.label12);
            this.tpRc1Config.Controls.Add(this.tbStartValue_1_1);
            this.tpRc1Config.Controls.Add(this.cbRoll1);
            this.tpRc1Config.Controls.Add(this.label5);
            this.tpRc1Config.Controls.Add(this.cmbBytes_1);
            this.tpRc1Config.Controls.Add(this.label2);
            this.tpRc1Config.Controls.Add(this.tbStep_1);
            this.tpRc1Config.Controls.Add(this.tbStartAddr_1);
            this.tpRc1Config.Controls.Add(this.label3);
            this.tpRc1Config.Controls.Add(this.label4);
            this.tpRc1Config.Controls.Add(this.tbStartValue_1);
            this.tpRc1Config.Name = "tpRc1Config";
            // 
            // cmbRC1Pos
            // 
            resources.ApplyResources(this.cmbRC1Pos, "cmbRC1Pos");
            this.cmbRC1Pos.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbRC1Pos.FormattingEnabled = true;
            this.cmbRC1Pos.Name = "cmbRC1Pos";
            this.cmbRC1Pos.Tag = "滚码位置";
            // 
            // label12
            // 
            resources.ApplyResources(this.label12, "label12");
            this.label12.Name = "label12";
            // 
            // tbStartValue_1_1
            // 
            resources.ApplyResources(this.tbStartValue_1_1, "tbStartValue_1_1");
            this.tbStartValue_1_1.Name = "tbStartValue_1_1";
            this.tbStartValue_1_1.TextChanged += new System.EventHandler(this.tbStartValue_1_1_TextChanged);
            this.tbStartValue_1_1.MouseHover += new System.EventHandler(this.tbStartValueFormart2_MouseHover);
            // 
            // tpRc2Config
            // 
            resources.ApplyResources(this.tpRc2Config, "tpRc2Config");
            this.tpRc2Config.BackColor = System.Drawing.SystemColors.Control;
            this.tpRc2Config.Controls.Add(this.cmbRC2Pos);
            this.tpRc2Config.Controls.Add(this.label15);
            this.tpRc2Config.Controls.Add(this.tbStartValue_2_1);
            this.tpRc2Config.Controls.Add(this.cbRoll2);
            this.tpRc2Config.Controls.Add(this.label7);
            this.tpRc2Config.Controls.Add(this.cmbBytes_2);
            this.tpRc2Config.Controls.Add(this.label10);
            this.tpRc2Config.Controls.Add(this.tbStep_2);
            this.tpRc2Config.Controls.Add(this.tbStartAddr_2);
            this.tpRc2Config.Controls.Add(this.label9);
            this.tpRc2Config.Controls.Add(this.label8);
            this.tpRc2Config.Controls.Add(this.tbStartValue_2);
            this.tpRc2Config.Name = "tpRc2Config";
            // 
            // cmbRC2Pos
            // 
            resources.ApplyResources(this.cmbRC2Pos, "cmbRC2Pos");
            this.cmbRC2Pos.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbRC2Pos.FormattingEnabled = true;
            this.cmbRC2Pos.Name = "cmbRC2Pos";
            // 
            // label15
            // 
            resources.ApplyResources(this.label15, "label15");
            this.label15.Name = "label15";
            // 
            // tbStartValue_2_1
            // 
            resources.ApplyResources(this.tbStartValue_2_1, "tbStartValue_2_1");
            this.tbStartValue_2_1.Name = "tbStartValue_2_1";
            this.tbStartValue_2_1.TextChanged += new System.EventHandler(this.tbStartValue_2_1_TextChanged);
            this.tbStartValue_2_1.MouseHover += new System.EventHandler(this.tbStartValueFormart2_MouseHover);
            // 
            // lvConfigDisp
            // 
            resources.ApplyResources(this.lvConfigDisp, "lvConfigDisp");
            this.lvConfigDisp.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.lvConfigDisp.GridLines = true;
            this.lvConfigDisp.Name = "lvConfigDisp";
            this.lvConfigDisp.UseCompatibleStateImageBehavior = false;
            this.lvConfigDisp.Click += new System.EventHandler(this.lvConfigDisp_Click);
            // 
            // FrmConfiguration
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.Controls.Add(this.tabControl1);
            this.Controls.Add(this.groupBox25);
            this.Controls.Add(this.groupBox5);
            this.Controls.Add(this.groupBox3);
            this.Controls.Add(this.gbConfigInfo);
            this.Controls.Add(this.groupBox24);
            this.Controls.Add(this.groupBox6);
            this.Controls.Add(this.gbFlowCfg);
            this.Name = "FrmConfiguration";
            this.Load += new System.EventHandler(this.FrmConfiguration_Load);
            this.gbFlowCfg.ResumeLayout(false);
            this.gbFlowCfg.PerformLayout();
            this.groupBox6.ResumeLayout(false);
            this.groupBox6.PerformLayout();
            this.groupBox24.ResumeLayout(false);
            this.groupBox24.PerformLayout();
            this.gbConfigInfo.ResumeLayout(false);
            this.groupBox3.ResumeLayout(false);
            this.groupBox5.ResumeLayout(false);
            this.groupBox25.ResumeLayout(false);
            this.tabControl1.ResumeLayout(false);
            this.tpRc1Config.ResumeLayout(false);
            this.tpRc1Config.PerformLayout();
            this.tpRc2Config.ResumeLayout(false);
            this.tpRc2Config.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.GroupBox gbFlowCfg;
        private System.Windows.Forms.Label label39;
        private System.Windows.Forms.ComboBox cmbTailOpt;
        private System.Windows.Forms.CheckBox cbWriteCfg;
        private System.Windows.Forms.CheckBox cbWriteRC;
        private System.Windows.Forms.CheckBox cbVerifyEE;
        private System.Windows.Forms.CheckBox cbWriteEE;
        private System.Windows.Forms.CheckBox cbVerifyRom;
        private System.Windows.Forms.CheckBox cbWriteRom;
        private System.Windows.Forms.CheckBox cbErase;
        private System.Windows.Forms.GroupBox groupBox6;
        private System.Windows.Forms.ComboBox cmbTarImg;
        private System.Windows.Forms.Label label36;
        private System.Windows.Forms.ComboBox cmbMcu;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.GroupBox groupBox24;
        private System.Windows.Forms.TextBox tbAnnotation;
        private System.Windows.Forms.GroupBox gbConfigInfo;
        private System.Windows.Forms.ComboBox cmbBytes_1;
        private System.Windows.Forms.TextBox tbStep_1;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TextBox tbStartValue_1;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox tbStartAddr_1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ComboBox cmbBytes_2;
        private System.Windows.Forms.TextBox tbStep_2;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.TextBox tbStartValue_2;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.TextBox tbStartAddr_2;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.Button btnExpCfgFile;
        private System.Windows.Forms.Button btnLoadCfgFile;
        private System.Windows.Forms.Button btnConfigPage;
        private System.Windows.Forms.Button btnLoadCfGData;
        private System.Windows.Forms.Button btnLoadFile;
        private System.Windows.Forms.GroupBox groupBox5;
        private System.Windows.Forms.RichTextBox rtbLog;
        private System.Windows.Forms.GroupBox groupBox25;
        private System.Windows.Forms.Button btnErase;
        private System.Windows.Forms.Button btnReadImgInfo;
        private System.Windows.Forms.Button btnWriteData;
        private System.Windows.Forms.CheckBox cbVerifyRC;
        private System.Windows.Forms.CheckBox cbVerifyCfg;
        private System.Windows.Forms.ComboBox cmbOutPower;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.TextBox tbProgramCount;
        private System.Windows.Forms.Label label14;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.CheckBox cbEraseEE;
        private System.Windows.Forms.CheckBox cbRoll1;
        private System.Windows.Forms.CheckBox cbRoll2;
        private System.Windows.Forms.Label label17;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tpRc1Config;
        private System.Windows.Forms.TabPage tpRc2Config;
        private System.Windows.Forms.Button btnEraseAll;
        private System.Windows.Forms.Label lbChecksum;
        private System.Windows.Forms.CheckBox cbWriteMethod0;
        private System.Windows.Forms.CheckBox cbWriteMethod2;
        private System.Windows.Forms.CheckBox cbWriteMethod1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label lbConfigCRC;
        private System.Windows.Forms.Label lbWrCfgValue;
        private System.Windows.Forms.Label lbDataCRC;
        private System.Windows.Forms.TextBox tbStartValue_1_1;
        private System.Windows.Forms.TextBox tbStartValue_2_1;
        private System.Windows.Forms.Label lbCodeCRC;
        private System.Windows.Forms.CheckBox cbEraseCfg;
        private System.Windows.Forms.CheckBox cbModifyCfgFlow;
        private System.Windows.Forms.ComboBox cmbRC1Pos;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.ComboBox cmbRC2Pos;
        private System.Windows.Forms.Label label15;
        private DoubleBufferListView lvConfigDisp;
    }
}
