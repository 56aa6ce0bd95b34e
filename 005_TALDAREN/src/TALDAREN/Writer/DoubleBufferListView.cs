/*
 * Subclasses of the WinForms ListView and DataGridView whose constructors only switch on
 * double-buffered, all-in-WM_PAINT painting styles and apply them, which reduces flicker when the
 * controls redraw.
 */
using System.Windows.Forms;

namespace TALDAREN.Writer
{
    public class DoubleBufferListView : ListView
    {
        public DoubleBufferListView()
        {
            this.SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint, true);
            this.UpdateStyles();
        }

    }


    public class DoubleBufferDataGridView : DataGridView
    {
        public DoubleBufferDataGridView()
        {
            this.SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
            this.UpdateStyles();
        }

    }
}
