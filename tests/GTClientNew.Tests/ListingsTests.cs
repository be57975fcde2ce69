/*
 * Drives the listings window and its edit window against the server's listing routes, then checks
 * that the grid, the local listings cache and the server agree after a refresh, an edit and a
 * delete. Each test opens the window through OpenListings and reaches private controls and fields
 * by name. Failure cases are produced by changing Settings.Code to an account with no listings or
 * by saving a post id the server does not hold.
 */
using GTClientNew.Models;
using GTClientNew.Services;
using GTClientNew.UI;

namespace GTClientNew.Tests
{
    public class ListingsTests : TestBase
    {
        private frmListings OpenListings()
        {
            var form = new frmListings(Settings, Db);
            form.Show();
            // Waits for btnRefresh to be enabled again, which these tests treat as the sign that
            // the first load has finished.
            Pump(() => Get<Button>(form, "btnRefresh").Enabled);
            return form;
        }

        private static List<ListingItem> ServerListings(string code)
        {
            using var wp = new WordPressApiClient();
            // Result blocks until the call completes, and the null-forgiving operators make a
            // missing answer fail the test with an exception.
            return wp.GetListingsAsync(code).Result!.listings!;
        }

        [Fact]
        public void RefreshFillsGridAndCacheAndAnEmptyAnswerClearsTheCache()
        {
            var form = OpenListings();
            var server = ServerListings("AB1");
            Assert.Equal(server.Count, Get<DataGridView>(form, "dgvListings").Rows.Count);
            // Both sides are sorted by post id, so the check does not depend on the order that the
            // cache returns.
            Assert.Equal(server.Select(l => l.post_id).OrderBy(i => i), Db.GetAllListings().Select(l => l.PostId).OrderBy(i => i));

            // CD2 has an empty listings account on the site.
            Settings.Code = "CD2";
            Get<Button>(form, "btnRefresh").PerformClick();
            Pump(() => Get<Label>(form, "lblStatus").Text == "No listings found");
            Assert.Empty(Db.GetAllListings());

            // A refusal leaves the cache alone.
            Db.SaveListings(new[] { new ListingModel { PostId = 1 } });
            // The server has no listings account under this code and answers with success false.
            Settings.Code = "NOPE";
            Get<Button>(form, "btnRefresh").PerformClick();
            Pump(() => Get<Button>(form, "btnRefresh").Enabled);
            // The single row saved just before the refused refresh must still be there.
            Assert.Single(Db.GetAllListings());
        }

        [Fact]
        public void EditSavesThroughTheEditWindowOnlyWhenTheSiteAccepts()
        {
            var form = OpenListings();
            var postId = Get<List<ListingModel>>(form, "_listings")[0].PostId;

            // The handler is registered before the click, so it fills in and saves the edit window
            // when that window appears.
            WhenShown<frmEditListing>(edit =>
            {
                Get<TextBox>(edit, "txtTitle").Text = "Edited title";
                Get<Button>(edit, "btnSave").PerformClick();
            });
            Get<Button>(form, "btnEdit").PerformClick();

            Assert.Equal("Edited title", Db.GetAllListings().Single(l => l.PostId == postId).Title);
            Assert.Equal("Edited title", ServerListings("AB1").Single(l => l.post_id == postId).title);

            // Post id 999 is not on the server, which answers "No listing 999". The tuple checks
            // that the error is shown, that WasSaved stays false and that the model's Title is not
            // overwritten.
            var missing = new ListingModel { PostId = 999, Title = "old" };
            var refused = new frmEditListing("AB1", missing);
            refused.Show();
            Get<Button>(refused, "btnSave").PerformClick();
            Pump(() => Get<Button>(refused, "btnSave").Enabled);
            Assert.Equal(("No listing 999", false, "old"), (Get<Label>(refused, "lblStatus").Text, refused.WasSaved, missing.Title));
        }

        [Fact]
        public void DeleteRemovesTheListingOnlyAfterConfirmation()
        {
            var form = OpenListings();
            var grid = Get<DataGridView>(form, "dgvListings");
            var postId = (int)grid.SelectedRows[0].Cells["PostId"].Value;

            // Answering No to the confirmation must leave the listing on the server.
            WhenShown<Form>(box => box.DialogResult = DialogResult.No);
            Get<Button>(form, "btnDelete").PerformClick();
            Assert.Contains(ServerListings("AB1"), l => l.post_id == postId);

            WhenShown<Form>(box => box.DialogResult = DialogResult.Yes);
            Get<Button>(form, "btnDelete").PerformClick();
            Pump(() => Get<Label>(form, "lblStatus").Text == "Listing deleted");
            Assert.DoesNotContain(ServerListings("AB1"), l => l.post_id == postId);
            Assert.DoesNotContain(Db.GetAllListings(), l => l.PostId == postId);
            // After a confirmed delete, the grid shows exactly as many rows as the cache holds.
            Assert.Equal(Db.GetAllListings().Count, grid.Rows.Count);
        }
    }
}
