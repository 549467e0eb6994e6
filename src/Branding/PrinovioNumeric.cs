/*
 * Keeps an integer inside Minimum and Maximum, edited through an inner borderless TextBox. Typing,
 * the step arrows, the wheel and the Up and Down keys all end in Commit, which clamps and raises
 * ValueChanged only when the stored number actually changes. The Value setter rewrites the box
 * text, and losing focus does the same, so the text shows the clamped number once editing ends.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace connect_kiosk.Branding
{
    /// <summary>
    /// A whole number in a frosted field, typed or stepped with the arrows, the wheel or the
    /// Up and Down keys, and always kept within its bounds. The caller shows the Suffix.
    /// </summary>
    internal class PrinovioNumeric : Control
    {
        private const int StepWidth = 34;

        private readonly TextBox _box = new TextBox();
        private int _minimum;
        private int _maximum = 100;
        private int _value;
        private bool _focused;

        public event EventHandler ValueChanged;

        public string Suffix { get; set; }

        public int Minimum
        {
            get { return _minimum; }
            // Raising Minimum past Maximum drags Maximum up with it, and reassigning Value
            // re-clamps the current number, which can raise ValueChanged; with the value at 5,
            // setting Minimum to 10 moves it to 10.
            set { _minimum = value; if (_maximum < value) _maximum = value; Value = _value; }
        }

        public int Maximum
        {
            get { return _maximum; }
            set { _maximum = value; if (_minimum > value) _minimum = value; Value = _value; }
        }

        public int Value
        {
            get { return _value; }
            set
            {
                Commit(value);
                // Writing the text fires TextChanged, which parses it and commits the same number
                // again; Commit sees no change and returns, so ValueChanged fires at most once.
                _box.Text = _value.ToString();
            }
        }

        public PrinovioNumeric()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer |
                     ControlStyles.ResizeRedraw | ControlStyles.UserPaint |
                     ControlStyles.SupportsTransparentBackColor, true);
            SetStyle(ControlStyles.Selectable, false);
            TabStop = false;
            BackColor = Color.Transparent;
            Size = new Size(160, 42);

            _box.BorderStyle = BorderStyle.None;
            _box.BackColor = Theme.Field;
            _box.ForeColor = Theme.Text;
            _box.Font = Theme.Body(11f);
            _box.Text = "0";
            _box.GotFocus += (s, e) => { _focused = true; Invalidate(); };
            _box.LostFocus += (s, e) => { _focused = false; _box.Text = _value.ToString(); Invalidate(); };

            // A number counts as soon as it is typed, so pressing Save straight after still keeps it.
            _box.TextChanged += (s, e) =>
            {
                int typed;
                // Text that doesn't parse, such as an empty box or a lone minus, leaves the value
                // as it was; an out-of-range number is clamped in _value while the box keeps
                // showing what was typed until focus leaves.
                if (int.TryParse(_box.Text, out typed))
                    Commit(typed);
            };
            _box.KeyDown += (s, e) =>
            {
                // One step per key press; SuppressKeyPress stops the key from going on to the box.
                if (e.KeyCode == Keys.Up) { Value = _value + 1; e.SuppressKeyPress = true; }
                else if (e.KeyCode == Keys.Down) { Value = _value - 1; e.SuppressKeyPress = true; }
            };
            // Each wheel event steps by exactly one whatever its delta, since only the sign is
            // used.
            _box.MouseWheel += (s, e) => Value = _value + Math.Sign(e.Delta);
            Controls.Add(_box);
        }

        private void Commit(int value)
        {
            // With bounds 0 and 3600, Commit(5000) stores 3600; a result equal to the current
            // value returns early without an event.
            int clamped = Math.Max(_minimum, Math.Min(_maximum, value));
            if (clamped == _value)
                return;
            _value = clamped;
            ValueChanged?.Invoke(this, EventArgs.Empty);
        }

        private Rectangle UpRect
        {
            // The step column is the right-hand 34 pixels split into halves; at height 42 Up
            // covers y 1 to 20 and Down y 21 to 40.
            get { return new Rectangle(Width - StepWidth - 1, 1, StepWidth, Height / 2 - 1); }
        }

        private Rectangle DownRect
        {
            get { return new Rectangle(Width - StepWidth - 1, Height / 2, StepWidth, Height / 2 - 1); }
        }

        protected override void OnLayout(LayoutEventArgs e)
        {
            base.OnLayout(e);
            _box.SetBounds(12, (Height - _box.PreferredHeight) / 2 + 1, Math.Max(10, Width - StepWidth - 20), _box.PreferredHeight);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            // A click anywhere on the frame moves focus to the box, and one in either half of the
            // step column also steps by one.
            if (UpRect.Contains(e.Location)) Value = _value + 1;
            else if (DownRect.Contains(e.Location)) Value = _value - 1;
            _box.Focus();
            base.OnMouseDown(e);
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            Theme.PaintInherited(e.Graphics, this);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;

            Rectangle r = new Rectangle(0, 0, Width - 1, Height - 1);
            using (GraphicsPath path = Theme.RoundedRect(r, 10))
            using (var fill = new SolidBrush(Theme.Field))
            using (var edge = new Pen(_focused ? Theme.Brand2 : Theme.Line, _focused ? 1.6f : 1f))
            {
                g.FillPath(fill, path);
                g.DrawPath(edge, path);
            }

            using (var rule = new Pen(Theme.LineSoft))
                g.DrawLine(rule, UpRect.X, 6, UpRect.X, Height - 6);
            using (var arrow = new SolidBrush(Theme.Muted))
            {
                int cx = UpRect.X + StepWidth / 2;
                int up = UpRect.Y + UpRect.Height / 2 + 2, down = DownRect.Y + DownRect.Height / 2 - 2;
                g.FillPolygon(arrow, new[] { new Point(cx - 5, up + 2), new Point(cx + 5, up + 2), new Point(cx, up - 4) });
                g.FillPolygon(arrow, new[] { new Point(cx - 5, down - 2), new Point(cx + 5, down - 2), new Point(cx, down + 4) });
            }
        }
    }
}
