using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using GTClientNew.Data;
using GTClientNew.Models;
using GTClientNew.Services;

namespace GTClientNew.UI
{
    /// <summary>
    /// The main window: opens every other window and keeps the local store filled with the
    /// server's new messages.
    /// </summary>
    public class frmMain : Form
    {
        // How often the server is asked for new messages after the first fetch on opening.
        private const int FetchIntervalMs = 30000;

        private readonly DatabaseService _db;
        private readonly AppSettingsModel _settings;
        private readonly ApiClient _api = new();
        private readonly System.Windows.Forms.Timer _fetchTimer = new() { Interval = FetchIntervalMs };
        private readonly List<frmReview> _reviewForms = new();
        private bool _fetching;
        private Label lblInbox;
        private Label lblStatus;

        public frmMain(DatabaseService db, AppSettingsModel settings)
        {
            _db = db;
            _settings = settings;

            InitializeComponents();
            RefreshInboxState();

            _fetchTimer.Tick += async (s, e) => await FetchMessagesAsync();
            Load += async (s, e) =>
            {
                _fetchTimer.Start();
                await FetchMessagesAsync();
            };
        }

        private void InitializeComponents()
        {
            Text = $"GTClientNew - {_settings.Code}";
            Size = new Size(560, 260);
            StartPosition = FormStartPosition.CenterScreen;
            MinimumSize = new Size(420, 220);

            var buttons = new FlowLayoutPanel
            {
                Dock = DockStyle.Fill,
                Padding = new Padding(10)
            };

            buttons.Controls.Add(NewButton("All Messages", (s, e) => OpenReview(ReviewMode.Review)));
            buttons.Controls.Add(NewButton("Direct", (s, e) => OpenReview(ReviewMode.Direct)));
            buttons.Controls.Add(NewButton("Inbox", (s, e) => OpenReview(ReviewMode.Send)));
            buttons.Controls.Add(NewButton("Flagged", (s, e) => OpenReview(ReviewMode.Flagged)));
            buttons.Controls.Add(NewButton("New Message", btnNewMessage_Click));
            buttons.Controls.Add(NewButton("Members", (s, e) => new frmMembers(_db, _settings).Show(this)));
            buttons.Controls.Add(NewButton("Archive", (s, e) => new frmArchive(_settings, _db).Show(this)));
            buttons.Controls.Add(NewButton("My Listings", (s, e) => new frmListings(_settings, _db).Show(this)));
            buttons.Controls.Add(NewButton("Exit", (s, e) => Close()));

            lblInbox = new Label
            {
                Dock = DockStyle.Top,
                Height = 30,
                Padding = new Padding(10, 8, 10, 0),
                Font = new Font(Font, FontStyle.Bold)
            };

            lblStatus = new Label
            {
                Dock = DockStyle.Bottom,
                Height = 24,
                Padding = new Padding(10, 0, 10, 4),
                ForeColor = Color.Gray,
                Text = "Connecting..."
            };

            // Fill is added first so the Top and Bottom labels dock before it takes what is left.
            Controls.Add(buttons);
            Controls.Add(lblInbox);
            Controls.Add(lblStatus);
        }

        private static Button NewButton(string text, EventHandler onClick)
        {
            var button = new Button { Text = text, Size = new Size(120, 36) };
            button.Click += onClick;
            return button;
        }

        private void OpenReview(ReviewMode mode)
        {
            var review = new frmReview(_db, _settings, mode, this);
            // Only open review windows are refreshed after a fetch.
            _reviewForms.Add(review);
            review.FormClosed += (s, e) => _reviewForms.Remove(review);
            review.Show(this);
        }

        private void btnNewMessage_Click(object? sender, EventArgs e)
        {
            using var frm = new frmSend(_settings, _db);
            frm.RegisterOnMessageSentHandler(OnMessageSentFromSendForm);
            frm.ShowDialog(this);
        }

        /// <summary>
        /// Stores the messages after LastOID and moves LastOID past them. A failure is shown and
        /// the next tick tries again, so an offline or deactivated start keeps what is stored.
        /// </summary>
        private async Task FetchMessagesAsync()
        {
            // A slow answer must not let the next tick start a second fetch of the same oids.
            if (_fetching) return;
            _fetching = true;

            try
            {
                var response = await _api.GetMessagesAsync(_settings.Code, _settings.AuthKey, _settings.LastOID);
                var messages = response?.messages ?? new List<MessageModel>();

                if (messages.Count > 0)
                {
                    _db.SaveMessages(messages);
                    _settings.LastOID = Math.Max(_settings.LastOID, messages.Max(m => m.oid));
                    _db.SaveSettings(_settings);
                }

                lblStatus.Text = $"{messages.Count} new message(s), checked at {DateTime.Now:HH:mm:ss}";
                lblStatus.ForeColor = Color.Gray;

                RefreshOpenViews();
            }
            catch (Exception ex)
            {
                lblStatus.Text = $"Could not fetch messages: {ex.GetBaseException().Message}";
                lblStatus.ForeColor = Color.Red;
            }
            finally
            {
                _fetching = false;
            }
        }

        /// <summary>
        /// Counts the unread messages to this code as the inbox view lists them: not to or from
        /// SYS, and not from an ignored sender.
        /// </summary>
        public void RefreshInboxState()
        {
            var ignored = UiSettingsService.Load().IgnoredIncomingCodes;
            var unread = _db.GetAllMessages(onlyUnread: true).Count(m =>
                !string.Equals(m.msgfrom, "SYS", StringComparison.OrdinalIgnoreCase) &&
                !string.Equals(m.msgto, "SYS", StringComparison.OrdinalIgnoreCase) &&
                string.Equals(m.msgto, _settings.Code, StringComparison.OrdinalIgnoreCase) &&
                !ignored.Any(code => string.Equals(code, m.msgfrom, StringComparison.OrdinalIgnoreCase)));

            lblInbox.Text = $"Inbox: {unread} unread message{(unread == 1 ? "" : "s")}";
        }

        /// <summary>
        /// Called by frmSend once a message is sent or edited and stored, so it shows at once.
        /// </summary>
        public void OnMessageSentFromSendForm(MessageModel message)
        {
            RefreshOpenViews();
        }

        private void RefreshOpenViews()
        {
            RefreshInboxState();
            foreach (var review in _reviewForms.ToList())
                review.RefreshMessages();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _fetchTimer.Dispose();
                _api.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
