/*
 * Paints a borderless window's caption strip, with a ribbon mark, title text, a Close button and
 * an optional Minimise button at the right edge, and turns mouse input into window moves and
 * button clicks. A left press outside the buttons starts a drag that records the cursor and window
 * positions. Each later mouse move places the form at that start location plus the cursor's
 * offset, and the release ends the drag. A release that ended no drag and lands on a button raises
 * CloseClicked or MinimiseClicked. _hover follows the area under the pointer and drives the
 * highlight that OnPaint draws.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace connect_kiosk.Branding
{
    /// <summary>
    /// The caption strip of a borderless window: its title, Minimise and Close, and a drag
    /// that moves the window. The drag is done here rather than by Windows, so it works the
    /// same under Mono.
    /// </summary>
    internal class TitleBar : Control
    {
        /// <summary>
        /// This is the width of each caption button. Both buttons are full height and are laid out
        /// leftward from the right edge.
        /// </summary>
        private const int ButtonWidth = 46;

        private bool _showMinimise = true;
        /// <summary>
        /// It uses the same codes as ButtonAt: 0 for Close, 1 for Minimise, -1 for neither.
        /// </summary>
        private int _hover = -1;
        /// <summary>
        /// These hold the cursor position in screen coordinates and the window location at the
        /// moment the drag started.
        /// </summary>
        private Point _dragFrom;
        private Point _windowFrom;
        private bool _dragging;

        public event EventHandler MinimiseClicked;
        public event EventHandler CloseClicked;

        public bool ShowMinimise
        {
            get { return _showMinimise; }
            set { _showMinimise = value; Invalidate(); }
        }

        public TitleBar()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer |
                     ControlStyles.ResizeRedraw | ControlStyles.UserPaint |
                     ControlStyles.SupportsTransparentBackColor, true);
            SetStyle(ControlStyles.Selectable, false);
            TabStop = false;
            BackColor = Color.Transparent;
            ForeColor = Theme.Faint;
            Font = Theme.Body(9f);
            Dock = DockStyle.Top;
            Height = 40;
        }

        private Rectangle CloseRect
        {
            get { return new Rectangle(Width - ButtonWidth, 0, ButtonWidth, Height); }
        }

        private Rectangle MinimiseRect
        {
            // A hidden Minimise gives Rectangle.Empty, which has zero width and contains no point,
            // so ButtonAt can then never return 1.
            get { return _showMinimise ? new Rectangle(Width - ButtonWidth * 2, 0, ButtonWidth, Height) : Rectangle.Empty; }
        }

        /// <summary>0 for Close, 1 for Minimise, -1 for the caption.</summary>
        private int ButtonAt(Point p)
        {
            if (CloseRect.Contains(p)) return 0;
            if (MinimiseRect.Contains(p)) return 1;
            return -1;
        }

        protected override void OnTextChanged(EventArgs e) { Invalidate(); base.OnTextChanged(e); }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            Form window = FindForm();
            if (e.Button == MouseButtons.Left && ButtonAt(e.Location) < 0 && window != null)
            {
                _dragging = true;
                // Screen coordinates are used instead of e.Location because the control moves with
                // the window, so client coordinates would shift under the cursor during the drag.
                _dragFrom = Cursor.Position;
                _windowFrom = window.Location;
            }
            base.OnMouseDown(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (_dragging)
            {
                Point now = Cursor.Position;
                // Example: the drag began with the cursor at (500, 300) and the window at (100,
                // 80). The cursor is now at (520, 310), so the window moves to (120, 90).
                FindForm().Location = new Point(_windowFrom.X + now.X - _dragFrom.X, _windowFrom.Y + now.Y - _dragFrom.Y);
            }

            int hover = ButtonAt(e.Location);
            if (hover != _hover)
            {
                _hover = hover;
                Invalidate();
            }
            base.OnMouseMove(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            // Any press on the caption counts as a drag. So a release that ends one raises no
            // click, even if it lands over a button, and a click needs both press and release on a
            // button.
            bool wasDragging = _dragging;
            _dragging = false;
            if (!wasDragging && e.Button == MouseButtons.Left)
            {
                int button = ButtonAt(e.Location);
                if (button == 0) CloseClicked?.Invoke(this, EventArgs.Empty);
                else if (button == 1) MinimiseClicked?.Invoke(this, EventArgs.Empty);
            }
            base.OnMouseUp(e);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            // The highlight is cleared here because no further mouse-move arrives after the
            // pointer leaves.
            _hover = -1;
            Invalidate();
            base.OnMouseLeave(e);
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            Theme.PaintInherited(e.Graphics, this);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;

            Theme.PaintRibbon(g, new Rectangle(18, Height / 2 - 5, 36, 10));
            // The title width is Width minus the 64-pixel left inset and room for two buttons,
            // clamped at zero for very narrow bars. That room is reserved even when Minimise is
            // hidden.
            Theme.Draw(g, Text, Font, new Rectangle(64, 0, Math.Max(0, Width - 64 - ButtonWidth * 2), Height), ForeColor,
                TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);

            if (_hover == 0)
                using (var hot = new SolidBrush(Color.FromArgb(200, Theme.Danger))) g.FillRectangle(hot, CloseRect);
            if (_hover == 1)
                using (var hot = new SolidBrush(Color.FromArgb(24, 255, 255, 255))) g.FillRectangle(hot, MinimiseRect);

            // The cross turns white over the red hover fill. It is drawn as two 10-pixel diagonals
            // centred in the Close button.
            using (var pen = new Pen(_hover == 0 ? Color.White : Theme.Muted, 1.4f))
            {
                Point c = new Point(CloseRect.X + ButtonWidth / 2, Height / 2);
                g.DrawLine(pen, c.X - 5, c.Y - 5, c.X + 5, c.Y + 5);
                g.DrawLine(pen, c.X + 5, c.Y - 5, c.X - 5, c.Y + 5);
            }
            if (_showMinimise)
            {
                using (var pen = new Pen(Theme.Muted, 1.4f))
                {
                    // The Minimise glyph is a 12-pixel horizontal bar across the middle of its
                    // button.
                    int x = MinimiseRect.X + ButtonWidth / 2;
                    g.DrawLine(pen, x - 6, Height / 2, x + 6, Height / 2);
                }
            }
        }
    }
}
