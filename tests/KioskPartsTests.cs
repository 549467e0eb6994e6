/*
 * Checks that a curtain sweep first covers the whole client area and runs the swap callback while
 * covered, then hides itself and runs the finishing callback only later.
 */
using System.Drawing;
using System.Windows.Forms;
using connect_kiosk.Branding;
using Xunit;

namespace connect_kiosk.Tests
{
    public class KioskPartsTests
    {
        [Fact]
        public void CurtainCoversTheSwapThenSweepsAway()
        {
            Ui.Run(() =>
            {
                var window = new Form { ClientSize = new Size(400, 300) };
                window.Controls.Add(new Panel { Dock = DockStyle.Fill });
                window.Controls.Add(new Curtain { Visible = false });
                return window;
            }, async window =>
            {
                Panel page = Ui.Find<Panel>(window);
                Curtain curtain = Ui.Find<Curtain>(window);
                bool covered = false, after = false;
                curtain.Sweep(
                    () => { covered = curtain.Visible && curtain.Bounds == window.ClientRectangle; page.BringToFront(); },
                    () => after = true);

                Assert.True(covered);
                // Index 0 is the front of the z-order, so the curtain stays over the page even
                // after the swap callback brought the page forward; the finishing callback must
                // not have run yet.
                Assert.Equal(0, window.Controls.GetChildIndex(curtain));
                Assert.False(after);
                await Ui.Until(() => after, "the sweep");
                Assert.False(curtain.Visible);
            });
        }
    }
}
