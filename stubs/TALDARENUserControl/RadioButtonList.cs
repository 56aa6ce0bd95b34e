// Stand-in for the maker's control library TALDARENUserControl (not in the first commit).
// A column of RadioButtons built by DataBind from a DataTable; a row whose value is "1" starts checked.
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace TALDARENUserControl
{
    public class RadioButtonList : Panel
    {
        public class SelectedEventArgs : EventArgs { }

        public class ListItem
        {
            public string Text { get; set; }
            public string Value { get; set; }
        }

        public delegate void RadioSelectedHandler(object sender, SelectedEventArgs e);

        /// <summary>Raised when the user checks an item (not when the code sets it).</summary>
        public event RadioSelectedHandler RadioItemSeleted;

        private readonly List<RadioButton> _buttons = new List<RadioButton>();
        private readonly List<ListItem> _items = new List<ListItem>();
        private bool _silent;

        public object DataSource { get; set; }
        public string DisplayMember { get; set; }
        public string ValueMember { get; set; }

        public void DataBind()
        {
            Controls.Clear();
            _buttons.Clear();
            _items.Clear();
            DataTable table = DataSource as DataTable;
            if (table == null) return;
            int y = 0;
            _silent = true;
            foreach (DataRow row in table.Rows)
            {
                ListItem item = new ListItem { Text = Convert.ToString(row[DisplayMember]), Value = Convert.ToString(row[ValueMember]) };
                RadioButton rb = new RadioButton { Text = item.Text, AutoSize = true, Location = new Point(2, y), Checked = item.Value == "1" };
                rb.CheckedChanged += (s, e) =>
                {
                    if (rb.Checked && !_silent) RadioItemSeleted?.Invoke(this, new SelectedEventArgs());
                };
                y += rb.PreferredSize.Height;
                _items.Add(item);
                _buttons.Add(rb);
                Controls.Add(rb);
            }
            _silent = false;
        }

        public int SelectedIndex
        {
            get { return _buttons.FindIndex(b => b.Checked); }
            set { SetItemChecked(value, true); }
        }

        public ListItem SelectedItem
        {
            get { int i = SelectedIndex; return i < 0 ? null : _items[i]; }
        }

        public int PreferredHeight
        {
            get { int h = 0; foreach (RadioButton b in _buttons) h += b.PreferredSize.Height; return h + 2; }
        }

        public void SetItemChecked(int index, bool value)
        {
            if (index < 0 || index >= _buttons.Count) return;
            _silent = true;
            _buttons[index].Checked = value;
            _silent = false;
        }
    }
}
