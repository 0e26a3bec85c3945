/*
 * Shows the pad picker dialog with two entries, lets its Shown handler pick the second and close
 * the dialog, and checks that OK gives that entry's name and cancel gives null.
 */
using System.Windows.Forms;
using Sig.DeviceAPI;
using Sig.DeviceAPI.Internal;
using Xunit;

namespace Sig.Tests.Internal
{
    public class ListingTests
    {
        private static string? Pick(bool ok)
        {
            using var listing = new Listing(new[] { "pad A", "pad B" }, (int)Language.German);
            listing.Shown += (_, _) =>
            {
                // This runs once the dialog is on screen, because ShowDialog blocks until the
                // dialog closes.
                listing.Controls.OfType<ListBox>().Single().SelectedIndex = 1;
                ((Button)(ok ? listing.AcceptButton : listing.CancelButton)).PerformClick();
            };
            listing.ShowDialog();
            return listing.Selection;
        }

        [Fact]
        public void The_pad_picker_gives_the_chosen_pad_on_ok_and_none_on_cancel()
        {
            Assert.Equal("pad B", Pick(true));
            Assert.Null(Pick(false));
        }
    }
}
