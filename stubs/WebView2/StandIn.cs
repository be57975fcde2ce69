// Stand-in for Microsoft.Web.WebView2 (Edge's browser engine, which does not run here). It holds
// only the members that src/UI/frmArchive.cs calls: the page it is given is shown as text in a
// read-only box so a person sees what was loaded; scripts are not run.
using System;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;

namespace Microsoft.Web.WebView2.Core
{
    public class CoreWebView2EnvironmentOptions
    {
    }

    public class CoreWebView2Environment
    {
        public string? UserDataFolder { get; private set; }

        public static Task<CoreWebView2Environment> CreateAsync(
            string? browserExecutableFolder = null, string? userDataFolder = null,
            CoreWebView2EnvironmentOptions? options = null)
        {
            return Task.FromResult(new CoreWebView2Environment { UserDataFolder = userDataFolder });
        }
    }

    public class CoreWebView2
    {
        private readonly TextBox _view;

        internal CoreWebView2(TextBox view)
        {
            _view = view;
        }

        public void NavigateToString(string htmlContent)
        {
            _view.Text = htmlContent.Replace("\r\n", "\n").Replace("\n", Environment.NewLine);
        }

        // No engine runs the script; the answer is what a script without a result gives.
        public Task<string> ExecuteScriptAsync(string javaScript)
        {
            return Task.FromResult("null");
        }
    }
}

namespace Microsoft.Web.WebView2.WinForms
{
    // A Panel and not a plain Control: under Mono a box docked in a plain Control is drawn one line
    // tall until the first resize, while one docked in a Panel fills it from the start.
    public class WebView2 : Panel
    {
        private readonly TextBox _view = new()
        {
            Multiline = true,
            Dock = DockStyle.Fill,
            ReadOnly = true,
            ScrollBars = ScrollBars.Both
        };

        public WebView2()
        {
            Controls.Add(_view);
        }

        // Null until EnsureCoreWebView2Async has run, as with the real control.
        public CoreWebView2 CoreWebView2 { get; private set; } = null!;

        public Task EnsureCoreWebView2Async(CoreWebView2Environment? environment = null)
        {
            CoreWebView2 ??= new CoreWebView2(_view);
            return Task.CompletedTask;
        }
    }
}
