/*
 * Shows one signage item as a card and edits it in place: the seconds field and the On box write
 * straight into the item, repaint and raise Changed. Moving and removing are only requested
 * through MoveRequested and RemoveRequested, for the owner to carry out on the library. The arrow
 * buttons' enabled states are worked out once in the constructor from the item's position in the
 * list, and nothing here updates them afterwards.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using connect_kiosk.Backend;

namespace connect_kiosk.Branding
{
    /// <summary>
    /// One photo or video in the Settings media list: its name and kind, its own time, whether
    /// it plays, arrows to move it and a button to remove it.
    /// </summary>
    internal class MediaRow : Control, IBackdropPainter
    {
        private readonly SignageItem _item;
        private readonly int _defaultSeconds;
        private readonly PrinovioNumeric _seconds;
        private readonly PrinovioCheckBox _enabled;
        private readonly PrinovioButton _up;
        private readonly PrinovioButton _down;
        private readonly PrinovioButton _remove;

        public event EventHandler Changed;
        public event EventHandler<int> MoveRequested;
        public event EventHandler RemoveRequested;

        public MediaRow(SignageItem item, SignageLibrary library, int defaultSeconds)
        {
            _item = item;
            _defaultSeconds = defaultSeconds;

            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer |
                     ControlStyles.ResizeRedraw | ControlStyles.UserPaint |
                     ControlStyles.SupportsTransparentBackColor, true);
            SetStyle(ControlStyles.Selectable, false);
            BackColor = Color.Transparent;

            // IndexOf gives -1 when the item isn't in the list, which disables both arrows; in a
            // list of three, the last item (index 2) gets Up but not Down.
            int index = library.Items.IndexOf(item);

            _seconds = new PrinovioNumeric { Minimum = 0, Maximum = 3600, Suffix = "s", Size = new Size(96, 40), Value = item.Seconds };
            // Both handlers are attached after the initial values are set, so filling the controls
            // here raises no Changed.
            _seconds.ValueChanged += (s, e) => { _item.Seconds = _seconds.Value; Invalidate(); Changed?.Invoke(this, EventArgs.Empty); };

            _enabled = new PrinovioCheckBox { Text = "On", Checked = item.Enabled, Size = new Size(58, 26) };
            _enabled.CheckedChanged += (s, e) => { _item.Enabled = _enabled.Checked; Invalidate(); Changed?.Invoke(this, EventArgs.Empty); };

            _up = NewButton("▲", index > 0);
            // MoveRequested carries the step: -1 to move up, +1 to move down.
            _up.Click += (s, e) => MoveRequested?.Invoke(this, -1);
            _down = NewButton("▼", index >= 0 && index < library.Items.Count - 1);
            _down.Click += (s, e) => MoveRequested?.Invoke(this, 1);

            _remove = new PrinovioButton { Text = "Remove", Kind = PrinovioButtonKind.Subtle, Font = Theme.Display(8.5f, FontStyle.Bold), Size = new Size(82, 36) };
            _remove.Click += (s, e) => RemoveRequested?.Invoke(this, EventArgs.Empty);

            Controls.AddRange(new Control[] { _seconds, _enabled, _up, _down, _remove });

            // Sized once the controls exist, since a resize lays them out.
            Size = new Size(634, 66);
        }

        private static PrinovioButton NewButton(string text, bool enabled)
        {
            return new PrinovioButton
            {
                Text = text,
                Kind = PrinovioButtonKind.Ghost,
                Font = Theme.Body(8f),
                Size = new Size(34, 36),
                CornerRadius = 9,
                Enabled = enabled
            };
        }

        protected override void OnLayout(LayoutEventArgs e)
        {
            base.OnLayout(e);
            int right = Width - 12;
            // Laid out right to left from 12 pixels in: on the 634-pixel row Remove is at 540,
            // Down at 498, Up at 460, the On box at 388 and the seconds field at 262. The 30-pixel
            // gap before the On box leaves room for the suffix OnPaint draws 6 pixels right of the
            // field.
            _remove.Location = new Point(right - _remove.Width, (Height - _remove.Height) / 2);
            _down.Location = new Point(_remove.Left - 8 - _down.Width, _remove.Top);
            _up.Location = new Point(_down.Left - 4 - _up.Width, _remove.Top);
            _enabled.Location = new Point(_up.Left - 14 - _enabled.Width, (Height - _enabled.Height) / 2);
            _seconds.Location = new Point(_enabled.Left - 30 - _seconds.Width, (Height - _seconds.Height) / 2);
        }

        public void PaintBackdropAt(Graphics g)
        {
            Theme.PaintInherited(g, this);
            // A switched-off item gets its card drawn with 5 instead of 12 as the last argument,
            // so off rows look different from live ones.
            Theme.PaintGlassCard(g, new Rectangle(0, 0, Width - 1, Height - 1), 12, _item.Enabled ? 12 : 5);
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            PaintBackdropAt(e.Graphics);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;

            Rectangle chip = new Rectangle(14, (Height - 26) / 2, 58, 26);
            // Videos take the Warn accent and photos Brand2; the chip is filled with that accent
            // at alpha 40 and labelled in the full colour.
            Color accent = _item.IsVideo ? Theme.Warn : Theme.Brand2;
            using (GraphicsPath path = Theme.RoundedRect(chip, 8))
            using (var fill = new SolidBrush(Color.FromArgb(40, accent)))
                g.FillPath(fill, path);
            Theme.Draw(g, _item.IsVideo ? "VIDEO" : "PHOTO", Theme.Display(7.5f, FontStyle.Bold), chip, accent,
                TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);

            // Title and timing text run from x 86 to 8 pixels short of the seconds field, never
            // under 40 wide; with the field at 262 that is 168 pixels.
            int textWidth = Math.Max(40, _seconds.Left - 8 - 86);
            Theme.Draw(g, _item.Title, Theme.Body(10f, FontStyle.Bold), new Rectangle(86, 12, textWidth, 22),
                _item.Enabled ? Theme.Text : Theme.Faint, TextFormatFlags.EndEllipsis);
            // A seconds value of 0 is shown as the default time, so 0 with a default of 8 reads
            // "Shows for the default 8 s".
            string timing = _item.Seconds > 0 ? "Shows for " + _item.Seconds + " s" : "Shows for the default " + _defaultSeconds + " s";
            Theme.Draw(g, _item.Enabled ? timing : "Switched off", Theme.Body(8.5f), new Rectangle(86, 34, textWidth, 20),
                Theme.Faint, TextFormatFlags.EndEllipsis);
            Theme.Draw(g, _seconds.Suffix, Theme.Body(9f), new Point(_seconds.Right + 6, (Height - 16) / 2), Theme.Muted, TextFormatFlags.Default);
        }
    }
}
