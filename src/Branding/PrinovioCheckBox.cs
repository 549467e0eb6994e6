/*
 * Draws a check box whose box, tick, label and focus ring are all painted by the control itself.
 * Mouse clicks and a released Space key both flip Checked, whose setter is the single place that
 * requests a repaint and raises CheckedChanged. Hover, focus and text changes only request a
 * repaint, and OnPaint reads _checked, _hover and Focused to choose colours.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace connect_kiosk.Branding
{
    /// <summary>
    /// Custom check box drawn with the same frosted language as the rest of the
    /// screen.
    /// </summary>
    internal class PrinovioCheckBox : Control
    {
        /// <summary>
        /// Only the Checked setter writes this, so every change goes through its repaint and event.
        /// </summary>
        private bool _checked;
        /// <summary>
        /// Set on mouse enter and cleared on leave; it only affects colours in OnPaint.
        /// </summary>
        private bool _hover;

        /// <summary>
        /// Raised on user toggles and on programmatic assignment alike, but never when the value
        /// assigned equals the current one.
        /// </summary>
        public event EventHandler CheckedChanged;

        public bool Checked
        {
            get { return _checked; }
            set
            {
                // Assigning the same value returns here, so handlers never see a change that did
                // not happen.
                if (_checked == value) return;
                _checked = value;
                // The repaint is queued before handlers run, so a handler that reads the control
                // sees the new state already pending on screen.
                Invalidate();
                CheckedChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public PrinovioCheckBox()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer |
                     ControlStyles.ResizeRedraw | ControlStyles.UserPaint |
                     ControlStyles.SupportsTransparentBackColor, true);
            BackColor = Color.Transparent;
            ForeColor = Theme.Muted;
            Font = Theme.Body(9.5f);
            Cursor = Cursors.Hand;
            // With this height the 18 px box in OnPaint sits at y = (24 - 18) / 2 = 3.
            Height = 24;
            TabStop = true;
        }

        protected override void OnMouseEnter(EventArgs e) { _hover = true; Invalidate(); base.OnMouseEnter(e); }
        protected override void OnMouseLeave(EventArgs e) { _hover = false; Invalidate(); base.OnMouseLeave(e); }

        protected override void OnClick(EventArgs e)
        {
            // Goes through the setter, so a click also raises CheckedChanged before the base Click
            // event.
            Checked = !Checked;
            base.OnClick(e);
        }

        protected override void OnTextChanged(EventArgs e) { Invalidate(); base.OnTextChanged(e); }
        protected override void OnGotFocus(EventArgs e) { Invalidate(); base.OnGotFocus(e); }
        protected override void OnLostFocus(EventArgs e) { Invalidate(); base.OnLostFocus(e); }

        // Keyboard parity with a standard checkbox, which toggles on Space while
        // focused. A custom-painted control gets neither for free, so without
        // this the operator has no way to check it from the keyboard.
        protected override bool IsInputKey(Keys keyData)
        {
            if (keyData == Keys.Space)
                return true;
            return base.IsInputKey(keyData);
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            // Toggling on key up means holding Space flips the box once, not once per key repeat.
            if (e.KeyCode == Keys.Space)
            {
                Checked = !Checked;
                e.Handled = true;
            }
            base.OnKeyUp(e);
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            // The base background fill is not called, so BackColor is never painted;
            // Theme.PaintInherited draws the background instead.
            Theme.PaintInherited(e.Graphics, this);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;

            // The box is a fixed 18 by 18 square against the left edge, centred vertically
            // whatever the control's height.
            Rectangle box = new Rectangle(0, (Height - 18) / 2, 18, 18);
            using (GraphicsPath path = Theme.RoundedRect(box, 5))
            {
                if (_checked)
                {
                    // Checked state fills the box with the two brand colours running corner to
                    // corner, then draws a white tick from three points relative to the box.
                    using (LinearGradientBrush br = new LinearGradientBrush(box, Theme.Brand, Theme.Brand2, LinearGradientMode.ForwardDiagonal))
                        g.FillPath(br, path);
                    using (Pen tick = new Pen(Color.White, 2f) { StartCap = LineCap.Round, EndCap = LineCap.Round })
                        g.DrawLines(tick, new[]
                        {
                            new PointF(box.X + 4.5f, box.Y + 9f),
                            new PointF(box.X + 7.5f, box.Y + 12.5f),
                            new PointF(box.X + 13.5f, box.Y + 5.5f)
                        });
                }
                else
                {
                    // Unchecked state is a faint white wash, alpha 12, raised to 22 under the
                    // mouse, with the outline taking Brand2 on hover.
                    using (SolidBrush b = new SolidBrush(Color.FromArgb(_hover ? 22 : 12, 255, 255, 255)))
                    using (Pen p = new Pen(_hover ? Theme.Brand2 : Theme.Line))
                    {
                        g.FillPath(b, path);
                        g.DrawPath(p, path);
                    }
                }
            }

            // The label starts 9 px after the box, at x = 27, and takes the rest of the width;
            // long text is cut with an ellipsis.
            Rectangle label = new Rectangle(box.Right + 9, 0, Width - box.Right - 9, Height);
            // Hover or focus brightens the label to Theme.Text; otherwise it uses ForeColor, which
            // defaults to Theme.Muted.
            Theme.Draw(g, Text, Font, label, _hover || Focused ? Theme.Text : ForeColor, TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);

            if (Focused)
            {
                // The dotted focus ring surrounds the box 3 px out on each side with a larger
                // radius, so it wraps the box and leaves the label alone.
                using (Pen focus = new Pen(Theme.Brand2, 1.4f) { DashStyle = DashStyle.Dot })
                using (GraphicsPath gp = Theme.RoundedRect(Rectangle.Inflate(box, 3, 3), 7))
                    g.DrawPath(focus, gp);
            }
        }
    }
}
