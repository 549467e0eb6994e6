using System;
using System.Drawing;
using System.Windows.Forms;

namespace connect_kiosk.Branding
{
    /// <summary>
    /// Covers the window while one page is swapped for the next, then sweeps off to reveal it.
    /// </summary>
    internal class Curtain : Control
    {
        private const int SweepMs = 520;

        private readonly Timer _timer = new Timer { Interval = 15 };
        private DateTime _started;
        private Action _after;

        public Curtain()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer |
                     ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
            SetStyle(ControlStyles.Selectable, false);
            BackColor = Theme.Bg;
            _timer.Tick += (s, e) => Step();
        }

        /// <summary>Covers the window, runs behind while it is covered, sweeps away, then runs after.</summary>
        public void Sweep(Action behind, Action after)
        {
            // A swap that arrives mid-sweep finishes the one before it first.
            if (_timer.Enabled)
                Finish();

            if (Parent != null)
                Bounds = Parent.ClientRectangle;
            Visible = true;
            BringToFront();
            Refresh();

            behind?.Invoke();
            BringToFront();

            _after = after;
            _started = DateTime.UtcNow;
            _timer.Start();
        }

        private void Step()
        {
            double t = (DateTime.UtcNow - _started).TotalMilliseconds / SweepMs;
            if (t >= 1)
            {
                Finish();
                return;
            }

            // Eases out, so the new page settles rather than stops.
            double eased = 1 - Math.Pow(1 - t, 3);
            int width = Parent != null ? Parent.ClientSize.Width : Width;
            Left = (int)(eased * width);
        }

        private void Finish()
        {
            _timer.Stop();
            Visible = false;
            Left = 0;
            Action after = _after;
            _after = null;
            after?.Invoke();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Theme.PaintBackdrop(e.Graphics, ClientRectangle);
            Theme.PaintRibbon(e.Graphics, new Rectangle(Width / 2 - 70, Height / 2 - 8, 140, 16));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                _timer.Dispose();
            base.Dispose(disposing);
        }
    }
}
