/*
 * Shows stored messages one at a time in a read-only rich text box, and lets the user step
 * through, search, flag, print and reply to them. The constructor loads UI settings and then calls
 * LoadMessages. LoadMessages pulls every message from the database, narrows the set by the
 * ReviewMode given at construction, drops ignored senders and copies the result into _filtered.
 * _filtered and _currentIndex are the shared state that the navigation, print, flag, reply and
 * member handlers read, and each of them checks the index against _filtered before using it.
 * ShowMessageAndMarkRead draws a message, remembers its oid for the current mode in the UI
 * settings, and marks it read when the mode rules allow.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Diagnostics;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Drawing.Printing;
using GTClientNew.Models;
using GTClientNew.Data;
using GTClientNew.Services;

namespace GTClientNew.UI
{
    public partial class frmReview : Form
    {
        /// <summary>
        /// Matches address-like text: a local part, @, a dotted domain and a final part of at least
        /// two letters. It is used both to find addresses in message bodies and to decide whether a
        /// clicked link is a bare address.
        /// </summary>
        private static readonly Regex EmailRegex = new Regex(
            @"[a-zA-Z0-9._%+-]+@[a-zA-Z0-9.-]+\.[a-zA-Z]{2,}",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        private readonly DatabaseService _db;
        private readonly AppSettingsModel _settings;
        private readonly ReviewMode _mode;
        /// <summary>
        /// Filled by GetMembers on first use and then reused while the form lives, so member
        /// changes made after that are not seen by this window.
        /// </summary>
        private List<MemberModel>? _cachedMembers;
        /// <summary>
        /// Optional; when set, it is told about sent messages and about changes to read state.
        /// </summary>
        private readonly frmMain? _mainForm;

        /// <summary>
        /// _messages holds the mode-filtered set and _filtered holds the subset being browsed.
        /// Searches rebuild _filtered from _messages and never change _messages, so clearing a
        /// search brings back the full set.
        /// </summary>
        private List<MessageModel> _messages = new();
        private List<MessageModel> _filtered = new();
        /// <summary>
        /// Index into _filtered of the shown message; -1 when _filtered is empty. Handlers must
        /// check it against _filtered.Count before indexing.
        /// </summary>
        private int _currentIndex = -1;
        private bool _onlyFlagged;
        private readonly PrintDocument _printDocument = new();
        private UiSettingsModel _uiSettings = new();
        private ContextMenuStrip? _messageContextMenu;
        /// <summary>
        /// Created lazily by AppendFormattedMessage and AppendLineWithEmailLinks and then reused,
        /// so font settings are read only once per window.
        /// </summary>
        private Font? _baseFont, _headerFont, _linkFont;

        public frmReview(DatabaseService db, AppSettingsModel settings, ReviewMode mode, frmMain? mainForm = null)
        {
            // Must run first, because it creates every control field used below.
            InitializeComponent();
            _db = db;
            _settings = settings;
            _mode = mode;
            _onlyFlagged = false;
            _mainForm = mainForm;

            KeyPreview = true;
            btnFirst.Click += btnFirst_Click;
            btnPrev.Click += btnPrev_Click;
            btnNext.Click += btnNext_Click;
            btnLast.Click += btnLast_Click;
            btnSearch.Click += btnSearch_Click;
            txtSearch.TextChanged += txtSearch_TextChanged;
            btnFlagged.Click += btnFlagged_Click;
            btnPrint.Click += btnPrint_Click;
            // Settings are loaded before LoadMessages because ignored senders, the last-viewed oid
            // and the header colors all come from _uiSettings.
            _uiSettings = UiSettingsService.Load();
            ApplyUiSettings(_uiSettings);
            // Restores the saved window placement; the matching Save runs in
            // frmReview_FormClosing.
            FormLayoutHelper.Restore(this, _uiSettings);

            if (rtbMessages != null)
            {
                // DetectUrls makes the mailto: text written by InsertMailtoLink clickable and
                // sends those clicks to rtbMessages_LinkClicked.
                rtbMessages.DetectUrls = true;
                rtbMessages.LinkClicked += rtbMessages_LinkClicked;
                SetupMessageContextMenu();
            }
            KeyDown += frmReview_KeyDown;
            FormClosing += frmReview_FormClosing;

            // Wired before LoadMessages so the print preview always finds a page handler.
            _printDocument.PrintPage += PrintDocumentOnPrintPage;
            // Loading runs inside the constructor, so the first message is already shown, saved as
            // last viewed and possibly marked read before the form appears.
            LoadMessages();
        }

        /// <summary>
        /// Builds the right-click menu for the message box. The Opening handler checks the
        /// selection each time the menu opens, so Copy is enabled only while text is selected.
        /// </summary>
        private void SetupMessageContextMenu()
        {
            _messageContextMenu = new ContextMenuStrip();

            var copyItem = new ToolStripMenuItem("Copy", null, OnCopyClick)
            {
                ShortcutKeys = Keys.Control | Keys.C,
                ShowShortcutKeys = true
            };

            var selectAllItem = new ToolStripMenuItem("Select All", null, OnSelectAllClick)
            {
                ShortcutKeys = Keys.Control | Keys.A,
                ShowShortcutKeys = true
            };

            _messageContextMenu.Items.Add(copyItem);
            _messageContextMenu.Items.Add(new ToolStripSeparator());
            _messageContextMenu.Items.Add(selectAllItem);

            _messageContextMenu.Opening += (_, _) =>
            {
                copyItem.Enabled = rtbMessages.SelectionLength > 0;
            };

            rtbMessages.ContextMenuStrip = _messageContextMenu;
        }

        /// <summary>
        /// Copies only the current selection and does nothing when the selection is empty.
        /// </summary>
        private void OnCopyClick(object? sender, EventArgs e)
        {
            if (rtbMessages.SelectionLength > 0)
            {
                Clipboard.SetText(rtbMessages.SelectedText);
            }
        }

        /// <summary>
        /// Selects the whole rendered view, header lines included, and focuses the box so the
        /// selection shows.
        /// </summary>
        private void OnSelectAllClick(object? sender, EventArgs e)
        {
            rtbMessages.SelectAll();
            rtbMessages.Focus();
        }

        private void frmReview_FormClosing(object? sender, FormClosingEventArgs e)
        {
            FormLayoutHelper.Save(this, _uiSettings);
        }

        /// <summary>
        /// Sets the default font and colors of the message box; text appended later by
        /// AppendFormattedMessage uses its own cached fonts instead.
        /// </summary>
        private void ApplyUiSettings(UiSettingsModel settings)
        {
            if (rtbMessages == null)
                return;
            rtbMessages.Font = new Font(settings.FontName, settings.FontSize, settings.FontStyle);
            rtbMessages.ForeColor = Color.FromArgb(settings.ForeColorArgb);
            rtbMessages.BackColor = Color.FromArgb(settings.BackColorArgb);
        }

        /// <summary>
        /// Handles a click in three steps. A mailto: link opens in the shell's mail handler, a bare
        /// address without :// gets mailto: added in front, and any other text goes through
        /// NormalizeUrl before it is opened. Each branch returns after its own attempt, so at most
        /// one process start is tried per click.
        /// </summary>
        private void rtbMessages_LinkClicked(object? sender, LinkClickedEventArgs e)
        {
            var link = e.LinkText ?? string.Empty;

            // Handle mailto links or plain email addresses
            if (link.StartsWith("mailto:", StringComparison.OrdinalIgnoreCase))
            {
                try
                {
                    Process.Start(new ProcessStartInfo
                    {
                        FileName = link,
                        UseShellExecute = true
                    });
                }
                catch (Exception ex)
                {
                    MessageBox.Show(this, "Unable to open email client: " + ex.Message, "Email", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                return;
            }

            // The :// check keeps a web link that happens to contain an @ from being handled as a
            // mail address.
            if (EmailRegex.IsMatch(link) && !link.Contains("://"))
            {
                try
                {
                    Process.Start(new ProcessStartInfo
                    {
                        FileName = "mailto:" + link,
                        UseShellExecute = true
                    });
                }
                catch (Exception ex)
                {
                    MessageBox.Show(this, "Unable to open email client: " + ex.Message, "Email", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                return;
            }

            // Handle http/https and www links
            var url = NormalizeUrl(link);
            if (string.IsNullOrWhiteSpace(url))
            {
                MessageBox.Show(this, "Invalid link.", "Link", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            try
            {
                Process.Start(new ProcessStartInfo
                {
                    FileName = url,
                    UseShellExecute = true
                });
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, "Unable to open link: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private static string? NormalizeUrl(string? linkText)
        {
            if (Uri.TryCreate(linkText, UriKind.Absolute, out var uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
            {
                return uri.ToString();
            }

            if (Uri.TryCreate("https://" + linkText, UriKind.Absolute, out var httpsUri))
                return httpsUri.ToString();

            return null;
        }

        /// <summary>
        /// Opens the member dialog for the sender of the shown message; the sender code is trimmed
        /// and is preselected only when it is not blank.
        /// </summary>
        private void btnMembers_Click(object? sender, EventArgs e)
        {
            if (_filtered.Count == 0 || _currentIndex < 0 || _currentIndex >= _filtered.Count)
            {
                MessageBox.Show(this, "No message selected.", "Members", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            var code = _filtered[_currentIndex].msgfrom?.Trim();
            using var memberForm = new frmMembers(_db, _settings);
            memberForm.StartPosition = FormStartPosition.CenterParent;
            if (!string.IsNullOrWhiteSpace(code))
            {
                memberForm.PreSelectCode(code);
            }
            memberForm.ShowDialog(this);
        }

        private void frmReview_KeyDown(object? sender, KeyEventArgs e)
        {
            // View-only: no editing shortcuts here.
        }

        /// <summary>
        /// Escape closes the window from anywhere, the search box included. While the search box
        /// has focus, every other key goes to it so letters and arrows edit text. Otherwise Up goes
        /// to the previous message, Down to the next, Left to the first and Right to the last.
        /// Plain S, M and R open search, members and reply; keyData includes modifiers, so Shift+S
        /// or Ctrl+R match none of these cases.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (keyData == Keys.Escape)
            {
                Close();
                return true;
            }

            if (txtSearch != null && txtSearch.Focused)
                return base.ProcessCmdKey(ref msg, keyData);

            switch (keyData)
            {
                case Keys.Up:
                    btnPrev_Click(this, EventArgs.Empty);
                    return true;
                case Keys.Down:
                    btnNext_Click(this, EventArgs.Empty);
                    return true;
                case Keys.Left:
                    btnFirst_Click(this, EventArgs.Empty);
                    return true;
                case Keys.Right:
                    btnLast_Click(this, EventArgs.Empty);
                    return true;
                case Keys.S:
                    btnSearch_Click(this, EventArgs.Empty);
                    return true;
                case Keys.M:
                    btnMembers_Click(this, EventArgs.Empty);
                    return true;
                case Keys.R:
                    btnReply_Click(this, EventArgs.Empty);
                    return true;
                default:
                    return base.ProcessCmdKey(ref msg, keyData);
            }
        }

        /// <summary>
        /// Opens the send form in edit mode when the shown message was sent from the user's own
        /// code, and otherwise as a reply built from the shown message. Both paths hook up the main
        /// form's sent handler when a main form was supplied.
        /// </summary>
        private void btnReply_Click(object? sender, EventArgs e)
        {
            if (_filtered.Count == 0 || _currentIndex < 0 || _currentIndex >= _filtered.Count)
                return;

            var current = _filtered[_currentIndex];
            if (IsEditableOutgoingMessage(current))
            {
                using var frm = new frmSend(_settings, _db);
                frm.SetEditMessage(current);
                if (_mainForm != null)
                    frm.RegisterOnMessageSentHandler(_mainForm.OnMessageSentFromSendForm);
                frm.ShowDialog(this);
            }
            else
            {
                using var frm = new frmSend(_settings, _db, current);
                if (_mainForm != null)
                    frm.RegisterOnMessageSentHandler(_mainForm.OnMessageSentFromSendForm);
                frm.ShowDialog(this);
            }
        }

        /// <summary>
        /// The preview dialog drives _printDocument, which in turn calls PrintDocumentOnPrintPage;
        /// the index check here only stops an empty preview from opening.
        /// </summary>
        private void btnPrint_Click(object? sender, EventArgs e)
        {
            if (_filtered.Count == 0 || _currentIndex < 0 || _currentIndex >= _filtered.Count)
            {
                MessageBox.Show(this, "No message selected to print.", "Print", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            using var preview = new PrintPreviewDialog
            {
                Document = _printDocument,
                Width = 800,
                Height = 600,
                Text = "Print Message"
            };

            try
            {
                preview.ShowDialog(this);
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, "Unable to print: " + ex.Message, "Print Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Prints the shown message as one plain text block. All text is drawn into the margin
        /// rectangle and the job ends after this page, so text past the bottom margin does not go
        /// onto another page.
        /// </summary>
        private void PrintDocumentOnPrintPage(object? sender, PrintPageEventArgs e)
        {
            if (_filtered.Count == 0 || _currentIndex < 0 || _currentIndex >= _filtered.Count)
                return;

            var message = _filtered[_currentIndex];
            var builder = new StringBuilder();
            builder.AppendLine("Message");
            builder.AppendLine("------------------------------");
            builder.AppendLine($"From : {message.msgfrom}");
            builder.AppendLine($"To   : {message.msgto}");
            builder.AppendLine($"OID  : {message.oid}");
            // A dt field that cannot be parsed is printed as the current time instead of failing.
            if (!DateTime.TryParse(message.dt, out var dtValue))
                dtValue = DateTime.Now;
            builder.AppendLine($"Date : {dtValue:MM-dd-yyyy HH:mm:ss}");
            builder.AppendLine();
            builder.AppendLine("Body:");
            builder.AppendLine(message.msg ?? string.Empty);

            // The font is disposed after drawing, because the page needs it only for this call.
            using var font = new Font("Segoe UI", 10f);
            var rect = new RectangleF(e.MarginBounds.Left, e.MarginBounds.Top, e.MarginBounds.Width, e.MarginBounds.Height);
            e.Graphics.DrawString(builder.ToString(), font, Brushes.Black, rect);
            e.HasMorePages = false;
        }

        /// <summary>
        /// Keeps only the messages this mode shows, always sorted by ascending oid, so index 0 is
        /// the oldest and the last index is the newest. Direct and Send both drop any message from
        /// or to the SYS code. Direct keeps messages from or to the user's own code, Send keeps
        /// unread ones addressed to it, Flagged keeps flagged ones and Review keeps all.
        /// </summary>
        private void LoadMessages()
        {
            _messages = _db.GetAllMessages(false, false);

            // A missing own code becomes empty, so Direct and Send then match only messages whose
            // sender or recipient is an empty string.
            var code = _settings.Code ?? string.Empty;
            switch (_mode)
            {
                case ReviewMode.Review:
                    Text = "Review - All Messages";
                    _messages = _messages.OrderBy(m => m.oid).ToList();
                    break;
                case ReviewMode.Direct:
                    Text = "Review - Direct Messages";
                    _messages = _messages
                        .Where(m => !string.Equals(m.msgfrom, "SYS", StringComparison.OrdinalIgnoreCase) &&
                                    !string.Equals(m.msgto, "SYS", StringComparison.OrdinalIgnoreCase) &&
                                    (string.Equals(m.msgfrom, code, StringComparison.OrdinalIgnoreCase) ||
                                     string.Equals(m.msgto, code, StringComparison.OrdinalIgnoreCase)))
                        .OrderBy(m => m.oid)
                        .ToList();
                    break;
                case ReviewMode.Send:
                    Text = "Review - Inbox (Unread To Me)";
                    _messages = _messages
                        .Where(m => !string.Equals(m.msgfrom, "SYS", StringComparison.OrdinalIgnoreCase) &&
                                    !string.Equals(m.msgto, "SYS", StringComparison.OrdinalIgnoreCase) &&
                                    string.Equals(m.msgto, code, StringComparison.OrdinalIgnoreCase) &&
                                    !m.isread)
                        .OrderBy(m => m.oid)
                        .ToList();
                    break;
                case ReviewMode.Flagged:
                    Text = "Review - Flagged Messages";
                    _messages = _messages
                        .Where(m => m.isflag)
                        .OrderBy(m => m.oid)
                        .ToList();
                    break;
            }

            _messages = _messages.Where(m => !IsIgnoredIncoming(m)).ToList();
            _filtered = new List<MessageModel>(_messages);
            // Reopens the message last viewed in this mode if it is still in the list, and
            // otherwise falls back to the newest. Example: a saved oid 42 at position 3 of 10
            // gives index 3; if oid 42 is no longer listed, index 9 is used.
            var lastOid = GetLastViewedOid();
            var lastIndex = lastOid > 0 ? _filtered.FindIndex(m => m.oid == lastOid) : -1;

            if (_filtered.Count > 0)
            {
                _currentIndex = lastIndex >= 0 ? lastIndex : _filtered.Count - 1;
                // Showing through ShowMessageAndMarkRead also writes the saved oid back and may
                // mark the message read.
                ShowMessageAndMarkRead(_filtered[_currentIndex]);
            }
            else
            {
                _currentIndex = -1;
                rtbMessages?.Clear();
            }

            UpdateSearchInfo();
        }

        /// <summary>
        /// Reloads from the database while keeping the shown message selected by its oid. Unlike
        /// navigation, it draws with ShowMessage, so a refresh never marks anything read and never
        /// updates the last-viewed oid.
        /// </summary>
        public void RefreshMessages()
        {
            // May be called from a non-UI thread; BeginInvoke queues the call on the form's thread
            // and returns at once.
            if (InvokeRequired)
            {
                BeginInvoke(new Action(RefreshMessages));
                return;
            }

            // 0 stands for no current message, so the oid lookup below is skipped.
            var currentOid = _filtered.Count > 0 && _currentIndex >= 0 && _currentIndex < _filtered.Count
                ? _filtered[_currentIndex].oid
                : 0L;

            _messages = _db.GetAllMessages(false, false);

            var code = _settings.Code ?? string.Empty;
            // Same mode filters as LoadMessages, except that the window title is left unchanged.
            switch (_mode)
            {
                case ReviewMode.Review:
                    _messages = _messages.OrderBy(m => m.oid).ToList();
                    break;
                case ReviewMode.Direct:
                    _messages = _messages
                        .Where(m => !string.Equals(m.msgfrom, "SYS", StringComparison.OrdinalIgnoreCase) &&
                                    !string.Equals(m.msgto, "SYS", StringComparison.OrdinalIgnoreCase) &&
                                    (string.Equals(m.msgfrom, code, StringComparison.OrdinalIgnoreCase) ||
                                     string.Equals(m.msgto, code, StringComparison.OrdinalIgnoreCase)))
                        .OrderBy(m => m.oid)
                        .ToList();
                    break;
                case ReviewMode.Send:
                    _messages = _messages
                        .Where(m => !string.Equals(m.msgfrom, "SYS", StringComparison.OrdinalIgnoreCase) &&
                                    !string.Equals(m.msgto, "SYS", StringComparison.OrdinalIgnoreCase) &&
                                    string.Equals(m.msgto, code, StringComparison.OrdinalIgnoreCase) &&
                                    !m.isread)
                        .OrderBy(m => m.oid)
                        .ToList();
                    break;
                case ReviewMode.Flagged:
                    _messages = _messages
                        .Where(m => m.isflag)
                        .OrderBy(m => m.oid)
                        .ToList();
                    break;
            }

            _messages = _messages.Where(m => !IsIgnoredIncoming(m)).ToList();

            // Applies the quick-search term again when the box is visible and not blank, so a
            // refresh keeps that filter. A result set from ApplyAdvancedSearch is not applied
            // again here; the full mode set comes back instead.
            if (txtSearch?.Visible == true && !string.IsNullOrWhiteSpace(txtSearch.Text))
            {
                var lower = txtSearch.Text.Trim().ToLowerInvariant();
                _filtered = _messages
                    .Where(m =>
                        (m.msgfrom ?? string.Empty).ToLowerInvariant().Contains(lower) ||
                        (m.msgto ?? string.Empty).ToLowerInvariant().Contains(lower) ||
                        (m.msg ?? string.Empty).ToLowerInvariant().Contains(lower))
                    .ToList();
            }
            else
            {
                _filtered = new List<MessageModel>(_messages);
            }

            _filtered = _filtered.Where(m => !IsIgnoredIncoming(m)).ToList();

            // If the shown message has left the list, the newest message is shown instead.
            var newIndex = currentOid > 0 ? _filtered.FindIndex(m => m.oid == currentOid) : -1;
            if (_filtered.Count > 0)
            {
                _currentIndex = newIndex >= 0 ? newIndex : _filtered.Count - 1;
                ShowMessage(_filtered[_currentIndex]);
            }
            else
            {
                _currentIndex = -1;
                rtbMessages?.Clear();
            }

            UpdateSearchInfo();
        }

        /// <summary>
        /// Saved oids are keyed by the mode name, so each mode remembers its own position; 0 means
        /// nothing is saved.
        /// </summary>
        private long GetLastViewedOid()
        {
            var key = _mode.ToString();
            return _uiSettings.LastViewedOids.TryGetValue(key, out var oid) ? oid : 0L;
        }

        /// <summary>
        /// Writes the settings file on every call, and it is called on each navigation step.
        /// </summary>
        private void SaveLastViewedOid()
        {
            if (_filtered.Count == 0 || _currentIndex < 0 || _currentIndex >= _filtered.Count)
                return;

            var key = _mode.ToString();
            var oid = _filtered[_currentIndex].oid;
            _uiSettings.LastViewedOids[key] = oid;
            UiSettingsService.Save(_uiSettings);
        }
        /// <summary>
        /// Matches a case-insensitive substring in the sender, recipient and body. It runs against
        /// _messages, so each new term starts again from the full mode set, and an empty or blank
        /// term restores everything.
        /// </summary>
        private void ApplySearch(string? term)
        {
            term = term?.Trim();
            if (string.IsNullOrEmpty(term))
            {
                _filtered = new List<MessageModel>(_messages);
            }
            else
            {
                var lower = term.ToLowerInvariant();
                _filtered = _messages
                    .Where(m =>
                        (m.msgfrom ?? string.Empty).ToLowerInvariant().Contains(lower) ||
                        (m.msgto ?? string.Empty).ToLowerInvariant().Contains(lower) ||
                        (m.msg ?? string.Empty).ToLowerInvariant().Contains(lower))
                    .ToList();
            }

            _filtered = _filtered.Where(m => !IsIgnoredIncoming(m)).ToList();

            // Select the last matching record
            if (_filtered.Count > 0)
            {
                // Jumps to the newest match and marks it read like any navigation step.
                _currentIndex = _filtered.Count - 1;
                ShowMessageAndMarkRead(_filtered[_currentIndex]);
            }
            else
            {
                _currentIndex = -1;
                rtbMessages?.Clear();
            }

            UpdateSearchInfo();
        }

        /// <summary>
        /// Describes the user's own member as 'code , name , city , state'. It falls back to the
        /// member with code GTX1, and then to the configured code with empty fields. Members are
        /// read fresh from the database here, not from the cache.
        /// </summary>
        private string BuildHeaderLine()
        {
            var members = _db.GetAllMembers();
            var me = members.FirstOrDefault(m => string.Equals(m.code, _settings.Code, StringComparison.OrdinalIgnoreCase))
                     ?? members.FirstOrDefault(m => string.Equals(m.code, "GTX1", StringComparison.OrdinalIgnoreCase));

            var code = me?.code ?? _settings.Code;
            var name = me?.name ?? string.Empty;
            var city = me?.city ?? string.Empty;
            var state = me?.state ?? string.Empty;
            return $"{code} , {name} , {city} , {state}";
        }

        /// <summary>
        /// Loads members once and keeps the list; later calls return that same list.
        /// </summary>
        private List<MemberModel> GetMembers()
        {
            return _cachedMembers ??= _db.GetAllMembers();
        }

        /// <summary>
        /// Returns an empty string for a blank or unknown code, which BuildTopInfo takes as the
        /// signal to show the raw sender.
        /// </summary>
        private string BuildMemberLine(string? code)
        {
            if (string.IsNullOrWhiteSpace(code))
                return string.Empty;

            var member = GetMembers().FirstOrDefault(m => string.Equals(m.code, code, StringComparison.OrdinalIgnoreCase));
            if (member == null)
                return string.Empty;

            var name = member.name ?? string.Empty;
            var city = member.city ?? string.Empty;
            var state = member.state ?? string.Empty;
            return $"{code} , {name} , {city} , {state}";
        }

        /// <summary>
        /// Builds four header lines: the sender's details, then TO, MSGID and DATE, each indented
        /// by five spaces. The date shows the abbreviated month, day, year and 12-hour time with
        /// AM/PM; a dt that cannot be parsed shows the current time.
        /// </summary>
        private string BuildTopInfo(MessageModel message)
        {
            var fromLine = BuildMemberLine(message.msgfrom);

            var toLine = $"     TO:   {message.msgto}";
            var oidLine = $"     MSGID: {message.oid}";
            if (!DateTime.TryParse(message.dt, out var dtValue))
                dtValue = DateTime.Now;
            var dateLine = $"     DATE: {dtValue:MMM-dd-yyyy hh:mm:ss tt}";

            var formattedFrom = string.IsNullOrEmpty(fromLine) ? message.msgfrom ?? string.Empty : fromLine;
            return $"{formattedFrom}{Environment.NewLine}{toLine}{Environment.NewLine}{oidLine}{Environment.NewLine}{dateLine}";
        }

        /// <summary>
        /// Renders one message in order: a header block in the header colors and bold font, a blank
        /// line, each body line through AppendLineWithEmailLinks, then trailing spacing. Colors and
        /// fonts must be set on the selection before each AppendText, because appended text takes
        /// the formatting in force at the insertion point.
        /// </summary>
        private void AppendFormattedMessage(MessageModel m)
        {
            var top = BuildTopInfo(m);
            var headerBack = Color.FromArgb(_uiSettings.HeaderBackColorArgb);
            var headerFore = Color.FromArgb(_uiSettings.HeaderForeColorArgb);
            var bodyFore = Color.FromArgb(_uiSettings.ForeColorArgb);
            // Made once per window and kept: the box may still draw with them, and new ones for
            // every message shown would pile up GDI handles.
            var baseFont = _baseFont ??= new Font(_uiSettings.FontName, _uiSettings.FontSize, _uiSettings.FontStyle);
            var headerFont = _headerFont ??= new Font(_uiSettings.FontName, _uiSettings.FontSize, FontStyle.Bold);

            // Moving the caret to the end with no selection makes the selection formatting set
            // next apply to the text appended next.
            rtbMessages.SelectionStart = rtbMessages.TextLength;
            rtbMessages.SelectionLength = 0;

            // Header block with its own background color
            rtbMessages.SelectionBackColor = headerBack;
            rtbMessages.SelectionColor = headerFore;
            rtbMessages.SelectionFont = headerFont;
            rtbMessages.AppendText("       " + top + Environment.NewLine + Environment.NewLine);

            // Body text
            rtbMessages.SelectionBackColor = rtbMessages.BackColor;
            rtbMessages.SelectionColor = bodyFore;
            rtbMessages.SelectionFont = baseFont;

            // Splitting on both CRLF and LF gives one rendered line per source line for either
            // ending; empty lines are kept.
            var lines = (m.msg ?? string.Empty).Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            foreach (var line in lines)
            {
                AppendLineWithEmailLinks(line, baseFont, bodyFore);
            }
            rtbMessages.AppendText("\r\n");
            rtbMessages.AppendText("      \r\n\r\n");
        }

        private void AppendLineWithEmailLinks(string line, Font font, Color textColor)
        {
            var matches = EmailRegex.Matches(line);
            if (matches.Count == 0)
            {
                rtbMessages.AppendText("        " + line + "\r\n");
                return;
            }

            rtbMessages.AppendText("        ");

            var lastIndex = 0;
            foreach (Match match in matches)
            {
                // Text before the email
                if (match.Index > lastIndex)
                {
                    var prefix = line.Substring(lastIndex, match.Index - lastIndex);
                    rtbMessages.SelectionColor = textColor;
                    rtbMessages.SelectionFont = font;
                    rtbMessages.AppendText(prefix);
                }

                var email = match.Value;
                // Position in the box where the address starts; InsertMailtoLink needs it to
                // select the text just appended.
                var start = rtbMessages.TextLength;

                // Underline + blue color and insert text
                rtbMessages.SelectionStart = start;
                rtbMessages.SelectionColor = Color.Blue;
                // The underline font is made from the first font passed in, then reused for every
                // later link.
                rtbMessages.SelectionFont = _linkFont ??= new Font(font, FontStyle.Underline);
                rtbMessages.AppendText(email);

                // Make the email clickable by storing a mailto: URL
                InsertMailtoLink(start, email);

                lastIndex = match.Index + match.Length;
            }

            if (lastIndex < line.Length)
            {
                var suffix = line.Substring(lastIndex);
                rtbMessages.SelectionColor = textColor;
                rtbMessages.SelectionFont = font;
                rtbMessages.AppendText(suffix);
            }

            rtbMessages.AppendText("\r\n");
        }

        /// <summary>
        /// Replaces the just-appended address with mailto: plus the address, so the shown text is
        /// the full URL that DetectUrls recognizes and rtbMessages_LinkClicked receives. It then
        /// recolors that span and moves the caret to the end so the next append does not go into
        /// the selection.
        /// </summary>
        private void InsertMailtoLink(int startPos, string email)
        {
            // Select inserted email text
            rtbMessages.Select(startPos, email.Length);

            // Replace with explicit mailto: URL
            rtbMessages.SelectedText = "mailto:" + email;

            // Style as link
            rtbMessages.Select(startPos, ("mailto:" + email).Length);
            rtbMessages.SelectionColor = Color.Blue;
            rtbMessages.SelectionStart = rtbMessages.TextLength;
            rtbMessages.SelectionLength = 0;
        }

        /// <summary>
        /// Toggles the flag on the shown message, stores it in the database and redraws the
        /// message. In Flagged mode an unflagged message stays in the list until the next load or
        /// refresh.
        /// </summary>
        private void btnFlagged_Click(object? sender, EventArgs e)
        {
            if (_filtered.Count == 0) return;
            if (_currentIndex < 0 || _currentIndex >= _filtered.Count) return;

            var current = _filtered[_currentIndex];
            current.isflag = !current.isflag;
            _db.MarkMessageFlag(current.oid, current.isflag);

            // refresh underlying list entry so in-memory copy is consistent
            var orig = _messages.FirstOrDefault(m => m.oid == current.oid);
            if (orig != null) orig.isflag = current.isflag;

            ShowMessage(current);
        }

        /// <summary>
        /// Order matters here: the message is drawn and its oid saved before the read check, so the
        /// position is kept even when nothing is marked. Review mode marks every shown message
        /// read, while the other modes mark only messages addressed to the user's own code. An
        /// already-read message causes no database write.
        /// </summary>
        private void ShowMessageAndMarkRead(MessageModel message)
        {
            ShowMessage(message);
            SaveLastViewedOid();

            var shouldMarkRead =
                _mode == ReviewMode.Review ||
                ((_mode == ReviewMode.Direct || _mode == ReviewMode.Send || _mode == ReviewMode.Flagged) &&
                 string.Equals(message.msgto, _settings.Code, StringComparison.OrdinalIgnoreCase));

            if (!shouldMarkRead || message.isread)
                return;

            message.isread = true;
            _db.MarkMessageRead(message.oid);

            var orig = _messages.FirstOrDefault(m => m.oid == message.oid);
            if (orig != null) orig.isread = true;

            // Queued with BeginInvoke, so the main form updates its inbox state after this handler
            // returns.
            if (_mainForm != null)
                _mainForm.BeginInvoke(new Action(_mainForm.RefreshInboxState));
        }

        private void btnFirst_Click(object? sender, EventArgs e)
        {
            if (_filtered.Count == 0) return;
            _currentIndex = 0;
            ShowMessageAndMarkRead(_filtered[_currentIndex]);
        }

        /// <summary>
        /// At the first message this does nothing; there is no wrap-around.
        /// </summary>
        private void btnPrev_Click(object? sender, EventArgs e)
        {
            if (_filtered.Count == 0 || _currentIndex <= 0) return;
            _currentIndex--;
            ShowMessageAndMarkRead(_filtered[_currentIndex]);
        }

        /// <summary>
        /// At the last message this does nothing; there is no wrap-around.
        /// </summary>
        private void btnNext_Click(object? sender, EventArgs e)
        {
            if (_filtered.Count == 0 || _currentIndex >= _filtered.Count - 1) return;
            _currentIndex++;
            ShowMessageAndMarkRead(_filtered[_currentIndex]);
        }

        private void btnLast_Click(object? sender, EventArgs e)
        {
            if (_filtered.Count == 0) return;
            _currentIndex = _filtered.Count - 1;
            ShowMessageAndMarkRead(_filtered[_currentIndex]);
        }
        /// <summary>
        /// The total counts the mode set; the 'shown' figure counts the current search result.
        /// </summary>
        private void UpdateSearchInfo()
        {
            lblSearchInfo.Text = $"Messages: {_messages.Count} ({_filtered.Count} shown)";
        }

        /// <summary>
        /// The search runs only when the dialog is confirmed, and the time is passed only when the
        /// dialog's time option is on.
        /// </summary>
        private void btnSearch_Click(object? sender, EventArgs e)
        {
            using var form = new frmSearchMessage();
            if (form.ShowDialog(this) != DialogResult.OK)
                return;

            var date = form.Date;
            var time = form.UseTime ? form.Time : null;
            ApplyAdvancedSearch(date, time, form.Yard, form.Content);
        }

        /// <summary>
        /// Combines the given criteria with AND against the full mode set, so each search replaces
        /// the previous result. When a date or time is given, messages whose dt cannot be parsed
        /// are dropped. Time compares hour and minute only and ignores seconds.
        /// </summary>
        private void ApplyAdvancedSearch(DateTime? date, DateTime? time, string? yard, string? content)
        {
            IEnumerable<MessageModel> query = _messages;

            if (date.HasValue)
            {
                var d = date.Value.Date;
                query = query.Where(m => DateTime.TryParse(m.dt, out var parsed) && parsed.Date == d);
            }

            if (time.HasValue)
            {
                var t = time.Value.TimeOfDay;
                query = query.Where(m => DateTime.TryParse(m.dt, out var parsed) &&
                                         parsed.Hour == t.Hours && parsed.Minute == t.Minutes);
            }

            // The yard code matches a trimmed sender exactly, or any recipient token split on
            // spaces and commas; for a recipient of 'AB1, CD2' the tokens are AB1 and CD2.
            if (!string.IsNullOrWhiteSpace(yard))
            {
                query = query.Where(m =>
                    string.Equals(m.msgfrom?.Trim(), yard, StringComparison.OrdinalIgnoreCase) ||
                    (m.msgto ?? string.Empty).Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries)
                        .Any(t => string.Equals(t, yard, StringComparison.OrdinalIgnoreCase)));
            }

            if (!string.IsNullOrWhiteSpace(content))
            {
                // Case-insensitive substring match on the body only; the term is not trimmed.
                var needle = content.ToLowerInvariant();
                query = query.Where(m => (m.msg ?? string.Empty).ToLowerInvariant().Contains(needle));
            }

            _filtered = query.Where(m => !IsIgnoredIncoming(m)).ToList();
            // When nothing matches, the view is cleared and the user is told; the count label
            // still updates, showing 0 shown.
            if (_filtered.Count > 0)
            {
                _currentIndex = _filtered.Count - 1;
                ShowMessageAndMarkRead(_filtered[_currentIndex]);
            }
            else
            {
                _currentIndex = -1;
                rtbMessages.Clear();
                MessageBox.Show(this, "No messages match the search criteria.", "Search Message", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }

            UpdateSearchInfo();
        }

        /// <summary>
        /// Filters again on every change to the box text.
        /// </summary>
        private void txtSearch_TextChanged(object? sender, EventArgs e)
        {
            ApplySearch(txtSearch?.Text);
        }

        /// <summary>
        /// True when the sender matches an ignored code, ignoring case. An empty or missing ignore
        /// list, or a blank sender, never hides a message.
        /// </summary>
        private bool IsIgnoredIncoming(MessageModel message)
        {
            if (_uiSettings.IgnoredIncomingCodes == null || _uiSettings.IgnoredIncomingCodes.Count == 0)
                return false;

            var from = message.msgfrom ?? string.Empty;
            if (string.IsNullOrWhiteSpace(from))
                return false;

            return _uiSettings.IgnoredIncomingCodes.Any(code =>
                string.Equals(code, from, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// A message counts as the user's own when its trimmed sender equals the configured code;
        /// when no code is set, nothing is editable.
        /// </summary>
        private bool IsEditableOutgoingMessage(MessageModel? message)
        {
            if (message == null || string.IsNullOrWhiteSpace(_settings.Code))
                return false;

            return string.Equals(message.msgfrom?.Trim(), _settings.Code, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Clears the box and redraws it with one message; a null message or a missing box leaves
        /// the display as it is.
        /// </summary>
        private void ShowMessage(MessageModel? message)
        {
            if (rtbMessages == null || message == null)
                return;

            rtbMessages.Clear();
            AppendFormattedMessage(message);

            // Put caret at top so the first lines are visible,
            // not a blank view scrolled to the end of long content.
            rtbMessages.SelectionStart = 0;
            rtbMessages.SelectionLength = 0;
            rtbMessages.ScrollToCaret();
        }
        
        private void btnExit_Click(object? sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Forwards to the main handler so the Click event wired in InitializeComponent shares its
        /// logic.
        /// </summary>
        private void btnFirst_Click_1(object? sender, EventArgs e)
        {
            btnFirst_Click(sender, e);
        }

        /// <summary>
        /// Forwards to btnReply_Click, so the button and the R key share one path.
        /// </summary>
        private void btnReply_Click_1(object? sender, EventArgs e)
        {
            btnReply_Click(sender, e);
        }
    }
}
