/*
 * Builds a labelled text field from child controls: a caption label at the top, a borderless
 * TextBox that does the actual editing, and a placeholder label laid over the box while it is
 * empty. The outer control never takes focus itself. It paints the rounded frame, and in password
 * mode a reveal icon at the right end. Layout places the box inside the frame geometry from
 * FrameRect and RevealRect, and the box's focus and text events feed the frame's focused border
 * and the placeholder's visibility. Mouse clicks on the frame always send focus to the inner box,
 * and a click on the icon switches between masked and plain text.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace connect_kiosk.Branding
{
    /// <summary>
    /// Floating caption above a frosted field. A plain TextBox sits inside the
    /// field, borderless, so tab order and text editing behave normally while
    /// the control draws its own chrome.
    /// </summary>
    internal class PrinovioTextField : Control
    {
        /// <summary>
        /// The real input; callers reach it through Input to focus it or attach key handlers.
        /// </summary>
        private readonly TextBox _box = new TextBox();
        private readonly Label _caption = new Label();
        private readonly Label _placeholder = new Label();
        /// <summary>
        /// Mirrors the inner box's focus, because the outer control is never focused itself; it
        /// drives the border colour.
        /// </summary>
        private bool _focused;
        private bool _revealHover;
        /// <summary>
        /// True while the password is shown in plain text; the box's password masking is then off.
        /// </summary>
        private bool _revealOn;

        public string Placeholder { get { return _placeholder.Text; } set { _placeholder.Text = value; } }

        public TextBox Input { get { return _box; } }

        public string Caption { get { return _caption.Text; } set { _caption.Text = value; } }

        public bool IsPassword
        {
            // While revealed the box shows its text, but the field is still a password field.
            get { return _box.UseSystemPasswordChar || _revealOn; }
            // Re-running layout here matters because password mode narrows the box to leave room
            // for the reveal icon.
            set { _box.UseSystemPasswordChar = value; PerformLayout(); Invalidate(); }
        }

        /// <summary>
        /// Reads and writes the inner box, so assigning Text raises its TextChanged and updates the
        /// placeholder.
        /// </summary>
        public override string Text { get { return _box.Text; } set { _box.Text = value; } }

        public PrinovioTextField()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer |
                     ControlStyles.ResizeRedraw | ControlStyles.UserPaint |
                     ControlStyles.SupportsTransparentBackColor, true);
            // The control itself is never focused; only the inner box is. Stop it
            // being a tab stop so focus doesn't fall onto the field chrome.
            SetStyle(ControlStyles.Selectable, false);
            TabStop = false;
            BackColor = Color.Transparent;
            Height = 74;

            _caption.AutoSize = true;
            _caption.BackColor = Color.Transparent;
            _caption.ForeColor = Theme.Muted;
            _caption.Font = Theme.Display(8.5f, FontStyle.Bold);
            _caption.Location = new Point(2, 0);
            Controls.Add(_caption);

            // The box is opaque, so the placeholder is a label over it while it is empty.
            _placeholder.BackColor = Theme.Field;
            _placeholder.ForeColor = Theme.Faint;
            _placeholder.Font = Theme.Body(11.5f);
            _placeholder.TextAlign = ContentAlignment.MiddleLeft;
            _placeholder.AutoEllipsis = true;
            _placeholder.UseMnemonic = false;
            _placeholder.Cursor = Cursors.IBeam;
            // The placeholder covers the box, so a click on it would otherwise never reach the
            // box; it forwards focus instead.
            _placeholder.MouseDown += (s, e) => _box.Focus();
            Controls.Add(_placeholder);

            _box.BorderStyle = BorderStyle.None;
            _box.BackColor = Theme.Field;
            _box.ForeColor = Theme.Text;
            _box.Font = Theme.Body(11.5f);
            _box.GotFocus += (s, e) => { _focused = true; Invalidate(); };
            _box.LostFocus += (s, e) => { _focused = false; Invalidate(); };
            // The placeholder is hidden as soon as the box holds any text and comes back when it
            // is emptied.
            _box.TextChanged += (s, e) => { _placeholder.Visible = _box.TextLength == 0; Invalidate(); };
            Controls.Add(_box);
        }

        private Rectangle FrameRect
        {
            // The frame starts 6 px below the caption and keeps one pixel back for the stroke;
            // with a 16 px caption and Height 74 it sits at y 22 and is 51 px tall.
            get { return new Rectangle(0, _caption.Height + 6, Width - 1, Height - (_caption.Height + 7)); }
        }

        private Rectangle RevealRect
        {
            get
            {
                Rectangle f = FrameRect;
                // A 42 px strip inside the right edge of the frame, kept 1 px clear of the border
                // at top and bottom.
                return new Rectangle(f.Right - 44, f.Y + 1, 42, f.Height - 2);
            }
        }

        protected override void OnLayout(LayoutEventArgs e)
        {
            base.OnLayout(e);
            Rectangle f = FrameRect;
            int pad = 14;
            // In password mode the right inset is the 42 px reveal strip instead of 14 px; for a
            // 388 px wide field the box gets 387 - 14 - 42 = 331 px.
            int rightInset = IsPassword ? RevealRect.Width : pad;
            // The box is centred vertically in the frame by its preferred height, moved 1 px down,
            // and never narrower than 10 px.
            _box.SetBounds(f.X + pad,
                           f.Y + (f.Height - _box.PreferredHeight) / 2 + 1,
                           System.Math.Max(10, f.Width - pad - rightInset),
                           _box.PreferredHeight);
            // Starts just right of the caret, so the caret still shows in the empty box.
            _placeholder.Bounds = new Rectangle(_box.Left + 3, f.Y + 2, _box.Width - 3, f.Height - 4);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            // Only the reveal strip is invalidated, and only when the hover state actually
            // changes, so ordinary mouse movement causes no repaint.
            bool hover = IsPassword && RevealRect.Contains(e.Location);
            if (hover != _revealHover)
            {
                _revealHover = hover;
                Invalidate(RevealRect);
            }
            Cursor = hover ? Cursors.Hand : Cursors.IBeam;
            base.OnMouseMove(e);
        }

        protected override void OnMouseLeave(System.EventArgs e)
        {
            _revealHover = false;
            Invalidate();
            base.OnMouseLeave(e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            // A click in the reveal strip toggles plain-text display and switches the box's
            // masking to match.
            if (IsPassword && RevealRect.Contains(e.Location))
            {
                _revealOn = !_revealOn;
                _box.UseSystemPasswordChar = !_revealOn;
                Invalidate();
            }
            // Any click on the chrome, the icon included, ends by focusing the inner box.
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
            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;

            Rectangle f = FrameRect;
            using (GraphicsPath path = Theme.RoundedRect(f, 12))
            {
                // The border becomes thicker and takes Brand2 while the inner box has focus.
                using (SolidBrush fill = new SolidBrush(Theme.Field))
                using (Pen border = new Pen(_focused ? Theme.Brand2 : Theme.Line, _focused ? 1.6f : 1f))
                {
                    g.FillPath(fill, path);
                    g.DrawPath(border, path);
                }
            }

            if (IsPassword)
                PaintRevealIcon(g, RevealRect);
        }

        private void PaintRevealIcon(Graphics g, Rectangle r)
        {
            // The icon is faint at rest and highlighted while the mouse is over the strip.
            Color c = _revealHover ? Theme.Brand2 : Theme.Faint;
            float cx = r.X + r.Width / 2f, cy = r.Y + r.Height / 2f;
            using (Pen pen = new Pen(c, 1.6f))
            {
                // Almond eye outline.
                RectangleF box = new RectangleF(cx - 9, cy - 5.5f, 18, 11);
                using (GraphicsPath eye = new GraphicsPath())
                {
                    // Two 140 degree arcs of an 18 by 11 box, one along the top and one along the
                    // bottom, joined into a closed almond shape.
                    eye.AddArc(box, 200, 140);
                    eye.AddArc(box, 20, 140);
                    eye.CloseFigure();
                    g.DrawPath(pen, eye);
                }
                g.DrawEllipse(pen, cx - 3, cy - 3, 6, 6);
                // The diagonal slash is drawn while the text is masked and removed when it is
                // revealed.
                if (!_revealOn)
                    g.DrawLine(pen, cx - 9, cy + 6, cx + 9, cy - 6);
            }
        }
    }
}
