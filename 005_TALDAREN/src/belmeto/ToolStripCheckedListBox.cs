/*
 * Lets a ColorCodedCheckedListBox sit inside tool strips, menu strips and context menus, including
 * from the designer; CheckedListBoxControl returns the hosted control, or null if Control holds
 * another type.
 */
using System.ComponentModel;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace belmeto
{
    [ToolStripItemDesignerAvailability(ToolStripItemDesignerAvailability.ToolStrip | ToolStripItemDesignerAvailability.MenuStrip | ToolStripItemDesignerAvailability.ContextMenuStrip)]
    [DefaultProperty("Items")]
    public class ToolStripCheckedListBox : ToolStripControlHost
    {
        public ToolStripCheckedListBox()
            : base(new ColorCodedCheckedListBox())
        {
        }

        public ColorCodedCheckedListBox CheckedListBoxControl
        {
            get
            {
                return Control as ColorCodedCheckedListBox;
            }
        }
    }
}
