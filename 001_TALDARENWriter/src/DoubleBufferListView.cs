/*
 * A ListView that turns on double buffering and full painting inside WM_PAINT when constructed, so
 * redraws flicker less.
 */
using System.Windows.Forms;

namespace TALDAREN.Writer
{
    public class DoubleBufferListView : ListView
    {
        public DoubleBufferListView()
        {
            this.SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.DoubleBuffer, true);
            this.UpdateStyles();
        }
    }
}
