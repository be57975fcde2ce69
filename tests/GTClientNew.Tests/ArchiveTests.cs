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
    }
}
