using System.Text.Json;
using GTClientNew.Models;

namespace GTClientNew.Services
{
    /// <summary>
    /// Keeps UiSettingsModel as JSON beside the database, in the same application-data folder.
    /// </summary>
    public static class UiSettingsService
    {
        private static readonly string SettingsPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "GTClientNew",
            "ui_settings.json");

        /// <summary>
        /// Defaults until a file has been saved.
        /// </summary>
        public static UiSettingsModel Load()
        {
            if (!File.Exists(SettingsPath))
                return new UiSettingsModel();

            return JsonSerializer.Deserialize<UiSettingsModel>(File.ReadAllText(SettingsPath)) ?? new UiSettingsModel();
        }

        public static void Save(UiSettingsModel settings)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(SettingsPath)!);
            File.WriteAllText(SettingsPath, JsonSerializer.Serialize(settings, new JsonSerializerOptions { WriteIndented = true }));
        }
    }
}
