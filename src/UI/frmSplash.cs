/*
 * Shows a borderless, screen-centred start-up window that stays out of the taskbar, with a fixed
 * bold title and one status line beneath it. After construction only the status text changes,
 * through UpdateStatus.
 */
using System.Drawing;
using System.Windows.Forms;

namespace GTClientNew.UI
{
    /// <summary>
    /// Borderless start-up window; Program pumps messages by hand after each status change.
    /// </summary>
    public class frmSplash : Form
    {
        private Label lblStatus;

        public frmSplash()
        {
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(360, 120);
            BackColor = Color.FromArgb(43, 87, 154);
            ShowInTaskbar = false;

            var lblTitle = new Label
            {
                Text = "GTClientNew",
                ForeColor = Color.White,
                Font = new Font(Font.FontFamily, 16f, FontStyle.Bold),
                AutoSize = true,
                Location = new Point(20, 20)
            };

            lblStatus = new Label
            {
                Text = "Starting...",
                ForeColor = Color.White,
                AutoSize = true,
                Location = new Point(22, 75)
            };

            Controls.Add(lblTitle);
            Controls.Add(lblStatus);
        }

        /// <summary>
        /// Only replaces the label's text. The label sizes itself to fit, but the new text appears
        /// on screen only once the UI thread processes its paint messages.
        /// </summary>
        public void UpdateStatus(string text)
        {
            lblStatus.Text = text;
        }
    }
}
