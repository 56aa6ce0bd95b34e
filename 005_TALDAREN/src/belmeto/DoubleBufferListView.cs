/*
 * ListView that paints into an off-screen buffer and only during WM_PAINT, reducing flicker when
 * its rows are redrawn.
 */
namespace belmeto
{
    using System.Runtime.CompilerServices;
    using System.Windows.Forms;

    public class DoubleBufferListView : ListView
    {
        public DoubleBufferListView()
        {
            base.SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint, true);
            base.UpdateStyles();
        }
    }
}
