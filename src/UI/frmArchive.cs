/*
 * Fetches a user's message archive from a given date through the API client and shows it as a
 * printable, searchable HTML page in an embedded WebView2 browser. The constructor builds a top
 * strip with a date picker, Fetch and Print buttons and a status label, and the form's Load event
 * then prepares the browser with its own user-data folder and a placeholder page. A Fetch click
 * sends the stored code and auth key with the date as yyyy-MM-dd, turns the returned JSON into one
 * HTML document through BuildArchiveHtml and navigates the browser to it. Print works on whatever
 * page the browser holds and is enabled only after a fetch has rendered a page. Escape closes the
 * form, and Dispose releases the browser and the API client.
 */
using System.Net;
using System.Text;
using System.Text.Json;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;
using GTClientNew.Models;
using GTClientNew.Services;
using GTClientNew.Data;

namespace GTClientNew.UI
{
    public class frmArchive : Form
    {
        /// <summary>
        /// Supplies the Code and AuthKey sent with every archive request.
        /// </summary>
        private readonly AppSettingsModel _settings;
        private readonly DatabaseService _db;
        /// <summary>
        /// Created with the form and disposed in Dispose, so each archive window owns its own
        /// client.
        /// </summary>
        private readonly ApiClient _api = new();

        private DateTimePicker dtpSince = null!;
        private Button btnFetch = null!;
        private Button btnPrint = null!;
        private Label lblInfo = null!;

        /// <summary>
        /// Its CoreWebView2 stays null until InitializeWebViewAsync has finished, so anything that
        /// touches the page must run after that.
        /// </summary>
        private Microsoft.Web.WebView2.WinForms.WebView2 _webView = null!;

        public frmArchive(AppSettingsModel settings, DatabaseService db)
        {
            _settings = settings;
            _db = db;

            this.Text = "Message Archive";
            this.Size = new Size(1280, 768);
            this.StartPosition = FormStartPosition.CenterScreen;
            this.MinimumSize = new Size(600, 400);
            this.KeyPreview = true;

            // --- TOP PANEL: Since filter + Fetch + Print ---
            var pnlTop = new Panel
            {
                Dock = DockStyle.Top,
                Height = 44,
                Padding = new Padding(8, 8, 8, 4)
            };

            var lblSince = new Label
            {
                Text = "Since:",
                AutoSize = true,
                Location = new Point(10, 12)
            };

            dtpSince = new DateTimePicker
            {
                Format = DateTimePickerFormat.Short,
                Value = DateTime.Today.AddMonths(-1),
                Location = new Point(60, 8),
                Width = 140
            };

            btnFetch = new Button
            {
                Text = "Fetch Archive",
                Location = new Point(210, 7),
                Width = 120,
                Height = 28
            };
            btnFetch.Click += btnFetch_Click;

            btnPrint = new Button
            {
                Text = "Print",
                Location = new Point(340, 7),
                Width = 80,
                Height = 28,
                Enabled = false
            };
            btnPrint.Click += btnPrint_Click;

            lblInfo = new Label
            {
                Text = "",
                AutoSize = true,
                Location = new Point(430, 12)
            };

            pnlTop.Controls.Add(lblSince);
            pnlTop.Controls.Add(dtpSince);
            pnlTop.Controls.Add(btnFetch);
            pnlTop.Controls.Add(btnPrint);
            pnlTop.Controls.Add(lblInfo);

            // --- WEB VIEW ---
            _webView = new Microsoft.Web.WebView2.WinForms.WebView2
            {
                Dock = DockStyle.Fill
            };

            // The Fill view is added before the top panel so that the panel docks first and takes
            // its strip, leaving the view only the space below it. In the other order the view
            // would fill the whole form and sit under the panel.
            this.Controls.Add(_webView);
            this.Controls.Add(pnlTop);

            // Initialization runs once the form is showing. A Fetch click before it completes hits
            // a null CoreWebView2 and only its catch block runs, so the status label shows the
            // error.
            this.Load += async (s, e) =>
            {
                await InitializeWebViewAsync();
            };
        }

        private async Task InitializeWebViewAsync()
        {
            try
            {
                // A fixed folder under the user's local application data holds the browser
                // profile. CreateDirectory does nothing if the folder already exists.
                string userData = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "GTClientNew",
                    "WebView2",
                    "UserData");

                Directory.CreateDirectory(userData);

                // A null browser folder makes WebView2 use the installed runtime and not a bundled
                // copy.
                var env = await CoreWebView2Environment.CreateAsync(
                    browserExecutableFolder: null,
                    userDataFolder: userData,
                    options: null);

                await _webView.EnsureCoreWebView2Async(env);

                _webView.CoreWebView2.NavigateToString(
                    "<html><body style='font-family:Segoe UI;padding:20px;color:#555;'>" +
                    "<h3>Select a date and click Fetch Archive</h3></body></html>");
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                // Only a COMException, which is what a missing runtime raises, is caught here. The
                // form then closes, because it cannot show anything without the browser.
                MessageBox.Show(this,
                    "Unable to initialize the embedded browser (WebView2).\r\n\r\n" +
                    "Please make sure the Microsoft Edge WebView2 Runtime is installed.\r\n\r\n" +
                    "Details: " + ex.Message,
                    "Web View Error",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);

                this.Close();
            }
        }

        private async void btnFetch_Click(object sender, EventArgs e)
        {
            // Both buttons are turned off for the whole awaited request so a second fetch cannot
            // overlap it. The finally block turns Fetch back on, while Print comes back only on
            // success.
            btnFetch.Enabled = false;
            btnPrint.Enabled = false;
            lblInfo.Text = "Fetching archive...";

            try
            {
                // Only the calendar date is sent; the time of day in the picker is dropped.
                string since = dtpSince.Value.ToString("yyyy-MM-dd");
                var json = await _api.GetArchiveAsync(_settings.Code, _settings.AuthKey, since);

                // An empty or whitespace reply gets a red notice, and Print stays disabled.
                if (string.IsNullOrWhiteSpace(json))
                {
                    lblInfo.Text = "No archive data returned.";
                    _webView.CoreWebView2.NavigateToString(
                        "<html><body style='font-family:Segoe UI;padding:20px;color:#c00;'><h3>No archive data returned for this date.</h3></body></html>");
                    return;
                }

                // Malformed JSON makes the deserializer throw here, and the catch below reports
                // it.
                string html = BuildArchiveHtml(json, since);
                _webView.CoreWebView2.NavigateToString(html);

                // Also reached when the archive holds no messages, so the "No messages found" page
                // can be printed too.
                btnPrint.Enabled = true;

                lblInfo.Text = "Archive loaded (since " + since + ").";
            }
            catch (Exception ex)
            {
                lblInfo.Text = "Error: " + ex.Message;
                // The browser may be what failed: before it is ready there is no page to show the
                // error on, and the label alone tells it.
                _webView.CoreWebView2?.NavigateToString(
                    "<html><body style='font-family:Segoe UI;padding:20px;color:#c00;'>" +
                    "<h3>Error fetching archive</h3><p>" + WebUtility.HtmlEncode(ex.Message) + "</p></body></html>");
            }
            finally
            {
                btnFetch.Enabled = true;
            }
        }

        private async void btnPrint_Click(object sender, EventArgs e)
        {
            try
            {
                // Opens the browser's own print dialog for the current page. The page's print CSS
                // hides the search controls and any cards the search has hidden.
                await _webView.CoreWebView2.ExecuteScriptAsync("window.print();");
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, "Unable to print: " + ex.Message, "Print Error",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Builds a printable HTML document from the archive JSON.
        /// </summary>
        private static string BuildArchiveHtml(string json, string since)
        {
            // Case-insensitive matching lets JSON keys such as "User" or "MSG" fill the lowercase
            // properties.
            var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
            var data = JsonSerializer.Deserialize<ArchiveResponse>(json, options);

            // A JSON null, a missing list or an empty list all give the short notice page; count
            // is not consulted here.
            if (data?.messages == null || data.messages.Count == 0)
            {
                return "<html><body style='font-family:Segoe UI;padding:20px;color:#555;'>" +
                    "<h3>No messages found since " + Encode(since) + "</h3></body></html>";
            }

            var sb = new StringBuilder();
            sb.Append(@"<html>
<head>
<style>
    body {
        font-family: 'Segoe UI', Tahoma, sans-serif;
        margin: 0; padding: 20px;
        background: #f5f5f5; color: #333;
    }
    h2 { margin-bottom: 4px; }
    .summary { color: #666; margin-bottom: 16px; font-size: 14px; }
    .search-bar {
        display: flex;
        align-items: center;
        gap: 8px;
        margin-bottom: 16px;
    }
    .search-bar input[type=""text""] {
        flex: 1;
        max-width: 400px;
        padding: 6px 10px;
        font-size: 14px;
        border: 1px solid #ccc;
        border-radius: 4px;
        outline: none;
    }
    .search-bar input[type=""text""]:focus {
        border-color: #2b579a;
    }
    .search-bar button {
        padding: 6px 16px;
        font-size: 14px;
        background: #2b579a;
        color: #fff;
        border: none;
        border-radius: 4px;
        cursor: pointer;
    }
    .search-bar button:hover {
        background: #1e3f73;
    }
    .search-bar .clear-btn {
        background: #888;
    }
    .search-bar .clear-btn:hover {
        background: #666;
    }
    .search-info {
        font-size: 13px;
        color: #666;
        margin-bottom: 12px;
        display: none;
    }
    .msg-card {
        background: #fff;
        border: 1px solid #ddd;
        border-radius: 6px;
        margin-bottom: 12px;
        overflow: hidden;
    }
    .msg-card.hidden {
        display: none;
    }
    .msg-header {
        background: #2b579a;
        color: #fff;
        padding: 8px 14px;
        font-size: 13px;
        display: flex;
        justify-content: space-between;
        align-items: center;
    }
    .msg-header .from-to { font-weight: bold; }
    .msg-header .date { font-size: 12px; opacity: 0.85; }
    .msg-body {
        padding: 12px 14px;
        font-size: 14px;
        white-space: pre-wrap;
        word-wrap: break-word;
        line-height: 1.5;
    }
    .msg-body .original {
        border-top: 1px solid #ddd;
        margin-top: 8px;
        padding-top: 8px;
        color: #777;
        font-size: 13px;
    }
    @media print {
        body { background: #fff; padding: 10px; }
        .search-bar, .search-info { display: none !important; }
        .msg-card { break-inside: avoid; border: 1px solid #999; }
        .msg-card.hidden { display: none !important; }
        .msg-header { background: #2b579a !important; -webkit-print-color-adjust: exact; print-color-adjust: exact; }
    }
</style>
</head>
<body>");

            sb.Append("<h2>Message Archive</h2>");
            // The Messages figure is the server's count field as sent, not the number of cards
            // rendered below.
            sb.AppendFormat(
                "<div class='summary'>User: <b>{0}</b> &nbsp;|&nbsp; " +
                "Since: <b>{1}</b> &nbsp;|&nbsp; " +
                "Messages: <b>{2}</b></div>",
                Encode(data.user ?? ""),
                Encode(since),
                data.count);

            // --- Search Bar ---
            sb.Append(@"<div class=""search-bar"">
    <input type=""text"" id=""searchInput"" placeholder=""Search messages..."" onkeydown=""if(event.key==='Enter') searchMessages();"" />
    <button onclick=""searchMessages()"">Search</button>
    <button class=""clear-btn"" onclick=""clearSearch()"">Clear</button>
</div>
<div class=""search-info"" id=""searchInfo""></div>");

            // Each message becomes one card. Sender, recipient, date and body are all
            // HTML-encoded, so any markup in a message appears as text.
            foreach (var m in data.messages)
            {
                string dateStr = FormatDate(m.dt);
                string body = m.msg ?? string.Empty;

                // Split off "Original message:" content into its own section
                int splitIdx = body.IndexOf("----------------------------------------\nOriginal message:\n", StringComparison.Ordinal);
                if (splitIdx < 0)
                    splitIdx = body.IndexOf("----------------------------------------\r\nOriginal message:\r\n", StringComparison.Ordinal);

                sb.Append("<div class='msg-card'>");

                sb.Append("<div class='msg-header'>");
                sb.AppendFormat("<span class='from-to'>From: {0} &nbsp;&rarr;&nbsp; To: {1}</span>",
                    Encode(m.msgfrom), Encode(m.msgto));
                sb.AppendFormat("<span class='date'>{0}</span>", Encode(dateStr));
                sb.Append("</div>");

                sb.Append("<div class='msg-body'>");
                // The test is > 0 and not >= 0, so a body that starts with the separator has no
                // new text before it and is shown whole in one block.
                if (splitIdx > 0)
                {
                    // For "Thanks\n\n" followed by the dashes line, "Original message:" and "Hi"
                    // on LF lines, newPart is "Thanks" after TrimEnd removes the blank lines, and
                    // origPart is "Original message:\nHi".
                    string newPart = body.Substring(0, splitIdx).TrimEnd();
                    // Skips the separator line up to its line feed, in the LF and the CRLF form.
                    string origPart = body.Substring(body.IndexOf('\n', splitIdx) + 1);
                    sb.Append(Encode(newPart));
                    sb.Append("<div class='original'>");
                    sb.Append(Encode(origPart));
                    sb.Append("</div>");
                }
                else
                {
                    sb.Append(Encode(body));
                }
                sb.Append("</div>");

                sb.Append("</div>");
            }

            // --- In-document search script ---
            sb.Append(@"<script>
    function searchMessages() {
        var query = document.getElementById('searchInput').value.toLowerCase().trim();
        var cards = document.querySelectorAll('.msg-card');
        var info = document.getElementById('searchInfo');
        var visible = 0;
        var total = cards.length;

        cards.forEach(function(card) {
            if (!query) {
                card.classList.remove('hidden');
                visible++;
                return;
            }
            var text = card.textContent.toLowerCase();
            if (text.indexOf(query) >= 0) {
                card.classList.remove('hidden');
                visible++;
            } else {
                card.classList.add('hidden');
            }
        });

        if (query) {
            info.textContent = 'Showing ' + visible + ' of ' + total + ' messages matching ""' + query + '""';
            info.style.display = 'block';
        } else {
            info.style.display = 'none';
        }
    }

    function clearSearch() {
        document.getElementById('searchInput').value = '';
        searchMessages();
        document.getElementById('searchInput').focus();
    }
</script>");

            sb.Append("</body></html>");
            return sb.ToString();
        }

        /// <summary>
        /// Null turns into an empty string, so missing fields render as blanks.
        /// </summary>
        private static string Encode(string? text)
        {
            return WebUtility.HtmlEncode(text ?? string.Empty);
        }

        /// <summary>
        /// Blank input gives an empty string, and text that does not parse is returned unchanged
        /// and later encoded by the caller. DateTimeOffset.TryParse also accepts strings with no
        /// offset and reads them as local time, so most parseable values take the first branch,
        /// while a value carrying an offset is shifted into the machine's time zone. Output uses a
        /// 12-hour clock with AM/PM.
        /// </summary>
        private static string FormatDate(string? dt)
        {
            if (string.IsNullOrWhiteSpace(dt))
                return "";
            if (DateTimeOffset.TryParse(dt, out var parsed))
                return parsed.LocalDateTime.ToString("MMM dd, yyyy hh:mm:ss tt");
            if (DateTime.TryParse(dt, out var local))
                return local.ToString("MMM dd, yyyy hh:mm:ss tt");
            return dt;
        }

        /// <summary>
        /// Escape is handled at the command-key stage and closes the form; every other key goes on
        /// to normal processing.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (keyData == Keys.Escape)
            {
                this.Close();
                return true;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        /// <summary>
        /// Only the browser and the API client, which this form creates, are released here; the
        /// database service is passed in and is not disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _webView?.Dispose();
                _api?.Dispose();
            }
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// DTO for the archive response.
    /// </summary>
    internal class ArchiveResponse
    {
        /// <summary>
        /// Lowercase names follow the JSON keys. count feeds the summary line and messages the
        /// cards.
        /// </summary>
        public string? user { get; set; }
        public string? since { get; set; }
        public int count { get; set; }
        public List<ArchiveMessage>? messages { get; set; }
    }

    internal class ArchiveMessage
    {
        /// <summary>
        /// dt stays a string and is only turned into a date for display by FormatDate.
        /// </summary>
        public string? msgfrom { get; set; }
        public string? msgto { get; set; }
        public string? msg { get; set; }
        public string? dt { get; set; }
    }
}
