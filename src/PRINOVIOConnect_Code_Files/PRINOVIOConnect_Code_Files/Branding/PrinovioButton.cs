/*
 * Draws a rounded pill button in three looks set by Kind: Primary uses a brand gradient, and the
 * other kinds use a translucent white fill with an outline. Mouse presses and the Space or Enter
 * keys set a pressed flag that OnPaint reads, and a released key calls OnClick so the Click event
 * fires. SetBusy swaps the caption for a busy text, disables the button and puts the saved caption
 * back when the busy state ends. Every state change only invalidates, and OnPaint alone turns
 * Kind, Enabled, hover, pressed and focus into pixels.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace connect_kiosk.Branding
{
    /// <summary>
    /// Pill button. Primary carries the PRINOVIO cyan to navy gradient; Subtle and
    /// Ghost are the quieter frosted variants.
    /// </summary>
    internal class PrinovioButton : Control
    {
        /// <summary>
        /// Checked only in OnPaint; changing it does not trigger a repaint itself.
        /// </summary>
        public PrinovioButtonKind Kind { get; set; }
        public bool Busy { get; private set; }
        /// <summary>
        /// Used for the outline and, reduced by 4 with a floor of 4, for the inner focus ring.
        /// </summary>
        public int CornerRadius { get; set; } = 12;

        private bool _hover;
        private bool _down;
        /// <summary>
        /// Kept between busy periods: a later SetBusy(true) without text reuses the last busy text
        /// given.
        /// </summary>
        private string _busyText = "Please wait...";
        /// <summary>
        /// Holds the caption from before the current busy period so it can be restored.
        /// </summary>
        private string _idleText = string.Empty;

        public PrinovioButton()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer |
                     ControlStyles.ResizeRedraw | ControlStyles.UserPaint |
                     ControlStyles.SupportsTransparentBackColor, true);
            BackColor = Color.Transparent;
            Font = Theme.Display(10f, FontStyle.Bold);
            ForeColor = Theme.Text;
            Cursor = Cursors.Hand;
            Height = 46;
            TabStop = true;
        }

        // Space and Enter are the keyboard equivalent of a click. Because these
        // are custom-painted controls, Windows would otherwise leave the key
        // doing nothing, and the activation key is the one most operators reach
        // for.
        protected override bool IsInputKey(Keys keyData)
        {
            if (keyData == Keys.Space || keyData == Keys.Return)
                return true;
            return base.IsInputKey(keyData);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Space || e.KeyCode == Keys.Return)
            {
                // Shows the pressed look while the key is held; the click itself waits for key up.
                _down = true;
                Invalidate();
                e.Handled = true;
            }
            base.OnKeyDown(e);
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Space || e.KeyCode == Keys.Return)
            {
                _down = false;
                Invalidate();
                e.Handled = true;
                // Raises Click directly. Enter and Space therefore activate the button the same
                // way a mouse click does.
                OnClick(System.EventArgs.Empty);
            }
            base.OnKeyUp(e);
        }

        protected override void OnGotFocus(System.EventArgs e) { Invalidate(); base.OnGotFocus(e); }
        protected override void OnLostFocus(System.EventArgs e) { Invalidate(); base.OnLostFocus(e); }

        public void SetBusy(bool busy, string busyText = null)
        {
            // The caption is saved only on the change from idle to busy, so a second SetBusy(true)
            // cannot save the busy text as the idle caption.
            if (busy && !Busy)
            {
                _idleText = Text;
                _busyText = busyText ?? _busyText;
                Text = _busyText;
            }
            else if (!busy && Busy)
            {
                // Restores the saved caption only on the change from busy to idle; SetBusy(false)
                // while idle leaves Text alone.
                Text = _idleText;
            }
            Busy = busy;
            // Disabled rather than merely flagged, so Enter can't fire it twice.
            Enabled = !busy;
            Invalidate();
        }

        protected override void OnMouseEnter(System.EventArgs e) { _hover = true; Invalidate(); base.OnMouseEnter(e); }
        /// <summary>
        /// Leaving also clears the pressed flag, so dragging off while holding the mouse does not
        /// leave the button drawn pressed.
        /// </summary>
        protected override void OnMouseLeave(System.EventArgs e) { _hover = false; _down = false; Invalidate(); base.OnMouseLeave(e); }
        protected override void OnMouseDown(MouseEventArgs e) { _down = true; Invalidate(); base.OnMouseDown(e); }
        protected override void OnMouseUp(MouseEventArgs e) { _down = false; Invalidate(); base.OnMouseUp(e); }
        protected override void OnTextChanged(System.EventArgs e) { Invalidate(); base.OnTextChanged(e); }
        protected override void OnEnabledChanged(System.EventArgs e) { Invalidate(); base.OnEnabledChanged(e); }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            Theme.PaintInherited(e.Graphics, this);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;

            // One pixel is taken off the width and height so the outline stroke on the right and
            // bottom edges stays inside the client area.
            Rectangle r = new Rectangle(0, 0, Width - 1, Height - 1);

            using (GraphicsPath path = Theme.RoundedRect(r, CornerRadius))
            {
                if (Kind == PrinovioButtonKind.Primary)
                {
                    // Disabled Primary buttons use alpha 70 so the gradient looks washed out.
                    Color c1 = Enabled ? Theme.Brand : Color.FromArgb(70, Theme.Brand);
                    Color c2 = Enabled ? Theme.Brand2 : Color.FromArgb(70, Theme.Brand2);
                    // Pressed takes priority over hover: mixed 0.18 with black when pressed, else
                    // 0.10 with white when hovered.
                    if (_down) { c1 = Theme.Mix(c1, Color.Black, 0.18); c2 = Theme.Mix(c2, Color.Black, 0.18); }
                    else if (_hover) { c1 = Theme.Mix(c1, Color.White, 0.10); c2 = Theme.Mix(c2, Color.White, 0.10); }
                    using (LinearGradientBrush br = new LinearGradientBrush(r, c1, c2, LinearGradientMode.Horizontal))
                        g.FillPath(br, path);
                }
                else
                {
                    // Fill alpha builds up: Ghost starts at 14 and other kinds at 8, with 10 added
                    // for hover and 6 for press; a hovered, pressed Subtle button gets 8 + 10 + 6
                    // = 24. Disabled always uses 6.
                    int fill = Kind == PrinovioButtonKind.Ghost ? 14 : 8;
                    if (_hover) fill += 10;
                    if (_down) fill += 6;
                    using (SolidBrush b = new SolidBrush(Color.FromArgb(Enabled ? fill : 6, 255, 255, 255)))
                    using (Pen pen = new Pen(Enabled ? Theme.Line : Theme.LineSoft))
                    {
                        g.FillPath(b, path);
                        g.DrawPath(pen, path);
                    }
                }

                Color fore = Enabled ? ForeColor : Theme.Faint;
                // The text is centred in the whole pill and cut with an ellipsis if too wide.
                Theme.Draw(g, Text, Font, r, fore, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);

                // The focus ring is drawn only on enabled buttons, so a button disabled by SetBusy
                // shows no ring even while focused.
                if (Focused && Enabled)
                {
                    // The ring sits 4 px inside the edge; with the default radius of 12 its radius
                    // is 8, and for any radius of 8 or less it stays at 4.
                    using (Pen focus = new Pen(Theme.Brand2, 1.6f) { DashStyle = System.Drawing.Drawing2D.DashStyle.Dot })
                    using (GraphicsPath gp = Theme.RoundedRect(Rectangle.Inflate(r, -4, -4), System.Math.Max(4, CornerRadius - 4)))
                        g.DrawPath(focus, gp);
                }
            }
        }
    }
}
