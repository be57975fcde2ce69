namespace GTClientNew.Models
{
    /// <summary>
    /// Appearance and remembered positions, kept in a JSON file by UiSettingsService. Colours are
    /// stored as ARGB integers so the file stays plain JSON.
    /// </summary>
    public class UiSettingsModel
    {
        public string FontName { get; set; } = "Segoe UI";
        public float FontSize { get; set; } = 10f;
        public FontStyle FontStyle { get; set; } = FontStyle.Regular;
        public int ForeColorArgb { get; set; } = Color.Black.ToArgb();
        public int BackColorArgb { get; set; } = Color.White.ToArgb();
        // Dark text on a light band: Mono draws no band behind the header, and light text would
        // vanish on the white page there.
        public int HeaderBackColorArgb { get; set; } = Color.FromArgb(220, 230, 242).ToArgb();
        public int HeaderForeColorArgb { get; set; } = Color.FromArgb(43, 87, 154).ToArgb();
        public List<string> IgnoredIncomingCodes { get; set; } = new();
        public Dictionary<string, long> LastViewedOids { get; set; } = new();
        public Dictionary<string, FormLayout> FormLayouts { get; set; } = new();
    }

    /// <summary>
    /// A window's restored position and size, keyed by its form name in UiSettingsModel.
    /// </summary>
    public class FormLayout
    {
        public int X { get; set; }
        public int Y { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
    }
}
