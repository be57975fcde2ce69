/*
 * Builds a fixed-size dialog that collects optional search criteria (a date, a time of day, a yard
 * and some content text) and hands them out through read-only properties that are read after the
 * dialog closes. The date and time count only while their check boxes are ticked. No handler is
 * wired to either button: Search and Cancel close the dialog through their DialogResult values
 * alone. A caller therefore shows it with ShowDialog and reads the properties only when the result
 * is OK.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace GTClientNew.UI
{
    /// <summary>
    /// Advanced search criteria for frmReview; a criterion left empty or unticked is not applied.
    /// </summary>
    public class frmSearchMessage : Form
    {
        private CheckBox chkDate;
        private DateTimePicker dtpDate;
        private CheckBox chkTime;
        private DateTimePicker dtpTime;
        private TextBox txtYard;
        private TextBox txtContent;
        private Button btnOK;
        private Button btnCancel;

        public frmSearchMessage()
        {
            Text = "Search Message";
            ClientSize = new Size(360, 220);
            StartPosition = FormStartPosition.CenterParent;
            // A fixed border keeps the absolutely placed controls inside the 360 by 220 client
            // area, since nothing is anchored to follow a resize.
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;

            chkDate = new CheckBox { Text = "Date:", AutoSize = true, Location = new Point(15, 18) };
            dtpDate = new DateTimePicker { Format = DateTimePickerFormat.Short, Location = new Point(110, 15), Width = 230 };

            chkTime = new CheckBox { Text = "Time:", AutoSize = true, Location = new Point(15, 53) };
            // The picker shows and edits only hours and minutes, but its Value still carries a
            // full date and any seconds it was created with.
            dtpTime = new DateTimePicker
            {
                Format = DateTimePickerFormat.Custom,
                CustomFormat = "HH:mm",
                ShowUpDown = true,
                Location = new Point(110, 50),
                Width = 230
            };

            var lblYard = new Label { Text = "Yard:", AutoSize = true, Location = new Point(15, 90) };
            txtYard = new TextBox { Location = new Point(110, 87), Width = 230 };

            var lblContent = new Label { Text = "Content:", AutoSize = true, Location = new Point(15, 125) };
            txtContent = new TextBox { Location = new Point(110, 122), Width = 230 };

            // Setting DialogResult on the button is enough for a modal dialog: a click closes the
            // form and ShowDialog returns OK, with no Click handler needed.
            btnOK = new Button { Text = "Search", Location = new Point(180, 170), Size = new Size(75, 30), DialogResult = DialogResult.OK };
            btnCancel = new Button { Text = "Cancel", Location = new Point(265, 170), Size = new Size(75, 30), DialogResult = DialogResult.Cancel };

            // Enter triggers Search and Escape triggers Cancel, whichever control has focus.
            AcceptButton = btnOK;
            CancelButton = btnCancel;
            Controls.AddRange(new Control[] { chkDate, dtpDate, chkTime, dtpTime, lblYard, txtYard, lblContent, txtContent, btnOK, btnCancel });
        }

        /// <summary>
        /// Gives only the calendar day at midnight, so a time typed in the other picker never leaks
        /// into the date criterion.
        /// </summary>
        public DateTime? Date => chkDate.Checked ? dtpDate.Value.Date : null;

        public bool UseTime => chkTime.Checked;

        /// <summary>
        /// Hands back the picker's whole Value, so its date part and seconds come along with the
        /// chosen hour and minute.
        /// </summary>
        public DateTime? Time => chkTime.Checked ? dtpTime.Value : null;

        // frmReview compares the yard with the trimmed sender, so it is trimmed here too.
        public string? Yard => txtYard.Text.Trim();

        // Content is matched as typed, spaces included.
        public string? Content => txtContent.Text;
    }
}
