using GTClientNew.Services;
using GTClientNew.UI;

namespace GTClientNew.Tests
{
    public class ArchiveTests : TestBase
    {
        [Fact]
        public void ArchivePageEncodesTheTextAndSetsTheOriginalApart()
        {
            using (var api = new ApiClient())
                Assert.True(api.SendMessageAsync("AB1", "key-ab1", "CD2", "<b>bold</b> & more").Result!.ok);

            // A fetch before the browser is ready tells it on the label and throws nothing out of
            // the async handler. The context goes in after the form, whose creation installs its
            // own; the marker runs after any throw that the handler posted.
            var early = new frmArchive(Settings, Db);
            var context = new RecordingContext();
            SynchronizationContext.SetSynchronizationContext(context);
            Call(early, "btnFetch_Click", null, EventArgs.Empty);
            Pump(() => Get<Label>(early, "lblInfo").Text.StartsWith("Error: "));
            var marker = false;
            context.Post(s => marker = true, null);
            Pump(() => marker);
            Assert.Null(context.Thrown);

            var form = new frmArchive(Settings, Db);
            form.Show();
            var view = Get<Microsoft.Web.WebView2.WinForms.WebView2>(form, "_webView");
            Pump(() => view.CoreWebView2 != null);
            Get<DateTimePicker>(form, "dtpSince").Value = DateTime.Today.AddDays(-60);
            Get<Button>(form, "btnFetch").PerformClick();
            Pump(() => Get<Button>(form, "btnPrint").Enabled);

            var page = view.Controls[0].Text;
            Assert.Contains("&lt;b&gt;bold&lt;/b&gt; &amp; more", page);
            Assert.DoesNotContain("<b>bold</b>", page);
            Assert.Contains("Sounds good, sending payment today.<div class='original'>Original message:", page);
            Assert.Contains("User: <b>AB1</b>", page);
            Get<Button>(form, "btnPrint").PerformClick();
        }

        /// <summary>
        /// The tests' context, keeping what a posted callback throws: Mono swallows it, where
        /// Windows shows it as the program's crash.
        /// </summary>
        private class RecordingContext : SynchronizationContext
        {
            private readonly WindowsFormsSynchronizationContext _inner = new();
            public Exception? Thrown;

            public override void Post(SendOrPostCallback d, object? state) =>
                _inner.Post(s => { try { d(s); } catch (Exception e) { Thrown = e; } }, state);
        }
    }
}
