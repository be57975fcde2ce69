using GTClientNew.Models;

namespace GTClientNew.Services
{
    /// <summary>
    /// Remembers a window's position and size by its form name in UiSettingsModel.
    /// </summary>
    public static class FormLayoutHelper
    {
        public static void Restore(Form form, UiSettingsModel settings)
        {
            if (!settings.FormLayouts.TryGetValue(form.Name, out var layout))
                return;

            // Manual placement keeps StartPosition from moving the window when it is shown.
            form.StartPosition = FormStartPosition.Manual;
            form.Bounds = new Rectangle(layout.X, layout.Y, layout.Width, layout.Height);
        }

        public static void Save(Form form, UiSettingsModel settings)
        {
            // A minimized or maximized window keeps its normal size in RestoreBounds.
            var bounds = form.WindowState == FormWindowState.Normal ? form.Bounds : form.RestoreBounds;
            settings.FormLayouts[form.Name] = new FormLayout
            {
                X = bounds.X,
                Y = bounds.Y,
                Width = bounds.Width,
                Height = bounds.Height
            };
            UiSettingsService.Save(settings);
        }
    }
}
