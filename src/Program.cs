using GTClientNew.Data;
using GTClientNew.Models;
using GTClientNew.Services;
using GTClientNew.UI;

namespace GTClientNew
{
    /// <summary>
    /// Startup runs top to bottom on the UI thread, and every server call blocks on .Result, so the
    /// splash only repaints when Application.DoEvents is pumped between steps.
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            ApplicationConfiguration.Initialize();

            // --- Step 1: Ensure local database is ready (delete on version change) ---
            var db = new DatabaseService();
            // Runs before Initialize so a store left by another build is dropped first and then
            // recreated with the current schema.
            db.DeleteDatabaseIfVersionChanged(UpdateService.GetCurrentVersion());
            db.Initialize();

            // --- Step 2: Load stored authentication from database ---
            var settings = db.LoadSettings();
            string storedCode = settings.Code;
            string storedAuthKey = settings.AuthKey;

            var apiClient = new ApiClient();

            // --- Step 3: If no auth stored, show auth form for first-time setup ---
            if (string.IsNullOrWhiteSpace(storedCode) || string.IsNullOrWhiteSpace(storedAuthKey))
            {
                using var setupForm = new frmAuthSetup(settings);
                if (setupForm.ShowDialog() != DialogResult.OK)
                    return; // User cancelled

                // Reload settings after setup
                settings = db.LoadSettings();
                storedCode = settings.Code;
                storedAuthKey = settings.AuthKey;
            }

            // --- Step 4: Validate credentials with server ---
            using var splash = new frmSplash();
            splash.Show();
            // The splash is shown before any message loop exists, so it only gets drawn when
            // messages are pumped by hand.
            Application.DoEvents();

            try
            {
                splash.UpdateStatus("Validating credentials...");
                Application.DoEvents();

                // Blocking on .Result wraps any failure in an AggregateException, which the catch
                // below shows as a plain warning before startup goes on.
                // No answer at all is not a verdict on the credentials, so it takes the same
                // warning path as an unreachable server and the local data is kept.
                var validationResponse = apiClient.ValidateAsync(storedCode, storedAuthKey).Result
                    ?? throw new InvalidOperationException("The server gave no answer.");

                if (!validationResponse.ok)
                {
                    string statusMsg = validationResponse.status ?? string.Empty;
                    string errorMsg = validationResponse.error ?? string.Empty;

                    // A response whose status or error contains "DEACTIV" in any case is treated
                    // as deactivated.
                    bool isDeactivated =
                        statusMsg.IndexOf("DEACTIV", StringComparison.OrdinalIgnoreCase) >= 0 ||
                        errorMsg.IndexOf("DEACTIV", StringComparison.OrdinalIgnoreCase) >= 0;

                    if (isDeactivated)
                    {
                        // Don't kill the app — proceed in offline mode
                        splash.UpdateStatus("Account deactivated — starting in offline mode...");
                        Application.DoEvents();
                    }
                    else
                    {
                        // Auth-specific failure — show auth form
                        // Hidden, not closed: the steps below still use it, and a declined update
                        // shows it again.
                        splash.Hide();
                        MessageBox.Show(
                            "Your account is not active or credentials are invalid.\n" +
                            "Please re-authenticate.",
                            "Validation failed", MessageBoxButtons.OK, MessageBoxIcon.Warning);

                        // Flush all data before re-auth
                        db.FlushAllTables();

                        // Show auth form for re-authentication
                        settings = db.LoadSettings();
                        using var reAuthForm = new frmAuthSetup(settings);
                        if (reAuthForm.ShowDialog() != DialogResult.OK)
                            return; // User cancelled

                        // Reload settings after re-auth
                        settings = db.LoadSettings();
                        storedCode = settings.Code;
                        storedAuthKey = settings.AuthKey;
                    }
                }
                else
                {
                    // --- Step 5: Fetch and save members ---
                    splash.UpdateStatus("Loading members...");
                    Application.DoEvents();

                    // Members are fetched only after a successful validation. The deactivated and
                    // re-auth paths start with whatever the store already holds.
                    TryFetchMembersIfEmpty(db, apiClient, storedCode, storedAuthKey);
                }
            }
            catch (Exception ex)
            {
                // Hidden, not closed: the steps below still use it, and a declined update
                // shows it again.
                splash.Hide();
                MessageBox.Show(
                    "Failed to validate credentials:\n" + ex.Message,
                    "Warning");
            }

            // --- Step 6: Check for updates ---
            splash.UpdateStatus("Checking for updates...");
            Application.DoEvents();

            try
            {
                var updateService = new UpdateService(apiClient);
                var updateInfo = updateService.CheckForUpdateAsync().Result;

                if (updateInfo != null)
                {
                    splash.Hide();
                    string msg = $"A new version ({updateInfo.version}) is available.\n\n" +
                                 $"{updateInfo.releaseNotes ?? ""}\n\n" +
                                 "Would you like to update now?";

                    if (MessageBox.Show(msg, "Update Available",
                        MessageBoxButtons.YesNo, MessageBoxIcon.Information) == DialogResult.Yes)
                    {
                        // The app exits after the install starts and does not open the main
                        // window. The install must finish or fail before the return is reached.
                        updateService.DownloadAndInstallAsync(updateInfo).Wait();
                        return;
                    }

                    // Hiding the splash keeps it from covering the dialog. It comes back only when
                    // the update is declined.
                    splash.Show();
                }
            }
            catch
            {
                // Update failures shouldn't block the app
            }

            // --- Step 7: Launch main form ---
            splash.UpdateStatus("Starting application...");
            Application.DoEvents();
            // This pause keeps the last status on screen for half a second before the main window
            // takes over.
            System.Threading.Thread.Sleep(500);
            splash.Close();

            // The settings passed in come from the last reload, so credentials entered during
            // re-auth reach the main window.
            Application.Run(new frmMain(db, settings));
        }

        /// <summary>
        /// Fetches only when the member table is empty, so later starts keep the saved list. An
        /// empty or missing server list leaves the table unchanged. Errors are shown and never stop
        /// startup.
        /// </summary>
        private static void TryFetchMembersIfEmpty(
            DatabaseService db, ApiClient api, string user, string authkey)
        {
            try
            {
                if (db.GetAllMembers().Count == 0)
                {
                    var members = api.GetMembersAsync(user, authkey, string.Empty).Result;
                    if (members?.members != null && members.members.Count > 0)
                    {
                        db.SaveMembers(members.members);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    "Failed to fetch members from API:\n" + ex.Message,
                    "Warning");
            }
        }
    }
}
