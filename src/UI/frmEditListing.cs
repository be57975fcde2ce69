using System;
using System.Drawing;
using System.Windows.Forms;
using GTClientNew.Models;
using GTClientNew.Services;

namespace GTClientNew.UI
{
    /// <summary>
    /// Edits one listing on the WordPress site. The values are copied into the caller's
    /// ListingModel only after the site accepts them, so frmListings can store that same instance.
    /// </summary>
    public class frmEditListing : Form
    {
        private readonly string _code;
        private readonly ListingModel _listing;
        private readonly WordPressApiClient _wpApi = new();
        private TextBox txtYear;
        private TextBox txtMake;
        private TextBox txtModel;
        private TextBox txtTrim;
        private TextBox txtPart;
        private TextBox txtTitle;
        private TextBox txtContent;
        private Button btnSave;
        private Button btnCancel;
        private Label lblStatus;

        public bool WasSaved { get; private set; }

        public frmEditListing(string code, ListingModel listing)
        {
            _code = code;
            _listing = listing;

            Text = $"Edit Listing #{listing.PostId}";
            ClientSize = new Size(520, 430);
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;

            txtYear = AddField("Year:", listing.Year, 15);
            txtMake = AddField("Make:", listing.Make, 50);
            txtModel = AddField("Model:", listing.Model, 85);
            txtTrim = AddField("Trim:", listing.Trim, 120);
            txtPart = AddField("Part:", listing.Part, 155);
            txtTitle = AddField("Title:", listing.Title, 190);
            txtContent = AddField("Content:", listing.Content, 225);
            txtContent.Multiline = true;
            txtContent.ScrollBars = ScrollBars.Vertical;
            txtContent.Height = 130;

            lblStatus = new Label { AutoSize = true, Location = new Point(15, 392), ForeColor = Color.Red };
            btnSave = new Button { Text = "Save", Location = new Point(340, 385), Size = new Size(75, 30) };
            btnSave.Click += btnSave_Click;
            btnCancel = new Button { Text = "Cancel", Location = new Point(425, 385), Size = new Size(75, 30), DialogResult = DialogResult.Cancel };

            CancelButton = btnCancel;
            Controls.AddRange(new Control[] { lblStatus, btnSave, btnCancel });
        }

        private TextBox AddField(string caption, string? value, int top)
        {
            var box = new TextBox { Location = new Point(90, top), Width = 410, Text = value ?? string.Empty };
            Controls.Add(new Label { Text = caption, AutoSize = true, Location = new Point(15, top + 3) });
            Controls.Add(box);
            return box;
        }

        private async void btnSave_Click(object? sender, EventArgs e)
        {
            var changed = new ListingModel
            {
                PostId = _listing.PostId,
                Year = txtYear.Text.Trim(),
                Make = txtMake.Text.Trim(),
                Model = txtModel.Text.Trim(),
                Trim = txtTrim.Text.Trim(),
                Part = txtPart.Text.Trim(),
                Title = txtTitle.Text.Trim(),
                Content = txtContent.Text
            };

            btnSave.Enabled = false;
            lblStatus.Text = "Saving...";
            lblStatus.ForeColor = Color.Gray;

            try
            {
                var response = await _wpApi.UpdateListingAsync(_code, changed);
                if (response == null || !response.success)
                {
                    lblStatus.Text = response?.message ?? "No response from server";
                    lblStatus.ForeColor = Color.Red;
                    return;
                }

                _listing.Year = changed.Year;
                _listing.Make = changed.Make;
                _listing.Model = changed.Model;
                _listing.Trim = changed.Trim;
                _listing.Part = changed.Part;
                _listing.Title = changed.Title;
                _listing.Content = changed.Content;
                WasSaved = true;
                DialogResult = DialogResult.OK;
                Close();
            }
            catch (Exception ex)
            {
                lblStatus.Text = $"Error: {ex.GetBaseException().Message}";
                lblStatus.ForeColor = Color.Red;
            }
            finally
            {
                btnSave.Enabled = true;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _wpApi.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
