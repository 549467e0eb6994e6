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
            var window = new Form { ClientSize = new Size(400, 300) };
            var page = new Panel { Dock = DockStyle.Fill };
            var curtain = new Curtain { Visible = false };
            window.Controls.Add(page);
            window.Controls.Add(curtain);

            Ui.Run(window, async () =>
            {
                bool covered = false, after = false;
                curtain.Sweep(
                    () => { covered = curtain.Visible && curtain.Bounds == window.ClientRectangle; page.BringToFront(); },
                    () => after = true);

                Assert.True(covered);
                Assert.Equal(0, window.Controls.GetChildIndex(curtain));
                Assert.False(after);
                await Ui.Until(() => after, "the sweep");
                Assert.False(curtain.Visible);
            });
        }
    }
}
