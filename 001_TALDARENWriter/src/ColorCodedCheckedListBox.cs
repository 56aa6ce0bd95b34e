/*
 * Redraws every item with black text on the control's own background, passing on only the focus
 * flag, so selected items are drawn without the selection highlight.
 */
using System.Windows.Forms;
using System.Drawing;
namespace TALDAREN.Writer
{
    public class ColorCodedCheckedListBox : CheckedListBox
    {
        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            DrawItemEventArgs args = new DrawItemEventArgs(e.Graphics, e.Font, new Rectangle(e.Bounds.Location, e.Bounds.Size), e.Index, ((e.State & DrawItemState.Focus) == DrawItemState.Focus) ? DrawItemState.Focus : DrawItemState.None, Color.Black, this.BackColor); 
            base.OnDrawItem(args);
        }
    }
}
