/*
 * Confirmation dialog shown before downloading to the writer. On load it gathers the MCU name,
 * buzzer settings, CRC values and rolling-code settings from Global and shows them as read-only
 * labels; the only input is a write-count limit. The Download button carries DialogResult.OK and
 * the Cancel button DialogResult.Cancel, so the dialog closes with OK only after the count has
 * parsed and been stored in Global.WriterCount.
 */
namespace belmeto
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Runtime.CompilerServices;
    using System.Text;
    using System.Windows.Forms;
    using Writer;

    public class FrmDownload : Form
    {
        private IContainer components;
        private GroupBox groupBox2;
        private Button btnDownload;
        private Button button2;
        private Label lbeMcuname;
        private Label lbOkSoundEnable;
        private TextBox tbWriterNum;
        private GroupBox groupBox1;
        private GroupBox groupBox3;
        private Label lbCheckSum;
        private Label lbDataCRC;
        private Label lbConfigCRC;
        private Label lbCodeCRC;
        private GroupBox groupBox4;
        private Label lbRCAddrs;
        private Label lbRCPos;
        private Label lbRCByteLen;
        private Label lbRCEnable;
        private Label lbRCStep;
        private Label lbRCDatas;
        private Label lbFailSoundEnable;
        private Label label1;
        private Label label4;
        private Label label2;
        private Label label5;

        public FrmDownload()
        {
            this.InitializeComponent();
            base.StartPosition = FormStartPosition.CenterParent;
            base.AutoScaleMode = AutoScaleMode.Font;
        }

        /// <summary>
        /// The button's DialogResult is OK, so the dialog closes with OK only when parsing
        /// succeeds; otherwise it stays open.
        /// </summary>
        private void btnDownload_Click(object sender, EventArgs e)
        {
            // TryParse accepts only 0 through 4294967295, which is uint.MaxValue and also the
            // default text. Empty, negative or non-numeric input fails and leaves
            // Global.WriterCount unchanged.
            uint result = 0;
            if (uint.TryParse(this.tbWriterNum.Text, out result))
            {
                Global.WriterCount = result;
            }
            else
            {
                Global.ShowMessage("烧写次数限制数据格式不正确，请重新输入！");
                base.DialogResult = DialogResult.None;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void FrmDownload_Load(object sender, EventArgs e)
        {
            // GetAllCRC must run first, because the CRC and checksum values read below come from
            // Global after that call.
            Global.GetAllCRC();
            this.lbeMcuname.Text = Global.mcu.Name;
            this.lbOkSoundEnable.Text = Global.IsWriterOkSound ? "是" : "否";
            this.lbFailSoundEnable.Text = Global.IsWriterFailSound ? "是" : "否";
            this.lbCodeCRC.Text = string.Format("RomCRC = 0x{0:X4}", Global.CodeCrc16);
            this.lbConfigCRC.Text = string.Format("CfgCRC = 0x{0:X4}", Global.ConfigCrc16);
            this.lbDataCRC.Text = string.Format("DatCRC = 0x{0:X4}", Global.EECrc16);
            this.lbCheckSum.Text = string.Format("CfgSum = 0x{0:X4}", Global.checkSum);
            // When TarWriterType is 0, the checksum line is drawn in red.
            if (Global.TarWriterType == 0)
            {
                this.lbCheckSum.ForeColor = Color.Red;
            }
            this.lbRCEnable.Text = string.Format("滚码使能={0}", Global.mcu.RcodeDatas.Enable);
            // The byte length shows 0 whenever rolling code is disabled, whatever Length holds.
            if (Global.mcu.RcodeDatas.Enable)
            {
                this.lbRCByteLen.Text = string.Format("滚码字节数={0}", Global.mcu.RcodeDatas.Length);
            }
            else
            {
                this.lbRCByteLen.Text = string.Format("滚码字节数={0}", 0);
            }
            // A position of 0 selects the RCPosion0 text; any other value selects RCPosion1.
            this.lbRCPos.Text = string.Format("滚码位置={0}", (Global.mcu.RcodeDatas.Position == 0) ? WriterStrings.RCPosion0 : WriterStrings.RCPosion1);
            StringBuilder builder = new StringBuilder("滚码地址=");
            // Each address is printed as six hex digits and a space, so 0x1FF0 becomes "001FF0 ".
            foreach (int num in Global.mcu.RcodeDatas.Address)
            {
                builder.AppendFormat("{0:X6} ", num);
            }
            this.lbRCAddrs.Text = builder.ToString();
            // The builder is reused: Clear drops the address text before the data line is built.
            builder.Clear();
            builder.Append("滚码数据=");
            // Each data byte is printed as two hex digits and a space, so 0x0A becomes "0A ".
            foreach (byte num2 in Global.mcu.RcodeDatas.Datas)
            {
                builder.AppendFormat("{0:X2} ", num2);
            }
            this.lbRCDatas.Text = builder.ToString();
            this.lbRCStep.Text = string.Format("滚码步进值={0}", Global.mcu.RcodeDatas.Step);
        }

        /// <summary>
        /// Designer layout: one filling group box holds the configuration, CRC and rolling-code
        /// groups and the two buttons; the labels' initial texts are replaced on Load.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager manager = new ComponentResourceManager(typeof(FrmDownload));
            this.groupBox2 = new GroupBox();
            this.groupBox4 = new GroupBox();
            this.lbRCStep = new Label();
            this.lbRCDatas = new Label();
            this.lbRCAddrs = new Label();
            this.lbRCPos = new Label();
            this.lbRCByteLen = new Label();
            this.lbRCEnable = new Label();
            this.groupBox3 = new GroupBox();
            this.lbCheckSum = new Label();
            this.lbDataCRC = new Label();
            this.lbConfigCRC = new Label();
            this.lbCodeCRC = new Label();
            this.groupBox1 = new GroupBox();
            this.lbFailSoundEnable = new Label();
            this.tbWriterNum = new TextBox();
            this.lbOkSoundEnable = new Label();
            this.lbeMcuname = new Label();
            this.button2 = new Button();
            this.btnDownload = new Button();
            this.label4 = new Label();
            this.label1 = new Label();
            this.label5 = new Label();
            this.label2 = new Label();
            this.groupBox2.SuspendLayout();
            this.groupBox4.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.groupBox1.SuspendLayout();
            base.SuspendLayout();
            this.groupBox2.Controls.Add(this.groupBox4);
            this.groupBox2.Controls.Add(this.groupBox3);
            this.groupBox2.Controls.Add(this.groupBox1);
            this.groupBox2.Controls.Add(this.button2);
            this.groupBox2.Controls.Add(this.btnDownload);
            this.groupBox2.Dock = DockStyle.Fill;
            this.groupBox2.Location = new Point(0, 0);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new Size(502, 420);
            this.groupBox2.TabIndex = 4;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "下载信息确认";
            this.groupBox4.Controls.Add(this.lbRCStep);
            this.groupBox4.Controls.Add(this.lbRCDatas);
            this.groupBox4.Controls.Add(this.lbRCAddrs);
            this.groupBox4.Controls.Add(this.lbRCPos);
            this.groupBox4.Controls.Add(this.lbRCByteLen);
            this.groupBox4.Controls.Add(this.lbRCEnable);
            this.groupBox4.Location = new Point(12, 0xb5);
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.Size = new Size(0x1db, 0xb0);
            this.groupBox4.TabIndex = 0x11;
            this.groupBox4.TabStop = false;
            this.groupBox4.Text = "滚码配置";
            this.lbRCStep.AutoSize = true;
            this.lbRCStep.Location = new Point(15, 0x8a);
            this.lbRCStep.Name = "lbRCStep";
            this.lbRCStep.Size = new Size(0x47, 12);
            this.lbRCStep.TabIndex = 5;
            this.lbRCStep.Text = "滚码步进值=";
            this.lbRCDatas.AutoSize = true;
            this.lbRCDatas.Location = new Point(15, 0x67);
            this.lbRCDatas.Name = "lbRCDatas";
            this.lbRCDatas.Size = new Size(0x3b, 12);
            this.lbRCDatas.TabIndex = 4;
            this.lbRCDatas.Text = "滚码数据=";
            this.lbRCAddrs.AutoSize = true;
            this.lbRCAddrs.Location = new Point(15, 0x44);
            this.lbRCAddrs.Name = "lbRCAddrs";
            this.lbRCAddrs.Size = new Size(0x3b, 12);
            this.lbRCAddrs.TabIndex = 3;
            this.lbRCAddrs.Text = "滚码地址=";
            this.lbRCPos.AutoSize = true;
            this.lbRCPos.Location = new Point(0x129, 0x23);
            this.lbRCPos.Name = "lbRCPos";
            this.lbRCPos.Size = new Size(0x3b, 12);
            this.lbRCPos.TabIndex = 2;
            this.lbRCPos.Text = "滚码位置=";
            this.lbRCByteLen.AutoSize = true;
            this.lbRCByteLen.Location = new Point(0x9a, 0x23);
            this.lbRCByteLen.Name = "lbRCByteLen";
            this.lbRCByteLen.Size = new Size(0x47, 12);
            this.lbRCByteLen.TabIndex = 1;
            this.lbRCByteLen.Text = "滚码字节数=";
            this.lbRCEnable.AutoSize = true;
            this.lbRCEnable.Location = new Point(15, 0x23);
            this.lbRCEnable.Name = "lbRCEnable";
            this.lbRCEnable.Size = new Size(0x3b, 12);
            this.lbRCEnable.TabIndex = 0;
            this.lbRCEnable.Text = "滚码使能=";
            this.groupBox3.Controls.Add(this.lbCheckSum);
            this.groupBox3.Controls.Add(this.lbDataCRC);
            this.groupBox3.Controls.Add(this.lbConfigCRC);
            this.groupBox3.Controls.Add(this.lbCodeCRC);
            this.groupBox3.Location = new Point(0x110, 20);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new Size(0xd7, 0x8d);
            this.groupBox3.TabIndex = 0x10;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "CRC校验值";
            this.lbCheckSum.AutoSize = true;
            this.lbCheckSum.Location = new Point(20, 0x6c);
            this.lbCheckSum.Name = "lbCheckSum";
            this.lbCheckSum.Size = new Size(0x35, 12);
            this.lbCheckSum.TabIndex = 3;
            this.lbCheckSum.Text = "checksum";
            this.lbDataCRC.AutoSize = true;
            this.lbDataCRC.Location = new Point(20, 0x53);
            this.lbDataCRC.Name = "lbDataCRC";
            this.lbDataCRC.Size = new Size(0x2f, 12);
            this.lbDataCRC.TabIndex = 2;
            this.lbDataCRC.Text = "datacrc";
            this.lbConfigCRC.AutoSize = true;
            this.lbConfigCRC.Location = new Point(20, 0x38);
            this.lbConfigCRC.Name = "lbConfigCRC";
            this.lbConfigCRC.Size = new Size(0x3b, 12);
            this.lbConfigCRC.TabIndex = 1;
            this.lbConfigCRC.Text = "configcrc";
            this.lbCodeCRC.AutoSize = true;
            this.lbCodeCRC.Location = new Point(20, 30);
            this.lbCodeCRC.Name = "lbCodeCRC";
            this.lbCodeCRC.Size = new Size(0x2f, 12);
            this.lbCodeCRC.TabIndex = 0;
            this.lbCodeCRC.Text = "codecrc";
            this.groupBox1.Controls.Add(this.lbFailSoundEnable);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.label4);
            this.groupBox1.Controls.Add(this.tbWriterNum);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.lbOkSoundEnable);
            this.groupBox1.Controls.Add(this.lbeMcuname);
            this.groupBox1.Controls.Add(this.label5);
            this.groupBox1.Location = new Point(12, 20);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new Size(0xf7, 0x8d);
            this.groupBox1.TabIndex = 15;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "配置信息";
            this.lbFailSoundEnable.AutoSize = true;
            this.lbFailSoundEnable.Location = new Point(140, 0x51);
            this.lbFailSoundEnable.Name = "lbFailSoundEnable";
            this.lbFailSoundEnable.Size = new Size(0x11, 12);
            this.lbFailSoundEnable.TabIndex = 0x10;
            this.lbFailSoundEnable.Text = "是";
            this.tbWriterNum.Location = new Point(140, 0x69);
            this.tbWriterNum.Name = "tbWriterNum";
            this.tbWriterNum.Size = new Size(0x5d, 0x15);
            this.tbWriterNum.TabIndex = 14;
            this.tbWriterNum.Text = "4294967295";
            this.lbOkSoundEnable.AutoSize = true;
            this.lbOkSoundEnable.Font = new Font("SimSun", 12f, FontStyle.Regular, GraphicsUnit.Pixel, 134);
            this.lbOkSoundEnable.Location = new Point(140, 0x38);
            this.lbOkSoundEnable.Name = "lbOkSoundEnable";
            this.lbOkSoundEnable.Size = new Size(0x11, 12);
            this.lbOkSoundEnable.TabIndex = 13;
            this.lbOkSoundEnable.Text = "是";
            this.lbeMcuname.AutoSize = true;
            this.lbeMcuname.Font = new Font("SimSun", 12f, FontStyle.Regular, GraphicsUnit.Pixel, 134);
            this.lbeMcuname.Location = new Point(140, 0x1c);
            this.lbeMcuname.Name = "lbeMcuname";
            this.lbeMcuname.Size = new Size(0x3b, 12);
            this.lbeMcuname.TabIndex = 7;
            this.lbeMcuname.Text = "TALDAREN89F628";
            this.button2.DialogResult = DialogResult.Cancel;
            this.button2.Location = new Point(0x19c, 0x178);
            this.button2.Name = "button2";
            this.button2.Size = new Size(0x4b, 0x17);
            this.button2.TabIndex = 6;
            this.button2.Text = "取消";
            this.button2.UseVisualStyleBackColor = true;
            this.btnDownload.DialogResult = DialogResult.OK;
            this.btnDownload.Location = new Point(0x12f, 0x178);
            this.btnDownload.Name = "btnDownload";
            this.btnDownload.Size = new Size(0x4b, 0x17);
            this.btnDownload.TabIndex = 5;
            this.btnDownload.Text = "下载";
            this.btnDownload.UseVisualStyleBackColor = true;
            this.btnDownload.Click += new EventHandler(this.btnDownload_Click);
            this.label4.AutoSize = true;
            this.label4.Location = new Point(0x33, 110);
            this.label4.Name = "label4";
            this.label4.Size = new Size(0x59, 12);
            this.label4.TabIndex = 10;
            this.label4.Text = "烧写次数限制：";
            this.label4.TextAlign = ContentAlignment.BottomCenter;
            this.label1.AutoSize = true;
            this.label1.Location = new Point(15, 0x52);
            this.label1.Name = "label1";
            this.label1.Size = new Size(0x7d, 12);
            this.label1.TabIndex = 15;
            this.label1.Text = "烧写失败蜂鸣器使能：";
            this.label1.TextAlign = ContentAlignment.BottomCenter;
            this.label5.AutoSize = true;
            this.label5.Font = new Font("SimSun", 12f, FontStyle.Regular, GraphicsUnit.Pixel, 134);
            this.label5.Location = new Point(15, 0x37);
            this.label5.Name = "label5";
            this.label5.Size = new Size(0x7d, 12);
            this.label5.TabIndex = 12;
            this.label5.Text = "烧写成功蜂鸣器使能：";
            this.label5.TextAlign = ContentAlignment.BottomCenter;
            this.label2.AutoSize = true;
            this.label2.Font = new Font("SimSun", 12f, FontStyle.Regular, GraphicsUnit.Pixel, 134);
            this.label2.Location = new Point(0x4b, 0x1c);
            this.label2.Name = "label2";
            this.label2.Size = new Size(0x41, 12);
            this.label2.TabIndex = 0;
            this.label2.Text = "芯片型号：";
            this.label2.TextAlign = ContentAlignment.BottomCenter;
            base.AutoScaleDimensions = new SizeF(6f, 12f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.ClientSize = new Size(0x1f6, 420);
            base.Controls.Add(this.groupBox2);
            base.Icon = (Icon) manager.GetObject("$this.Icon");
            base.MaximizeBox = false;
            base.MinimizeBox = false;
            base.Name = "FrmDownload";
            this.Text = "下载程序到烧写器";
            base.Load += new EventHandler(this.FrmDownload_Load);
            this.groupBox2.ResumeLayout(false);
            this.groupBox4.ResumeLayout(false);
            this.groupBox4.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            base.ResumeLayout(false);
        }
    }
}
