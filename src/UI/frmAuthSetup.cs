using System;
using System.Drawing;
using System.Windows.Forms;
using GTClientNew.Data;
using GTClientNew.Models;

namespace GTClientNew.UI
{
    /// <summary>
    /// Asks for the member's Code and AuthKey and stores them in the settings row; Program reloads
    /// the settings from the database after OK.
    /// </summary>
    public class frmAuthSetup : Form
    {
        private readonly AppSettingsModel _settings;
        private TextBox txtCode;
        private TextBox txtAuthKey;
        private Button btnOK;
        private Button btnCancel;
        private Label lblStatus;

        public frmAuthSetup(AppSettingsModel settings)
        {
            _settings = settings;
            InitializeComponents();
        }

        private void InitializeComponents()
        {
            Text = "GTClientNew - Sign in";
            ClientSize = new Size(340, 170);
            StartPosition = FormStartPosition.CenterScreen;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;

            var lblCode = new Label { Text = "Code:", AutoSize = true, Location = new Point(15, 20) };
            txtCode = new TextBox { Location = new Point(100, 17), Width = 220, Text = _settings.Code };

            var lblAuthKey = new Label { Text = "AuthKey:", AutoSize = true, Location = new Point(15, 55) };
            txtAuthKey = new TextBox { Location = new Point(100, 52), Width = 220, Text = _settings.AuthKey };

            lblStatus = new Label { AutoSize = true, Location = new Point(15, 88), ForeColor = Color.Red };

            btnOK = new Button { Text = "OK", Location = new Point(160, 120), Size = new Size(75, 30) };
            btnOK.Click += btnOK_Click;

            // A Cancel button with this result closes the dialog, and Program exits.
            btnCancel = new Button
            {
                Text = "Cancel",
                Location = new Point(245, 120),
                Size = new Size(75, 30),
                DialogResult = DialogResult.Cancel
            };

            AcceptButton = btnOK;
            CancelButton = btnCancel;
            Controls.AddRange(new Control[] { lblCode, txtCode, lblAuthKey, txtAuthKey, lblStatus, btnOK, btnCancel });
        }

        private void btnOK_Click(object? sender, EventArgs e)
        {
            var code = txtCode.Text.Trim();
            var authKey = txtAuthKey.Text.Trim();

            if (code.Length == 0 || authKey.Length == 0)
            {
                lblStatus.Text = code.Length == 0 ? "Please enter your Code." : "Please enter your AuthKey.";
                return;
            }

            // LastOID is kept as it is; only the login changes.
            _settings.Code = code;
            _settings.AuthKey = authKey;
            new DatabaseService().SaveSettings(_settings);

            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
