/*
 * Shows a borderless splash window as a single shared instance. `ShowStartupPage` creates the form
 * on first use and shows it. Construction scales a resource image to fit a 480x360 box and uses it
 * as the background. It then paints the startup message near the bottom edge of that image.
 */
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace WriterPro
{
    public class StartupPage : System.Windows.Forms.Form
    {
        /// <summary>
        /// Shared between calls. Because the setter is public, setting it to null makes the next
        /// `ShowStartupPage` build a new form.
        /// </summary>
        private static StartupPage instance;
        private System.ComponentModel.IContainer components;

        public StartupPage()
        {
            this.InitializeComponent();
            this.Draw();
        }

        public static StartupPage Instance
        {
            get { return StartupPage.instance; }
            set { StartupPage.instance = value; }
        }

        public static void ShowStartupPage()
        {
            if (StartupPage.instance == null)
            {
                StartupPage.instance = new StartupPage();
            }

            StartupPage.instance.Show();
        }

        protected void Draw()
        {
            // The form is made 20 pixels narrower than the image, so the right strip of the
            // background lies outside the client area.
            Image img = resizeImage(WriterPro.Properties.Resources.startpage, new Size(480, 360));
            this.ClientSize = new Size(img.Size.Width - 20, img.Size.Height);
            this.BackgroundImage = img;

            using (Font font = new Font("Sans Serif", 10, FontStyle.Bold))
            {
                // The text is drawn into the same bitmap already assigned as the background, 32
                // pixels above the bottom of the client area.
                using (Graphics gfx = Graphics.FromImage(img))
                {
                    gfx.DrawString(WriterProStrings.StartupMessage, font, SystemBrushes.ControlText, 12, ClientSize.Height - 32);
                }
            }
        }

        private static Image resizeImage(Image imgToResize, Size size)
        {
            int sourceWidth = imgToResize.Width;
            int sourceHeight = imgToResize.Height;

            float nPercent = 0;
            float nPercentW = 0;
            float nPercentH = 0;

            nPercentW = ((float) size.Width / (float) sourceWidth);
            nPercentH = ((float) size.Height / (float) sourceHeight);
            // The smaller ratio is used so that both sides fit inside the box while keeping the
            // aspect ratio. For example, 1000x500 gives ratios of 0.48 and 0.72, so it becomes
            // 480x240.
            if (nPercentH < nPercentW)
            {
                nPercent = nPercentH;
            }
            else
            {
                nPercent = nPercentW;
            }

            // The casts truncate, so each result can fall up to one pixel short of the box.
            int destWidth = (int) (sourceWidth*nPercent);
            int destHeight = (int) (sourceHeight*nPercent);

            Bitmap b = new Bitmap(destWidth, destHeight);
            Graphics g = Graphics.FromImage(b);
            g.InterpolationMode = InterpolationMode.HighQualityBicubic;
            g.DrawImage(imgToResize, 0, 0, destWidth, destHeight);
            // Dispose of the Graphics object.
            g.Dispose();
            return b;
        }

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof (StartupPage));
            this.SuspendLayout();
            // 
            // StartupPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(380, 261);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon) (resources.GetObject("$this.Icon")));
            this.Name = "StartupPage";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "StartupPage";
            this.ResumeLayout(false);
        }
    }
}
