namespace GTClientNew
{
    /// <summary>
    /// .NET 6 and later generate this class; for .NET Framework 4.8 it is written here, doing what
    /// the generated one does for a program without custom fonts or high-DPI settings.
    /// </summary>
    internal static class ApplicationConfiguration
    {
        public static void Initialize()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
        }
    }
}
