// Stand-in for the maker's hex-view control library TALDAREN.Forms (not in the first commit).
// A hex view/editor: address column, column header, 8- or 16-bit cells, string view, caret,
// selection, overwrite typing of hex digits, marked cells and a Copy/Cut/Paste/Select all menu.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace TALDAREN.Forms
{
    /// <summary>Texts of the built-in context menu.</summary>
    public class BuiltInContextMenu
    {
        public string CopyMenuItemText { get; set; } = "Copy";
        public string CutMenuItemText { get; set; } = "Cut";
        public string PasteMenuItemText { get; set; } = "Paste";
        public string SelectAllMenuItemText { get; set; } = "Select all";
    }

    public class HexBox : Control
    {
        private const TextFormatFlags TF = TextFormatFlags.NoPadding | TextFormatFlags.NoPrefix;
        private readonly VScrollBar _vsb = new VScrollBar();
        private readonly ContextMenuStrip _menu = new ContextMenuStrip();
        private DynamicByteProvider _provider;
        private BitNumPerData _bitNum = BitNumPerData.Bit8;
        private int _bytesPerLine = 16, _dw, _lh;
        private bool _fixed, _lineInfo, _columnInfo, _stringView, _vsbVisible;
        private List<long> _marks = new List<long>();
        private HashSet<long> _markSet = new HashSet<long>();
        private long _pos, _selStart, _selLen, _anchor = -1, _top, _line, _col;
        private int _nib; // hex digit of the caret cell being typed, 0 = most significant

        public event EventHandler ByteProviderByteChanged, CurrentLineChanged, CurrentPositionInLineChanged;

        public HexBox()
        {
            MeasureFont();
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint |
                     ControlStyles.ResizeRedraw | ControlStyles.Selectable, true);
            BackColor = Color.White;
            Cursor = Cursors.IBeam;
            _vsb.Dock = DockStyle.Right;
            _vsb.Visible = false;
            _vsb.Scroll += (s, e) => { _top = e.NewValue; Invalidate(); };
            Controls.Add(_vsb);
            BuiltInContextMenu = new BuiltInContextMenu();
            ToolStripItem copy = _menu.Items.Add("", null, (s, e) => Copy()), cut = _menu.Items.Add("", null, (s, e) => Cut()),
                paste = _menu.Items.Add("", null, (s, e) => Paste()), all = _menu.Items.Add("", null, (s, e) => SelectAll());
            _menu.Opening += (s, e) =>
            {
                copy.Text = BuiltInContextMenu.CopyMenuItemText; cut.Text = BuiltInContextMenu.CutMenuItemText;
                paste.Text = BuiltInContextMenu.PasteMenuItemText; all.Text = BuiltInContextMenu.SelectAllMenuItemText;
                copy.Enabled = _selLen > 0; cut.Enabled = _selLen > 0 && !ReadOnly;
                paste.Enabled = _provider != null && !ReadOnly; all.Enabled = _provider != null;
            };
            ContextMenuStrip = _menu;
        }

        public BuiltInContextMenu BuiltInContextMenu { get; private set; }
        public bool ReadOnly { get; set; }
        public Color InfoForeColor { get; set; } = Color.Gray;
        public Color SelectionBackColor { get; set; } = Color.Blue;
        public Color ShadowSelectionColor { get; set; } = Color.FromArgb(100, 60, 188, 255);
        public long CurrentLine { get { return _line; } }
        public long CurrentPositionInLine { get { return _col; } }

        public DynamicByteProvider ByteProvider
        {
            get { return _provider; }
            set { _provider = value; _pos = _selStart = _selLen = _top = _nib = 0; _anchor = -1; Relayout(); }
        }

        public BitNumPerData BitNumPerData
        {
            get { return _bitNum; }
            set { _bitNum = value; MoveCaret(_pos, false); }
        }

        /// <summary>Fixed: the set width (rounded to whole cells); otherwise as many cells as fit.</summary>
        public int BytesPerLine
        {
            get
            {
                int u = Unit;
                if (_fixed) return Math.Max(u, _bytesPerLine / u * u);
                int avail = ClientSize.Width - (_vsbVisible ? _vsb.Width : 0) - HexX - (_stringView ? _dw : 0);
                return Math.Max(1, avail / (CellWidth + (_stringView ? u * _dw : 0))) * u;
            }
            set { _bytesPerLine = Math.Max(1, value); MoveCaret(_pos, false); }
        }

        public bool UseFixedBytesPerLine { get { return _fixed; } set { _fixed = value; Relayout(); } }
        public bool LineInfoVisible { get { return _lineInfo; } set { _lineInfo = value; Relayout(); } }
        public bool ColumnInfoVisible { get { return _columnInfo; } set { _columnInfo = value; Relayout(); } }
        public bool StringViewVisible { get { return _stringView; } set { _stringView = value; Relayout(); } }
        public bool VScrollBarVisible { get { return _vsbVisible; } set { _vsbVisible = value; Relayout(); } }

        /// <summary>Data (cell) positions drawn in red, e.g. the addresses a verify found different.</summary>
        public List<long> MarkDataPoses
        {
            get { return _marks; }
            set { _marks = value ?? new List<long>(); _markSet = new HashSet<long>(_marks); Invalidate(); }
        }

        private int Unit { get { return _bitNum > BitNumPerData.Bit8 ? 2 : 1; } }
        private long Length { get { return _provider == null || _provider.Bytes == null ? 0 : _provider.Length; } }
        private int HexX { get { return 4 + (_lineInfo ? 10 * _dw : 0); } }
        private int CellWidth { get { return (2 * Unit + 1) * _dw; } }
        private int StrX { get { return HexX + BytesPerLine / Unit * CellWidth + _dw; } }
        private int TopY { get { return _columnInfo ? _lh + 4 : 2; } }
        private long VisibleLines { get { return Math.Max(1, (ClientSize.Height - TopY) / _lh); } }
        private long LineCount { get { return (Length + BytesPerLine - 1) / BytesPerLine; } }

        private void MeasureFont()
        {
            _dw = TextRenderer.MeasureText("0123456789ABCDEF", Font, Size.Empty, TF).Width / 16 + 1;
            _lh = Font.Height + 2;
        }

        private void Relayout()
        {
            long vis = VisibleLines, max = Math.Max(0, LineCount - vis);
            _top = Math.Max(0, Math.Min(_top, max));
            _vsb.Visible = _vsbVisible;
            _vsb.Maximum = (int)Math.Max(0, LineCount - 1);
            _vsb.LargeChange = (int)vis;
            _vsb.Value = (int)_top;
            _vsb.Enabled = max > 0;
            long bpl = BytesPerLine, line = _provider == null ? 0 : _pos / bpl + 1, col = _provider == null ? 0 : _pos % bpl + 1;
            if (line != _line) { _line = line; CurrentLineChanged?.Invoke(this, EventArgs.Empty); }
            if (col != _col) { _col = col; CurrentPositionInLineChanged?.Invoke(this, EventArgs.Empty); }
            Invalidate();
        }

        /// <summary>Puts the caret on the cell holding pos; extend grows the selection from the anchor.</summary>
        private void MoveCaret(long pos, bool extend)
        {
            long len = Length;
            int u = Unit;
            pos = len == 0 ? 0 : Math.Max(0, Math.Min(pos, len - 1));
            pos -= pos % u;
            if (extend)
            {
                if (_anchor < 0) _anchor = _pos;
                _selStart = Math.Min(_anchor, pos);
                _selLen = Math.Min(Math.Max(_anchor, pos) + u, len) - _selStart;
            }
            else { _anchor = -1; _selStart = pos; _selLen = 0; }
            _pos = pos;
            _nib = 0;
            long line = pos / BytesPerLine;
            if (line < _top) _top = line;
            else if (line >= _top + VisibleLines) _top = line - VisibleLines + 1;
            Relayout();
        }

        private string CellText(long p)
        {
            int v = _provider.ReadByte(p);
            if (Unit == 1) return v.ToString("X2");
            if (p + 1 < Length) v |= _provider.ReadByte(p + 1) << 8; // low byte first: 34 12 shows 1234
            return (_bitNum == BitNumPerData.Bit14 ? v & 0x3FFF : v).ToString("X4");
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics g = e.Graphics;
            int u = Unit, bpl = BytesPerLine, cells = bpl / u, cw = CellWidth, hx = HexX, sx = StrX, ty = TopY;
            if (_columnInfo)
                for (int c = 0; c < cells; c++)
                    TextRenderer.DrawText(g, (c * u).ToString("X2"), Font, new Point(hx + c * cw, 2), InfoForeColor, TF);
            long len = Length;
            if (len == 0) return;
            using (Brush hexSel = new SolidBrush(SelectionBackColor), strSel = new SolidBrush(ShadowSelectionColor), caret = new SolidBrush(ForeColor))
            {
                for (long l = 0; l <= VisibleLines; l++)
                {
                    long start = (_top + l) * bpl;
                    if (start >= len) break;
                    int y = ty + (int)l * _lh;
                    if (_lineInfo) TextRenderer.DrawText(g, start.ToString("X8"), Font, new Point(4, y), InfoForeColor, TF);
                    for (int c = 0; c < cells && start + c * u < len; c++)
                    {
                        long p = start + c * u;
                        int x = hx + c * cw;
                        bool sel = _selLen > 0 && p + u > _selStart && p < _selStart + _selLen;
                        Color fore = _markSet.Contains(p / u) ? Color.Red : ForeColor;
                        if (sel) g.FillRectangle(hexSel, x - _dw / 2, y, cw, _lh);
                        TextRenderer.DrawText(g, CellText(p), Font, new Point(x, y), fore, TF);
                        if (p == _pos && Focused) g.FillRectangle(caret, x + _nib * _dw, y + _lh - 2, _dw, 2);
                        for (int b = 0; _stringView && b < u && p + b < len; b++)
                        {
                            byte v = _provider.ReadByte(p + b);
                            int xs = sx + (c * u + b) * _dw;
                            if (sel) g.FillRectangle(strSel, xs, y, _dw, _lh);
                            TextRenderer.DrawText(g, v >= 0x20 && v < 0x7F ? ((char)v).ToString() : ".", Font, new Point(xs, y), fore, TF);
                        }
                    }
                }
            }
        }

        private long PosAt(Point pt)
        {
            int u = Unit, bpl = BytesPerLine;
            long line = _top + Math.Max(0, pt.Y - TopY) / _lh;
            int c = _stringView && pt.X >= StrX ? (pt.X - StrX) / _dw / u : Math.Max(0, pt.X - HexX + _dw / 2) / CellWidth;
            return line * bpl + Math.Min(c, bpl / u - 1) * u;
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            Focus();
            if (e.Button != MouseButtons.Left || _provider == null) return;
            bool shift = (ModifierKeys & Keys.Shift) != 0;
            MoveCaret(PosAt(e.Location), shift);
            if (!shift) _anchor = _pos;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (e.Button == MouseButtons.Left && _provider != null && _anchor >= 0) MoveCaret(PosAt(e.Location), true);
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            _top -= e.Delta / 120 * 3;
            Relayout();
        }

        protected override bool IsInputKey(Keys keyData)
        {
            switch (keyData & Keys.KeyCode)
            {
                case Keys.Left: case Keys.Right: case Keys.Up: case Keys.Down:
                case Keys.PageUp: case Keys.PageDown: case Keys.Home: case Keys.End: return true;
            }
            return base.IsInputKey(keyData);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (_provider == null) return;
            int u = Unit;
            long bpl = BytesPerLine, page = VisibleLines * bpl, home = _pos - _pos % bpl;
            bool s = e.Shift;
            switch (e.Control ? e.KeyCode | Keys.Control : e.KeyCode)
            {
                case Keys.Control | Keys.C: Copy(); break;
                case Keys.Control | Keys.X: Cut(); break;
                case Keys.Control | Keys.V: Paste(); break;
                case Keys.Control | Keys.A: SelectAll(); break;
                case Keys.Control | Keys.Home: MoveCaret(0, s); break;
                case Keys.Control | Keys.End: MoveCaret(Length - 1, s); break;
                case Keys.Left: MoveCaret(_pos - u, s); break;
                case Keys.Right: MoveCaret(_pos + u, s); break;
                case Keys.Up: if (_pos >= bpl) MoveCaret(_pos - bpl, s); break;
                case Keys.Down: if (_pos + bpl < Length) MoveCaret(_pos + bpl, s); break;
                case Keys.PageUp: MoveCaret(_pos - page, s); break;
                case Keys.PageDown: MoveCaret(_pos + page, s); break;
                case Keys.Home: MoveCaret(home, s); break;
                case Keys.End: MoveCaret(home + bpl - 1, s); break;
                default: return;
            }
            e.Handled = true;
        }

        /// <summary>A hex digit overwrites the caret digit of the cell, then the caret moves on.</summary>
        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            base.OnKeyPress(e);
            if (!Uri.IsHexDigit(e.KeyChar) || ReadOnly || Length == 0) return;
            int digits = 2 * Unit, shift = 4 * (digits - 1 - _nib), bit = shift % 8;
            long b = _pos + shift / 8; // the later byte of a 16-bit cell holds its high digits
            if (b < Length)
            {
                int v = (_provider.ReadByte(b) & ~(0xF << bit)) | (Convert.ToInt32(e.KeyChar.ToString(), 16) << bit);
                if (_bitNum == BitNumPerData.Bit14 && b > _pos) v &= 0x3F;
                _provider.WriteByte(b, (byte)v);
                ByteProviderByteChanged?.Invoke(this, EventArgs.Empty);
            }
            e.Handled = true;
            if (++_nib >= digits) MoveCaret(_pos + Unit, false);
            else Invalidate();
        }

        private void Copy()
        {
            if (_provider == null || _selLen == 0) return;
            StringBuilder sb = new StringBuilder();
            for (long i = 0; i < _selLen; i++) sb.Append(_provider.ReadByte(_selStart + i).ToString("X2")).Append(i + 1 < _selLen ? " " : "");
            Clipboard.SetText(sb.ToString());
        }

        /// <summary>Copies, then blanks the bytes to FF (erased memory): the data keeps the chip's length.</summary>
        private void Cut()
        {
            if (ReadOnly || _provider == null || _selLen == 0) return;
            Copy();
            for (long i = 0; i < _selLen; i++) _provider.WriteByte(_selStart + i, 0xFF);
            ByteProviderByteChanged?.Invoke(this, EventArgs.Empty);
            Invalidate();
        }

        /// <summary>Overwrites from the selection start (or the caret) with the hex digits on the clipboard.</summary>
        private void Paste()
        {
            if (ReadOnly || _provider == null || !Clipboard.ContainsText()) return;
            StringBuilder hex = new StringBuilder();
            foreach (char ch in Clipboard.GetText()) if (Uri.IsHexDigit(ch)) hex.Append(ch);
            long p = _selLen > 0 ? _selStart : _pos;
            for (int i = 0; i + 1 < hex.Length && p < Length; i += 2, p++)
                _provider.WriteByte(p, Convert.ToByte(hex.ToString(i, 2), 16));
            ByteProviderByteChanged?.Invoke(this, EventArgs.Empty);
            Invalidate();
        }

        private void SelectAll()
        {
            if (_provider == null) return;
            _selStart = 0;
            _selLen = Length;
            Invalidate();
        }

        protected override void OnFontChanged(EventArgs e) { base.OnFontChanged(e); MeasureFont(); Relayout(); }
        protected override void OnResize(EventArgs e) { base.OnResize(e); Relayout(); }
        protected override void OnGotFocus(EventArgs e) { base.OnGotFocus(e); Invalidate(); }
        protected override void OnLostFocus(EventArgs e) { base.OnLostFocus(e); Invalidate(); }
    }
}
