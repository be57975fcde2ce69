/*
 * Shows the listings the server returns for the code in the settings, in a read-only grid, and
 * keeps a local database copy in step with it. Loading the form or pressing Refresh runs
 * RefreshFromServerAsync, which turns the server items into ListingModel objects held in
 * _listings, saves them through _db and fills the grid. Edit and Delete both read the PostId cell
 * of the selected row and look up the matching object in _listings, so grid rows and that list
 * must stay in step. Edit hands the object to a modal dialog and then saves it locally. Delete
 * first asks the server and changes local state only after the server reports success. While a
 * request is out, btnRefresh.Enabled is false, and the keyboard shortcuts treat that as the busy
 * flag.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows.Forms;
using GTClientNew.Data;
using GTClientNew.Models;
using GTClientNew.Services;

namespace GTClientNew.UI
{
    public class frmListings : Form
    {
        private readonly DatabaseService _db;
        private readonly AppSettingsModel _settings;
        private readonly WordPressApiClient _wpApi;
        private DataGridView dgvListings;
        private Button btnRefresh;
        private Button btnEdit;
        private Button btnDelete;
        private Button btnClose;
        private Label lblStatus;
        private Label lblCount;
        /// <summary>
        /// Holds the objects behind the grid rows. A refresh replaces it, edits change its items in
        /// place, and deletes remove items. Row lookups by PostId only succeed while it matches
        /// what the grid shows.
        /// </summary>
        private List<ListingModel> _listings = new();

        public frmListings(AppSettingsModel settings, DatabaseService db)
        {
            _settings = settings;
            _db = db;
            // The form creates its own API client and disposes it in Dispose.
            _wpApi = new WordPressApiClient();

            InitializeComponents();

            // The first fetch starts in Load, once the controls exist, so the status label can
            // show progress. Any exception is caught and shown inside RefreshFromServerAsync.
            Load += async (s, e) =>
            {
                await RefreshFromServerAsync();
            };
        }

        private void InitializeComponents()
        {
            Text = "My Listings";
            Size = new Size(1100, 600);
            StartPosition = FormStartPosition.CenterParent;
            MinimumSize = new Size(800, 400);
            KeyPreview = true;

            var topPanel = new Panel
            {
                Dock = DockStyle.Top,
                Height = 50,
                Padding = new Padding(10)
            };

            btnRefresh = new Button
            {
                Text = "Refresh",
                Location = new Point(10, 10),
                Size = new Size(90, 30)
            };
            btnRefresh.Click += btnRefresh_Click;

            btnEdit = new Button
            {
                Text = "Edit",
                Location = new Point(110, 10),
                Size = new Size(70, 30),
                Enabled = false
            };
            btnEdit.Click += btnEdit_Click;

            btnDelete = new Button
            {
                Text = "Delete",
                Location = new Point(190, 10),
                Size = new Size(70, 30),
                Enabled = false
            };
            btnDelete.Click += btnDelete_Click;

            lblCount = new Label
            {
                Text = "0 listings",
                AutoSize = true,
                Location = new Point(280, 16)
            };

            lblStatus = new Label
            {
                Text = "Loading...",
                AutoSize = true,
                Location = new Point(390, 16),
                ForeColor = Color.Gray
            };

            btnClose = new Button
            {
                Text = "Close",
                Size = new Size(80, 30),
                Anchor = AnchorStyles.Top | AnchorStyles.Right
            };
            // The panel has not been docked yet, so its width here is not the final one. The
            // Resize handler below moves the button again once docking sets the real width.
            btnClose.Location = new Point(topPanel.Width - btnClose.Width - 20, 10);
            btnClose.Click += (s, e) => this.Close();

            topPanel.Controls.AddRange(new Control[] { btnRefresh, btnEdit, btnDelete, lblCount, lblStatus, btnClose });

            // Only one row can be selected. Edit and Delete always act on SelectedRows[0].
            dgvListings = new DataGridView
            {
                Dock = DockStyle.Fill,
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                ReadOnly = true,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
                SelectionMode = DataGridViewSelectionMode.FullRowSelect,
                MultiSelect = false,
                RowHeadersVisible = false,
                BackgroundColor = SystemColors.Window,
                BorderStyle = BorderStyle.None
            };

            // The column Names are used as cell keys in the edit and delete code, so renaming one
            // breaks those lookups. In Fill mode the FillWeight values decide each column's share
            // of the width.
            dgvListings.Columns.AddRange(new DataGridViewColumn[]
            {
                new DataGridViewTextBoxColumn { Name = "PostId", HeaderText = "ID", Width = 60, FillWeight = 8 },
                new DataGridViewTextBoxColumn { Name = "Year", HeaderText = "Year", Width = 60, FillWeight = 8 },
                new DataGridViewTextBoxColumn { Name = "Make", HeaderText = "Make", Width = 100, FillWeight = 12 },
                new DataGridViewTextBoxColumn { Name = "Model", HeaderText = "Model", Width = 100, FillWeight = 12 },
                new DataGridViewTextBoxColumn { Name = "Trim", HeaderText = "Trim", Width = 80, FillWeight = 10 },
                new DataGridViewTextBoxColumn { Name = "Part", HeaderText = "Part", Width = 100, FillWeight = 12 },
                new DataGridViewTextBoxColumn { Name = "Title", HeaderText = "Title", Width = 200, FillWeight = 20 },
                new DataGridViewTextBoxColumn { Name = "Status", HeaderText = "Status", Width = 80, FillWeight = 8 },
                new DataGridViewTextBoxColumn { Name = "DateModified", HeaderText = "Modified", Width = 120, FillWeight = 10 }
            });

            dgvListings.SelectionChanged += dgvListings_SelectionChanged;
            dgvListings.CellDoubleClick += dgvListings_CellDoubleClick;

            // Docking handles controls from the last added to the first. The top panel takes its
            // strip first, and the grid then fills what is left; the opposite order would put the
            // grid under the panel.
            Controls.Add(dgvListings);
            Controls.Add(topPanel);

            topPanel.Resize += (s, e) =>
            {
                btnClose.Location = new Point(topPanel.Width - btnClose.Width - 20, 10);
            };
        }

        /// <summary>
        /// Rebuilds every row from the list given. The count label uses the singular only for
        /// exactly one, so 1 gives "1 listing" and 0 or 3 gives "0 listings" or "3 listings".
        /// Button states are then checked again against whatever row is now selected.
        /// </summary>
        private void PopulateGrid(List<ListingModel> listings)
        {
            dgvListings.Rows.Clear();

            foreach (var l in listings)
            {
                dgvListings.Rows.Add(
                    l.PostId,
                    l.Year,
                    l.Make,
                    l.Model,
                    l.Trim,
                    l.Part,
                    l.Title,
                    l.Status,
                    FormatDate(l.DateModified)
                );
            }

            lblCount.Text = $"{listings.Count} listing{(listings.Count == 1 ? "" : "s")}";
            UpdateButtonStates();
        }

        private void UpdateButtonStates()
        {
            var hasSelection = dgvListings.SelectedRows.Count > 0;
            btnEdit.Enabled = hasSelection;
            btnDelete.Enabled = hasSelection;
        }

        private void dgvListings_SelectionChanged(object? sender, EventArgs e)
        {
            UpdateButtonStates();
        }

        private async void btnRefresh_Click(object? sender, EventArgs e)
        {
            await RefreshFromServerAsync();
        }

        /// <summary>
        /// All three buttons are turned off at the start, but the finally block turns only Refresh
        /// back on. Edit and Delete come back through PopulateGrid on the success paths; on a null
        /// reply, a failure or an exception they stay off until the selection changes.
        /// </summary>
        private async Task RefreshFromServerAsync()
        {
            btnRefresh.Enabled = false;
            btnEdit.Enabled = false;
            btnDelete.Enabled = false;
            lblStatus.Text = "Fetching listings...";
            lblStatus.ForeColor = Color.Gray;

            try
            {
                var response = await _wpApi.GetListingsAsync(_settings.Code);

                if (response == null)
                {
                    lblStatus.Text = "No response from server";
                    lblStatus.ForeColor = Color.Red;
                    return;
                }

                if (!response.success)
                {
                    lblStatus.Text = response.message ?? "Failed to fetch listings";
                    lblStatus.ForeColor = Color.Red;
                    return;
                }

                // A missing or empty list also clears the local database, so the stored copy
                // matches the empty server result instead of keeping old rows.
                if (response.listings == null || response.listings.Count == 0)
                {
                    _db.ClearListings();
                    _listings = new List<ListingModel>();
                    PopulateGrid(_listings);
                    lblStatus.Text = "No listings found";
                    lblStatus.ForeColor = Color.Gray;
                    return;
                }

                // Copies each server item into a model field by field. Content and DateCreated are
                // kept on the model even though the grid has no columns for them.
                _listings = response.listings.Select(item => new ListingModel
                {
                    PostId = item.post_id,
                    Title = item.title,
                    Year = item.year,
                    Make = item.make,
                    Model = item.model,
                    Trim = item.trim,
                    Part = item.part,
                    Content = item.content,
                    Status = item.status,
                    DateCreated = item.date_created,
                    DateModified = item.date_modified
                }).ToList();

                // The database save comes before the grid fill. If the save throws, the grid keeps
                // its old rows, while _listings already holds the new list.
                _db.SaveListings(_listings);
                PopulateGrid(_listings);
                lblStatus.Text = $"Loaded {_listings.Count} listings";
                lblStatus.ForeColor = Color.Green;
            }
            catch (Exception ex)
            {
                lblStatus.Text = $"Error: {ex.Message}";
                lblStatus.ForeColor = Color.Red;
            }
            finally
            {
                btnRefresh.Enabled = true;
            }
        }

        private void btnEdit_Click(object? sender, EventArgs e)
        {
            EditSelectedListing();
        }

        private async void btnDelete_Click(object? sender, EventArgs e)
        {
            await DeleteSelectedListingAsync();
        }

        private void dgvListings_CellDoubleClick(object? sender, DataGridViewCellEventArgs e)
        {
            // A RowIndex of -1 means a header was double-clicked, which must not open the editor.
            if (e.RowIndex < 0) return;
            EditSelectedListing();
        }

        /// <summary>
        /// Finds the model behind the selected row, opens the edit dialog on that same object and,
        /// if it was saved, copies that object's fields back into the row. Status and Modified
        /// cells are not rewritten here.
        /// </summary>
        private void EditSelectedListing()
        {
            if (dgvListings.SelectedRows.Count == 0) return;

            var row = dgvListings.SelectedRows[0];
            var postIdStr = row.Cells["PostId"].Value?.ToString();

            // The cell value goes through ToString and int.TryParse, so a PostId of 42 becomes
            // "42" and then 42. An empty cell gives null, the parse fails and nothing happens.
            if (!int.TryParse(postIdStr, out var postId)) return;

            var listing = _listings.FirstOrDefault(l => l.PostId == postId);
            if (listing == null) return;

            using var editForm = new frmEditListing(_settings.Code, listing);
            if (editForm.ShowDialog(this) == DialogResult.OK && editForm.WasSaved)
            {
                // The whole in-memory list is saved again, not just the edited item, so the
                // database gets the changed object along with all the others.
                _db.SaveListings(_listings);

                row.Cells["Year"].Value = listing.Year;
                row.Cells["Make"].Value = listing.Make;
                row.Cells["Model"].Value = listing.Model;
                row.Cells["Trim"].Value = listing.Trim;
                row.Cells["Part"].Value = listing.Part;
                row.Cells["Title"].Value = listing.Title;

                lblStatus.Text = "Listing updated";
                lblStatus.ForeColor = Color.Green;
            }
        }

        private async Task DeleteSelectedListingAsync()
        {
            if (dgvListings.SelectedRows.Count == 0) return;

            var row = dgvListings.SelectedRows[0];
            var postIdStr = row.Cells["PostId"].Value?.ToString();

            if (!int.TryParse(postIdStr, out var postId)) return;

            var listing = _listings.FirstOrDefault(l => l.PostId == postId);
            if (listing == null) return;

            // The label used in the confirmation text is Year, Make and Model joined by spaces and
            // trimmed. If all three come out empty, the joined text is two spaces, Trim leaves "",
            // and the fallback shows "Listing #42" for post 42.
            var title = $"{listing.Year} {listing.Make} {listing.Model}".Trim();
            if (string.IsNullOrWhiteSpace(title))
                title = $"Listing #{postId}";

            var result = MessageBox.Show(
                this,
                $"Are you sure you want to delete this listing?\n\n{title}\n\nThis action cannot be undone.",
                "Confirm Delete",
                MessageBoxButtons.YesNo,
                MessageBoxIcon.Warning);

            if (result != DialogResult.Yes) return;

            // Turning Refresh off here also marks the form busy for the F5 and Delete keys until
            // the finally block runs.
            btnRefresh.Enabled = false;
            btnEdit.Enabled = false;
            btnDelete.Enabled = false;
            lblStatus.Text = "Deleting...";
            lblStatus.ForeColor = Color.Gray;

            try
            {
                var response = await _wpApi.DeleteListingAsync(_settings.Code, postId);

                if (response == null)
                {
                    lblStatus.Text = "No response from server";
                    lblStatus.ForeColor = Color.Red;
                    return;
                }

                if (!response.success)
                {
                    lblStatus.Text = response.message ?? "Delete failed";
                    lblStatus.ForeColor = Color.Red;
                    return;
                }

                // Local removal happens only after the server has confirmed the delete. The
                // database, the list and the grid row are each updated, so the row-to-list lookup
                // stays consistent.
                _db.DeleteListing(postId);
                _listings.Remove(listing);
                dgvListings.Rows.Remove(row);

                // Same singular/plural rule as in PopulateGrid, worked out from the list that has
                // just lost an item.
                lblCount.Text = $"{_listings.Count} listing{(_listings.Count == 1 ? "" : "s")}";
                lblStatus.Text = "Listing deleted";
                lblStatus.ForeColor = Color.Green;
            }
            catch (Exception ex)
            {
                lblStatus.Text = $"Error: {ex.Message}";
                lblStatus.ForeColor = Color.Red;
            }
            finally
            {
                btnRefresh.Enabled = true;
                // Edit and Delete are set from the real selection again, which after a removed row
                // may be a different row or none.
                UpdateButtonStates();
            }
        }

        /// <summary>
        /// Blank or null input gives an empty cell. Text that DateTime.TryParse accepts under the
        /// current culture is shown as a short month name, a two-digit day and the year. Anything
        /// else is shown unchanged.
        /// </summary>
        private static string FormatDate(string? dateStr)
        {
            if (string.IsNullOrWhiteSpace(dateStr)) return "";
            if (DateTime.TryParse(dateStr, out var dt))
            {
                return dt.ToString("MMM dd, yyyy");
            }
            return dateStr;
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // Escape closes the form whichever control has focus.
            if (keyData == Keys.Escape)
            {
                Close();
                return true;
            }
            if (keyData == Keys.F5)
            {
                // Refresh is off while a refresh or delete is still out, and F5 then does nothing.
                if (btnRefresh.Enabled)
                    btnRefresh_Click(btnRefresh, EventArgs.Empty);
                return true;
            }
            // Enter opens the editor only when the grid has focus, so other controls keep their
            // normal handling of Enter.
            if (keyData == Keys.Enter && dgvListings.Focused)
            {
                EditSelectedListing();
                return true;
            }
            // F5 and Delete call the async void click handlers directly, so any await inside them
            // runs on its own and this method returns right away. Delete does nothing either while
            // a request is out, as its answer replaces the rows.
            if (keyData == Keys.Delete && dgvListings.Focused && dgvListings.SelectedRows.Count > 0 && btnRefresh.Enabled)
            {
                btnDelete_Click(btnDelete, EventArgs.Empty);
                return true;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        protected override void Dispose(bool disposing)
        {
            // Only a dispose from code releases the API client, not one from a finalizer.
            if (disposing)
            {
                _wpApi?.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
