/*
 * Checks the message review window over six seeded messages. It covers what each mode keeps,
 * navigation with read marking and the last message viewed per mode, flagging, advanced search,
 * printing, link display, copying, and the colors and bounds taken from the UI settings. Shown and
 * Current read the window's private filtered list and index. Key feeds keys through ProcessCmdKey
 * as the keyboard would.
 */
using System.Drawing.Printing;
using GTClientNew.Models;
using GTClientNew.Services;
using GTClientNew.UI;

namespace GTClientNew.Tests
{
    public class ReviewTests : TestBase
    {
        public ReviewTests()
        {
            Db.SaveMembers(new[] { new MemberModel { code = "CD2", name = "Cedar Dismantlers", city = "Tulsa", state = "OK" } });
            Db.SaveMessages(new[]
            {
                new MessageModel { oid = 1, msgfrom = "SYS", msgto = "AB1", msg = "maintenance", dt = "2026-11-20 08:15:00" },
                new MessageModel { oid = 2, msgfrom = "CD2", msgto = "AB1", msg = "need a mirror", dt = "2026-11-24 09:30:12" },
                new MessageModel { oid = 3, msgfrom = "AB1", msgto = "CD2", msg = "have one", dt = "2026-11-25 14:05:40" },
                new MessageModel { oid = 4, msgfrom = "EF3", msgto = "AB1, CD2", msg = "mail help@gtx.example or www.gtx.example", dt = "2026-11-25 14:05:10" },
                new MessageModel { oid = 5, msgfrom = "ZZ9", msgto = "AB1", msg = "ignored sender", dt = "2026-12-03 13:10:30" },
                new MessageModel { oid = 6, msgfrom = "EF3", msgto = "AB1", msg = "flagged", dt = "2026-12-05 07:55:00", isread = true, isflag = true }
            });
            // Message 5 comes from ZZ9, so the lowercase "zz9" entry hides it in every mode; the
            // match ignores case.
            UiSettingsService.Save(new UiSettingsModel { IgnoredIncomingCodes = { "zz9" } });
        }

        private frmReview Open(ReviewMode mode)
        {
            var form = new frmReview(Db, Settings, mode);
            form.Show();
            return form;
        }

        private static List<long> Shown(frmReview form) => Get<List<MessageModel>>(form, "_filtered").Select(m => m.oid).ToList();

        private static long Current(frmReview form) => Get<List<MessageModel>>(form, "_filtered")[Get<int>(form, "_currentIndex")].oid;

        private static void Key(frmReview form, Keys key) => Call(form, "ProcessCmdKey", new Message(), key);

        [Fact]
        public void EachViewKeepsItsMessagesWithoutIgnoredSenders()
        {
            Assert.Equal(new long[] { 1, 2, 3, 4, 6 }, Shown(Open(ReviewMode.Review)));
            // Direct drops the SYS notice 1 and message 4, which has two recipients.
            Assert.Equal(new long[] { 2, 3, 6 }, Shown(Open(ReviewMode.Direct)));
            // Of the messages Direct keeps, only 2 is both unread and addressed to AB1.
            Assert.Equal(new long[] { 2 }, Shown(Open(ReviewMode.Send)));
            Assert.Equal(new long[] { 6 }, Shown(Open(ReviewMode.Flagged)));
        }

        [Fact]
        public void NavigationMarksReadShowsTheSenderAndReopensTheLastMessage()
        {
            var form = Open(ReviewMode.Direct);
            // A mode with no stored last-viewed message opens on its last message.
            Assert.Equal(6, Current(form));
            // Left jumps to the first message and marks it read; Up on the first message stays
            // put.
            Key(form, Keys.Left);
            Assert.Equal(2, Current(form));
            Assert.StartsWith("CD2 , Cedar Dismantlers , Tulsa , OK", Get<RichTextBox>(form, "rtbMessages").Text.Trim());
            Key(form, Keys.Up);
            Assert.Equal(2, Current(form));
            // Down moves to 3, Next moves to 6 and Prev moves back to 3; Right then jumps to the
            // last message.
            Key(form, Keys.Down);
            Get<Button>(form, "btnNext").PerformClick();
            Get<Button>(form, "btnPrev").PerformClick();
            Assert.Equal(3, Current(form));
            Key(form, Keys.Right);
            Assert.Equal(6, Current(form));
            // First then Next leaves 3 as Direct's last viewed message when the window closes.
            Get<Button>(form, "btnFirst").PerformClick();
            Get<Button>(form, "btnNext").PerformClick();
            form.Close();

            // Direct marks only messages to me; my own message 3 stays as it was.
            Assert.Equal(new long[] { 1, 3, 4, 5 }, Db.GetAllMessages(onlyUnread: true).Select(m => m.oid));
            // Each mode reopens on its own last viewed message. Review has none stored, so it
            // opens on its last message, 6.
            Assert.Equal(3, Current(Open(ReviewMode.Direct)));
            Assert.Equal(6, Current(Open(ReviewMode.Review)));
        }

        [Fact]
        public void FlaggedButtonTogglesAndStoresTheFlag()
        {
            var form = Open(ReviewMode.Review);
            // Left moves from 6 to the first message, 1, so only message 1's flag toggles while 6
            // stays flagged.
            Key(form, Keys.Left);
            Get<Button>(form, "btnFlagged").PerformClick();
            Assert.Equal(new long[] { 1, 6 }, Db.GetAllMessages(onlyFlagged: true).Select(m => m.oid));
            Get<Button>(form, "btnFlagged").PerformClick();
            Assert.Equal(new long[] { 6 }, Db.GetAllMessages(onlyFlagged: true).Select(m => m.oid));
        }

        [Fact]
        public void AdvancedSearchMatchesDateTimeYardAndContent()
        {
            var form = Open(ReviewMode.Review);
            WhenShown<frmSearchMessage>(search =>
            {
                Get<CheckBox>(search, "chkDate").Checked = true;
                Get<DateTimePicker>(search, "dtpDate").Value = new DateTime(2026, 11, 25);
                Get<CheckBox>(search, "chkTime").Checked = true;
                // The picker's date part is ignored. Messages 3 and 4 share the hour and minute
                // but differ in seconds, so the time matches to the minute.
                Get<DateTimePicker>(search, "dtpTime").Value = new DateTime(2026, 1, 1, 14, 5, 0);
                Get<Button>(search, "btnOK").PerformClick();
            });
            Key(form, Keys.S);
            Assert.Equal(new long[] { 3, 4 }, Shown(form));

            // Calling the search with only the third criterion replaces the date and time filter.
            // CD2 matches as the sender of 2 and a recipient of 3 and 4.
            Call(form, "ApplyAdvancedSearch", null, null, "CD2", null);
            Assert.Equal(new long[] { 2, 3, 4 }, Shown(form));
            // The content match ignores case; AB1 is in all five messages, and only 2 mentions a
            // mirror.
            Call(form, "ApplyAdvancedSearch", null, null, "AB1", "MIRROR");
            Assert.Equal(new long[] { 2 }, Shown(form));
            // The total counts the five messages left after ZZ9 is ignored.
            Assert.Equal("Messages: 5 (1 shown)", Get<Label>(form, "lblSearchInfo").Text);
        }

        [Fact]
        public void PrintPageDrawsTheCurrentMessage()
        {
            var form = Open(ReviewMode.Review);
            var document = Get<PrintDocument>(form, "_printDocument");
            Bitmap Page()
            {
                var page = new Bitmap(400, 300);
                using var g = Graphics.FromImage(page);
                g.Clear(Color.White);
                Call(form, "PrintDocumentOnPrintPage", document, new PrintPageEventArgs(g, new Rectangle(10, 10, 380, 280), new Rectangle(0, 0, 400, 300), new PageSettings()));
                return page;
            }
            bool Same(Bitmap a, Bitmap b) => Enumerable.Range(0, 400).All(x => Enumerable.Range(0, 300).All(y => a.GetPixel(x, y) == b.GetPixel(x, y)));

            var last = Page();
            Assert.False(Same(last, new Bitmap(400, 300)));
            Key(form, Keys.Left);
            // Left moves to message 1, so the page changes; Right returns to 6 and to identical
            // pixels.
            Assert.False(Same(last, Page()));
            Key(form, Keys.Right);
            Assert.True(Same(last, Page()));
        }

        [Fact]
        public void AddressesBecomeLinksAndTheTextCanBeSelectedAndCopied()
        {
            var form = Open(ReviewMode.Review);
            Call(form, "ApplyAdvancedSearch", null, null, null, "mail");
            var text = Get<RichTextBox>(form, "rtbMessages");
            Assert.True(text.DetectUrls);
            // The e-mail address gains a mailto: prefix so that DetectUrls links it, while the www
            // address stays as typed.
            Assert.Contains("mail mailto:help@gtx.example or www.gtx.example", text.Text);

            var menu = text.ContextMenuStrip!.Items;
            // Menu item 2 selects the whole text, including the MSGID header, and item 0 copies
            // the selection.
            menu[2].PerformClick();
            Assert.Contains("MSGID: 4", text.SelectedText);
            Assert.Contains("mailto:help@gtx.example", text.SelectedText);
            menu[0].PerformClick();
            Assert.Equal(text.SelectedText, Clipboard.GetText());
        }

        [Fact]
        public void AppearanceAndWindowPlaceComeFromTheUiSettings()
        {
            var ui = UiSettingsService.Load();
            ui.ForeColorArgb = Color.DarkGreen.ToArgb();
            ui.BackColorArgb = Color.Ivory.ToArgb();
            UiSettingsService.Save(ui);

            var form = Open(ReviewMode.Review);
            var text = Get<RichTextBox>(form, "rtbMessages");
            Assert.Equal((Color.DarkGreen.ToArgb(), Color.Ivory.ToArgb()), (text.ForeColor.ToArgb(), text.BackColor.ToArgb()));
            form.Bounds = new Rectangle(40, 50, 900, 640);
            form.Close();

            // The bounds are shared across modes, so the Flagged window opens where the Review
            // window closed.
            Assert.Equal(new Rectangle(40, 50, 900, 640), Open(ReviewMode.Flagged).Bounds);
            // The last viewed oid for each mode is stored while the window is still open.
            Assert.Equal(6, UiSettingsService.Load().LastViewedOids["Flagged"]);
        }
    }
}
