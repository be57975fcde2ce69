/*
 * Checks the members window in two ways. Opened from a review window, it selects the current
 * message's sender and keeps a comment saved per member. Opened on its own, its refresh replaces
 * the stored members with the server's list.
 */
using GTClientNew.Models;
using GTClientNew.UI;

namespace GTClientNew.Tests
{
    public class MembersTests : TestBase
    {
        [Fact]
        public void MembersOpenOnTheSenderKeepCommentsAndRefreshFromTheServer()
        {
            Db.SaveMembers(new[] { new MemberModel { code = "AB1" }, new MemberModel { code = "CD2" }, new MemberModel { code = "EF3" } });
            Db.SaveMessages(new[] { new MessageModel { oid = 1, msgfrom = "CD2", msgto = "AB1", msg = "hi" } });
            var review = new frmReview(Db, Settings, ReviewMode.Review);
            review.Show();

            WhenShown<frmMembers>(members =>
            {
                var grid = Get<DataGridView>(members, "dgvMembers");
                // Message 1 is from CD2, so the window opens on the sender's row.
                Assert.Equal("CD2", grid.SelectedRows[0].Cells["Code"].Value);
                Get<TextBox>(members, "txtComments").Text = "pays on time";
                Get<Button>(members, "btnSaveComments").PerformClick();
                // Moving to AB1, which has no stored comment, empties the box.
                grid.Rows[0].Selected = true;
                Assert.Equal("", Get<TextBox>(members, "txtComments").Text);
                members.Close();
            });
            Call(review, "ProcessCmdKey", new Message(), Keys.M);
            Assert.Equal("pays on time", Db.LoadMemberComments("CD2"));

            var list = new frmMembers(Db, Settings);
            list.Show();
            Get<Button>(list, "btnRefresh").PerformClick();
            Pump(() => Get<Button>(list, "btnRefresh").Enabled);
            // Refresh replaces the three seeded rows with the server's five.
            Assert.Equal(new[] { "AB1", "CD2", "EF3", "GTX1", "ZZ9" }, Db.GetAllMembers().Select(m => m.code));
            Assert.Equal(5, Get<DataGridView>(list, "dgvMembers").Rows.Count);
        }
    }
}
