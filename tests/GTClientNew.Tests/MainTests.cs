/*
 * Drives the main window against the server for account AB1. Opening the window fetches new
 * messages into the store and counts the unread ones, its buttons open each view, and the send
 * window posts new messages, edits and replies. ServerMessages reads the server's full list
 * through the API so that each test can compare the window's effects against it. OpenMain waits
 * for the first fetch before a test goes on.
 */
using GTClientNew.Models;
using GTClientNew.Services;
using GTClientNew.UI;

namespace GTClientNew.Tests
{
    public class MainTests : TestBase
    {
        private static List<MessageModel> ServerMessages()
        {
            // Blocks on the task, so a null response or list throws here rather than in an
            // assertion.
            using var api = new ApiClient();
            return api.GetMessagesAsync("AB1", "key-ab1", 0).Result!.messages!;
        }

        private frmMain OpenMain()
        {
            var main = new frmMain(Db, Settings);
            main.Show();
            // The main window writes the fetched high-water oid into this same Settings object, so
            // a positive LastOID means the first fetch has been stored.
            Pump(() => Settings.LastOID > 0);
            return main;
        }

        /// <summary>
        /// Single throws unless the one button bar holds exactly one button with this text.
        /// </summary>
        private static Button MainButton(frmMain main, string text) =>
            main.Controls.OfType<FlowLayoutPanel>().Single().Controls.OfType<Button>().Single(b => b.Text == text);

        [Fact]
        public void MainWindowStoresNewMessagesCountsUnreadToMeAndOpensEveryWindow()
        {
            var main = OpenMain();
            var server = ServerMessages();
            Assert.Equal(server.Max(m => m.oid), Db.LoadSettings().LastOID);
            Assert.Equal(server.Select(m => m.oid), Db.GetAllMessages().Select(m => m.oid));
            // Only messages addressed to AB1 alone count, and SYS notices never do; a message to
            // "AB1, CD2" fails the exact match.
            var unread = server.Count(m => m.msgto == "AB1" && m.msgfrom != "SYS");
            Assert.Equal($"Inbox: {unread} unread messages", Get<Label>(main, "lblInbox").Text);

            foreach (var text in new[] { "All Messages", "Direct", "Inbox", "Flagged", "Members", "Archive", "My Listings" })
                MainButton(main, text).PerformClick();
            // New Message opens its window modally, so the answer must be queued before the click
            // or the click would never return.
            WhenShown<frmSend>(send => send.Close());
            MainButton(main, "New Message").PerformClick();
            var open = Application.OpenForms.Cast<Form>().Select(f => f.GetType().Name).ToList();
            // Four of the seven buttons are expected to open review windows, and the other three
            // open the members, archive and listings windows.
            Assert.Equal(4, open.Count(name => name == "frmReview"));
            Assert.Contains("frmMembers", open);
            Assert.Contains("frmArchive", open);
            Assert.Contains("frmListings", open);
        }

        [Fact]
        public void SendReplyAndEditGoThroughTheServerAndShowInOpenViews()
        {
            var main = OpenMain();
            var send = new frmSend(Settings, Db);
            MessageModel? sent = null;
            send.RegisterOnMessageSentHandler(m => sent = m);
            send.Show();
            Get<TextBox>(send, "txtBody").Text = "Still have the mirror?";
            Get<Button>(send, "btnSend").PerformClick();
            // With no recipient the send is refused before any request, so the handler has not
            // run.
            Assert.Equal("Enter a recipient code.", Get<Label>(send, "lblStatus").Text);

            Get<TextBox>(send, "txtTo").Text = "CD2, EF3";
            Get<Button>(send, "btnSend").PerformClick();
            // Sending is asynchronous, and the handler fires only after the server answers.
            Pump(() => sent != null);
            Assert.Equal(("AB1", "CD2, EF3"), (sent!.msgfrom, sent.msgto));
            Assert.Equal(sent.oid, ServerMessages().Last().oid);

            // Reply on my own message edits it, under the same oid.
            MainButton(main, "All Messages").PerformClick();
            var review = Application.OpenForms.OfType<frmReview>().Single();
            Assert.Equal(sent.oid, Get<List<MessageModel>>(review, "_filtered").Last().oid);
            WhenShown<frmSend>(edit =>
            {
                Get<TextBox>(edit, "txtBody").Text = "Still have the left mirror?";
                Get<Button>(edit, "btnSend").PerformClick();
            });
            // R opens the editor modally from inside ProcessCmdKey, and the queued answer changes
            // the body and sends it.
            Call(review, "ProcessCmdKey", new Message(), Keys.R);
            Pump(() => !Application.OpenForms.OfType<frmSend>().Any(f => f.Modal));
            Assert.Equal("Still have the left mirror?", ServerMessages().Single(m => m.oid == sent.oid).msg);
            Assert.Contains("Still have the left mirror?", Get<RichTextBox>(review, "rtbMessages").Text);

            // The sender's trailing space is trimmed out of the recipient box, and the original is
            // quoted under a dash rule; TextBox line breaks are CRLF, hence the Replace.
            var reply = new frmSend(Settings, Db, new MessageModel { msgfrom = "CD2 ", msg = "Have one." });
            Assert.Equal("CD2", Get<TextBox>(reply, "txtTo").Text);
            Assert.Equal("\n----------------------------------------\nOriginal message:\nHave one.",
                Get<TextBox>(reply, "txtBody").Text.Replace("\r\n", "\n"));
        }

        [Fact]
        public void EditingAnotherMembersMessageIsRefused()
        {
            var send = new frmSend(Settings, Db);
            send.SetEditMessage(ServerMessages().First(m => m.msgfrom == "CD2"));
            send.Show();
            Get<Button>(send, "btnSend").PerformClick();
            // The button is disabled while the request runs and is enabled again when the refusal
            // arrives.
            Pump(() => Get<Button>(send, "btnSend").Enabled);
            Assert.Equal("Only the sender can change a message", Get<Label>(send, "lblStatus").Text);
            // The refused edit leaves the store as empty as it began, since this test never opened
            // the main window.
            Assert.Empty(Db.GetAllMessages());
        }
    }
}
