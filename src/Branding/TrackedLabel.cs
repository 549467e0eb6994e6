/*
 * Draws a label's text one character at a time, with a fixed extra gap after each glyph. The gap
 * is stored in a float field, and setting it, or changing the text or font, triggers a repaint.
 * Painting measures each glyph with TextRenderer, draws it through Theme at a running x offset,
 * then advances by that width plus the gap.
 */
using System;
using System.Drawing;
using System.Drawing.Text;
using System.Windows.Forms;

namespace connect_kiosk.Branding
{
    /// <summary>
    /// Label that draws its text with a fixed horizontal <see cref="Tracking"/>
    /// between glyphs, where ClearType letter-spacing can't reach.
    /// </summary>
    internal class TrackedLabel : Control
    {
        private float _tracking = 4f;

        /// <summary>Extra pixels added after each glyph. May be negative.</summary>
        public float Tracking
        {
            get { return _tracking; }
            set { _tracking = value; Invalidate(); }
        }

        public TrackedLabel()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer |
                     ControlStyles.ResizeRedraw | ControlStyles.UserPaint |
                     ControlStyles.SupportsTransparentBackColor, true);
            // Focus and tab navigation never land on this label.
            SetStyle(ControlStyles.Selectable, false);
            TabStop = false;
            BackColor = Color.Transparent;
            ForeColor = Theme.Text;
            Font = Theme.Display(12f, FontStyle.Bold);
        }

        protected override void OnTextChanged(EventArgs e) { Invalidate(); base.OnTextChanged(e); }
        protected override void OnFontChanged(EventArgs e) { Invalidate(); base.OnFontChanged(e); }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            // Theme.PaintInherited draws the background instead of the default fill, which works
            // together with the transparent BackColor.
            Theme.PaintInherited(e.Graphics, this);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;

            // Advance each cell by the glyph's ink width plus the tracking.
            float x = 0f;
            // A null Text counts as empty, so nothing is drawn.
            string text = Text ?? string.Empty;
            for (int i = 0; i < text.Length; i++)
            {
                string glyph = text[i].ToString();
                // NoPadding measures the bare glyph width, without TextRenderer's side padding.
                Size ink = TextRenderer.MeasureText(g, glyph, Font, new Size(int.MaxValue, int.MaxValue),
                    TextFormatFlags.NoPadding);
                Theme.Draw(g, glyph, Font, new Point((int)Math.Round(x), 0), ForeColor, TextFormatFlags.NoPadding);
                // With Tracking 4 and glyph widths 10 and 8, glyphs land at x 0 and 14. The offset
                // then ends at 26.
                x += ink.Width + _tracking;
            }
        }
    }
}
