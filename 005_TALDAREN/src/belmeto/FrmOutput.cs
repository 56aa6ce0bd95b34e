using System;
using System.Drawing;
using System.Windows.Forms;

namespace belmeto
{
    /// <summary>
    /// 输出窗口：烧写过程的日志（带时间，按颜色显示）
    /// </summary>
    public class FrmOutput : Form
    {
        private static FrmOutput _instance;
        private readonly RichTextBox rtbLog = new RichTextBox { Dock = DockStyle.Fill, ReadOnly = true, BackColor = Color.White };

        public FrmOutput()
        {
            this.Text = "输出";
            this.ClientSize = new Size(600, 200);
            this.Controls.Add(this.rtbLog);
            this.FormClosed += (s, e) => _instance = null;
        }

        public static FrmOutput Instance
        {
            get { return _instance ?? (_instance = new FrmOutput()); }
        }

        public void LogAppend(string text)
        {
            this.LogAppend(text, Color.Black);
        }

        public void LogAppend(string text, Color color)
        {
            if (this.rtbLog.InvokeRequired)
            {
                this.rtbLog.Invoke(new Action<string, Color>(this.LogAppend), text, color);
                return;
            }
            // 先设颜色再追加，颜色才作用于新文本
            this.rtbLog.SelectionStart = this.rtbLog.TextLength;
            this.rtbLog.SelectionColor = color;
            this.rtbLog.AppendText(string.Format("{0}: {1}\n", DateTime.Now, text));
            this.rtbLog.ScrollToCaret();
        }
    }
}
