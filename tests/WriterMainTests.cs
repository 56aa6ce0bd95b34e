using System;
using System.Linq;
using System.Windows.Forms;
using TALDAREN.Writer;
using TALDAREN.Writer.DelegateSet;
using Xunit;

namespace TALDAREN.Tests
{
    /// <summary>W1: the main window hosts one borderless page per window named in system.info and shows the progress jobs raise.</summary>
    public class WriterMainTests
    {
        [Fact]
        public void MainWindowEmbedsTheUpgradeWindowAndShowsRaisedProgress()
        {
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            Global.ShowWinTypeList.Clear();
            Global.ShowWinTypeList.Add(WindowType.UpgradeWindow);
            using (var frm = new FrmMain())
            {
                TabPage page = frm.Controls.OfType<TabControl>().Single().TabPages.Cast<TabPage>().Single();
                var child = Assert.IsType<FrmUpgrade>(page.Controls[0]);
                Assert.False(child.TopLevel);
                Assert.Equal(FormBorderStyle.None, child.FormBorderStyle);
                Assert.Equal(DockStyle.Fill, child.Dock);

                DelegateCollection.OnUpdateProgressBar(40);
                Assert.Equal(40, frm.Controls.OfType<StatusStrip>().Single().Items.OfType<ToolStripProgressBar>().Single().Value);
            }
        }
    }
}
