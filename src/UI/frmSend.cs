using System;
using System.Drawing;
using System.Windows.Forms;
using GTClientNew.Data;
using GTClientNew.Models;
using GTClientNew.Services;

namespace GTClientNew.UI
{
    /// <summary>
    /// Writes a new message, answers one, or edits one's own sent message (SetEditMessage).
    /// </summary>
    public class frmSend : Form
    {
        // The line frmArchive splits a reply on, to show the original apart from the answer.
        private const string ReplySeparator = "----------------------------------------";

        private readonly AppSettingsModel _settings;
        private readonly DatabaseService _db;
        private readonly ApiClient _api = new();
        private MessageModel? _editMessage;
        private Action<MessageModel>? _onMessageSent;
        private TextBox txtTo;
        private TextBox txtBody;
        private Button btnSend;
        private Button btnCancel;
        private Label lblStatus;

        public frmSend(AppSettingsModel settings, DatabaseService db)
        {
            _settings = settings;
            _db = db;
            InitializeComponents();
        }

        /// <summary>
        /// A reply goes to the sender of replyTo; the body starts with an empty line for the answer,
        /// followed by the original under the separator.
        /// </summary>
        public frmSend(AppSettingsModel settings, DatabaseService db, MessageModel replyTo) : this(settings, db)
        {
            Text = "Reply";
            txtTo.Text = replyTo.msgfrom?.Trim() ?? string.Empty;
            txtBody.Text = ToDisplay("\n" + ReplySeparator + "\nOriginal message:\n" + replyTo.msg);
            // The caret waits on the empty first line.
            Shown += (s, e) => { txtBody.Focus(); txtBody.Select(0, 0); };
        }

        private void InitializeComponents()
        {
            Text = "New Message";
            Size = new Size(640, 460);
            StartPosition = FormStartPosition.CenterParent;
            MinimumSize = new Size(400, 300);

            // The panels' parts are docked, not anchored: a panel is not yet its docked width here.
            var topPanel = new Panel { Dock = DockStyle.Top, Height = 40, Padding = new Padding(10, 9, 10, 0) };
            var lblTo = new Label { Text = "To:", Width = 40, Dock = DockStyle.Left };
            txtTo = new TextBox { Dock = DockStyle.Fill };
            topPanel.Controls.AddRange(new Control[] { txtTo, lblTo });

            txtBody = new TextBox
            {
                Dock = DockStyle.Fill,
                Multiline = true,
                AcceptsReturn = true,
                ScrollBars = ScrollBars.Vertical
            };

            var bottomPanel = new Panel { Dock = DockStyle.Bottom, Height = 46, Padding = new Padding(10, 8, 10, 8) };
            lblStatus = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleLeft, ForeColor = Color.Red };
            btnSend = new Button { Text = "Send", Width = 80, Dock = DockStyle.Right };
            btnSend.Click += btnSend_Click;
            btnCancel = new Button { Text = "Cancel", Width = 80, Dock = DockStyle.Right, DialogResult = DialogResult.Cancel };
            bottomPanel.Controls.AddRange(new Control[] { lblStatus, btnSend, btnCancel });

            CancelButton = btnCancel;
            // Fill first, so the top and bottom panels dock before the body takes the rest.
            Controls.Add(txtBody);
            Controls.Add(topPanel);
            Controls.Add(bottomPanel);
        }

        /// <summary>
        /// Sending then replaces this message's body on the server under the same oid; the
        /// recipients stay as they were.
        /// </summary>
        public void SetEditMessage(MessageModel message)
        {
            _editMessage = message;
            Text = "Edit Message";
            txtTo.Text = message.msgto ?? string.Empty;
            txtTo.ReadOnly = true;
            txtBody.Text = ToDisplay(message.msg ?? string.Empty);
        }

        public void RegisterOnMessageSentHandler(Action<MessageModel> handler)
        {
            _onMessageSent = handler;
        }

        private async void btnSend_Click(object? sender, EventArgs e)
        {
            var to = txtTo.Text.Trim();
            // Bodies are sent with plain line feeds, the form the archive page splits on.
            var body = txtBody.Text.Replace("\r\n", "\n");

            if (to.Length == 0)
            {
                lblStatus.Text = "Enter a recipient code.";
                return;
            }
            if (string.IsNullOrWhiteSpace(body))
            {
                lblStatus.Text = "Enter a message.";
                return;
            }

            btnSend.Enabled = false;
            lblStatus.Text = "Sending...";

            try
            {
                var response = _editMessage != null
                    ? await _api.EditMessageAsync(_settings.Code, _settings.AuthKey, _editMessage.oid, body)
                    : await _api.SendMessageAsync(_settings.Code, _settings.AuthKey, to, body);

                if (response == null || !response.ok)
                {
                    lblStatus.Text = response?.error ?? "No response from server";
                    return;
                }

                // Stored under the oid and date the server gave, keeping an edited message's
                // local read and flag marks.
                var message = new MessageModel
                {
                    oid = response.oid,
                    msgfrom = _editMessage?.msgfrom ?? _settings.Code,
                    msgto = to,
                    msg = body,
                    dt = response.dt,
                    isread = _editMessage?.isread ?? false,
                    isflag = _editMessage?.isflag ?? false
                };
                _db.SaveMessages(new[] { message });

                _onMessageSent?.Invoke(message);
                DialogResult = DialogResult.OK;
                Close();
            }
            catch (Exception ex)
            {
                lblStatus.Text = $"Error: {ex.GetBaseException().Message}";
            }
            finally
            {
                btnSend.Enabled = true;
            }
        }

        // Multiline text boxes on Windows break lines only at CR LF.
        private static string ToDisplay(string text) =>
            text.Replace("\r\n", "\n").Replace("\n", Environment.NewLine);

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _api.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
