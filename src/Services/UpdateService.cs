using System.Diagnostics;
using GTClientNew.Models;

namespace GTClientNew.Services
{
    public class UpdateService
    {
        private readonly ApiClient _api;

        public UpdateService(ApiClient api)
        {
            _api = api;
        }

        /// <summary>
        /// The program's own version (major.minor.build), also the key of the local database wipe.
        /// </summary>
        public static string GetCurrentVersion()
        {
            return typeof(UpdateService).Assembly.GetName().Version.ToString(3);
        }

        /// <summary>
        /// Returns the server's update info only when its version is newer than this program's;
        /// an equal, older or unreadable version gives null.
        /// </summary>
        public async Task<UpdateInfo?> CheckForUpdateAsync()
        {
            var info = await _api.GetLatestVersionAsync().ConfigureAwait(false);
            if (info == null || !Version.TryParse(info.version, out var latest))
                return null;

            return latest > Version.Parse(GetCurrentVersion()) ? info : null;
        }

        /// <summary>
        /// Downloads the installer into the temp folder under the name it has on the server, then
        /// starts it; the caller exits so the installer can replace the program.
        /// </summary>
        public async Task DownloadAndInstallAsync(UpdateInfo info)
        {
            var url = info.downloadUrl ?? throw new InvalidOperationException("The update has no download address.");
            var path = Path.Combine(Path.GetTempPath(), Path.GetFileName(url));
            await _api.DownloadFileAsync(url, path).ConfigureAwait(false);
            Process.Start(new ProcessStartInfo { FileName = path, UseShellExecute = true });
        }
    }
}
