// Stand-in for Microsoft Edge WebView2 (Microsoft.Web.WebView2.Core and .WinForms), which needs Edge
// and its native loader and so cannot run here. Only the members IxdeTec calls. No page script runs
// (there is no script engine, so ExecuteScriptAsync answers "null", Edge's answer for no value):
// Navigate resolves the address through the virtual host mappings and raises the navigation events,
// PostWebMessageAsJson keeps what the host posted (Posted), and RaiseWebMessage delivers a message
// on the window's thread as the page's chrome.webview.postMessage would.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Microsoft.Web.WebView2.Core
{
    public enum CoreWebView2HostResourceAccessKind { Deny, Allow, DenyCors }
    public enum CoreWebView2ProcessFailedKind { BrowserProcessExited, RenderProcessExited, RenderProcessUnresponsive, FrameRenderProcessExited, UtilityProcessExited }
    public enum CoreWebView2ProcessFailedReason { Unexpected, Unresponsive, Terminated, Crashed, LaunchFailed, OutOfMemory }
    public enum CoreWebView2PrintOrientation { Portrait, Landscape }
    public enum CoreWebView2PermissionKind { UnknownPermission, Microphone, Camera, Geolocation, Notifications, OtherSensors, ClipboardRead }
    public enum CoreWebView2PermissionState { Default, Allow, Deny }
    public enum CoreWebView2KeyEventKind { KeyDown, KeyUp, SystemKeyDown, SystemKeyUp }
    public enum CoreWebView2PreferredColorScheme { Auto, Light, Dark }

    public class CoreWebView2EnvironmentOptions
    {
        public string AdditionalBrowserArguments { get; set; }
        public string Language { get; set; }
    }

    public class CoreWebView2ControllerOptions
    {
        public string ProfileName { get; set; }
        public bool IsInPrivateModeEnabled { get; set; }
        public string ScriptLocale { get; set; }
    }

    public class CoreWebView2Environment
    {
        // The "runtime" is this assembly; its version is the one reported.
        public static string GetAvailableBrowserVersionString(string browserExecutableFolder = null, CoreWebView2EnvironmentOptions options = null)
        {
            return typeof(CoreWebView2Environment).Assembly.GetName().Version.ToString();
        }

        public static Task<CoreWebView2Environment> CreateAsync(string browserExecutableFolder = null, string userDataFolder = null, CoreWebView2EnvironmentOptions options = null)
        {
            if (!string.IsNullOrEmpty(userDataFolder)) Directory.CreateDirectory(userDataFolder);
            return Task.FromResult(new CoreWebView2Environment());
        }

        public CoreWebView2PrintSettings CreatePrintSettings() { return new CoreWebView2PrintSettings(); }
        public CoreWebView2ControllerOptions CreateCoreWebView2ControllerOptions() { return new CoreWebView2ControllerOptions(); }
    }

    /// <summary>
    /// Apart from IsWebMessageEnabled, which decides whether posting and receiving messages does
    /// anything, these settings are only stored and never applied, while Edge acts on each of them.
    /// </summary>
    public class CoreWebView2Settings
    {
        public bool AreDevToolsEnabled { get; set; } = true;
        public bool IsStatusBarEnabled { get; set; } = true;
        public bool IsPasswordAutosaveEnabled { get; set; }
        public bool IsGeneralAutofillEnabled { get; set; } = true;
        public bool AreHostObjectsAllowed { get; set; } = true;
        public bool IsWebMessageEnabled { get; set; } = true;
        public bool IsZoomControlEnabled { get; set; } = true;
        public bool AreBrowserAcceleratorKeysEnabled { get; set; } = true;
        public bool IsPinchZoomEnabled { get; set; } = true;
        public bool IsSwipeNavigationEnabled { get; set; } = true;
    }

    public class CoreWebView2Profile
    {
        public string ProfileName { get; internal set; }
        public CoreWebView2PreferredColorScheme PreferredColorScheme { get; set; }
        public string DefaultDownloadFolderPath { get; set; }
        // The stand-in keeps no cookies, history or cache, so there is nothing to clear.
        public Task ClearBrowsingDataAsync() { return Task.FromResult(0); }
    }

    public class CoreWebView2PrintSettings
    {
        public bool ShouldPrintBackgrounds { get; set; }
        public bool ShouldPrintHeaderAndFooter { get; set; } = true;
        public bool ShouldPrintSelectionOnly { get; set; }
        public CoreWebView2PrintOrientation Orientation { get; set; }
        public double ScaleFactor { get; set; } = 1;
        public double MarginTop { get; set; } = 0.4;
        public double MarginBottom { get; set; } = 0.4;
        public double MarginLeft { get; set; } = 0.4;
        public double MarginRight { get; set; } = 0.4;
        public double PageWidth { get; set; } = 8.5;
        public double PageHeight { get; set; } = 11;
    }

    // Nothing waits on a new-window request here, so completing it has nothing to release.
    public class CoreWebView2Deferral { public void Complete() { } }

    public class CoreWebView2NavigationStartingEventArgs : EventArgs
    {
        public string Uri { get; internal set; }
        public bool IsUserInitiated { get; internal set; }
        public bool IsRedirected { get; internal set; }
        public bool Cancel { get; set; }
    }
    public class CoreWebView2NavigationCompletedEventArgs : EventArgs { }
    public class CoreWebView2SourceChangedEventArgs : EventArgs { }
    public class CoreWebView2NewWindowRequestedEventArgs : EventArgs
    {
        public string Uri { get; internal set; }
        public bool Handled { get; set; }
        public CoreWebView2Deferral GetDeferral() { return new CoreWebView2Deferral(); }
    }
    public class CoreWebView2PermissionRequestedEventArgs : EventArgs
    {
        public CoreWebView2PermissionKind PermissionKind { get; internal set; }
        public string Uri { get; internal set; }
        public CoreWebView2PermissionState State { get; set; }
    }
    public class CoreWebView2ProcessFailedEventArgs : EventArgs
    {
        public CoreWebView2ProcessFailedKind ProcessFailedKind { get; internal set; }
        public CoreWebView2ProcessFailedReason Reason { get; internal set; }
    }
    public class CoreWebView2WebMessageReceivedEventArgs : EventArgs
    {
        public string WebMessageAsJson { get; internal set; }
    }
    public class CoreWebView2AcceleratorKeyPressedEventArgs : EventArgs
    {
        public CoreWebView2KeyEventKind KeyEventKind { get; internal set; }
        public uint VirtualKey { get; internal set; }
        public bool Handled { get; set; }
    }

    public class CoreWebView2Controller
    {
        public event EventHandler<CoreWebView2AcceleratorKeyPressedEventArgs> AcceleratorKeyPressed;
        public CoreWebView2 CoreWebView2 { get; internal set; }
        // A key pressed inside the view goes to the controller first, as Edge does.
        internal bool Key(Keys k)
        {
            var a = new CoreWebView2AcceleratorKeyPressedEventArgs { KeyEventKind = CoreWebView2KeyEventKind.KeyDown, VirtualKey = (uint)k };
            AcceleratorKeyPressed?.Invoke(this, a);
            return a.Handled;
        }
    }

    public class CoreWebView2
    {
        readonly Control ui;
        readonly Dictionary<string, string> hosts = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        readonly List<string> history = new List<string>();
        readonly List<string> posted = new List<string>();
        internal Action Changed;

        internal CoreWebView2(CoreWebView2Environment env, CoreWebView2ControllerOptions o, Control view)
        {
            Environment = env;
            ui = view;
            Profile = new CoreWebView2Profile { ProfileName = o == null ? "Default" : o.ProfileName };
        }

        public CoreWebView2Settings Settings { get; } = new CoreWebView2Settings();
        public CoreWebView2Profile Profile { get; }
        public CoreWebView2Environment Environment { get; }
        public string Source { get; private set; } = "about:blank";
        public string DocumentTitle { get; private set; } = string.Empty;
        public bool CanGoBack { get { return history.Count > 1; } }

        public event EventHandler<CoreWebView2WebMessageReceivedEventArgs> WebMessageReceived;
#pragma warning disable CS0067 // raised by page script, pop-ups, clipboard reads and renderer crashes, none of which exist here
        public event EventHandler<CoreWebView2NewWindowRequestedEventArgs> NewWindowRequested;
        public event EventHandler<CoreWebView2NavigationStartingEventArgs> NavigationStarting;
        public event EventHandler<CoreWebView2NavigationCompletedEventArgs> NavigationCompleted;
        public event EventHandler<CoreWebView2ProcessFailedEventArgs> ProcessFailed;
        public event EventHandler<CoreWebView2PermissionRequestedEventArgs> PermissionRequested;
        public event EventHandler<CoreWebView2SourceChangedEventArgs> SourceChanged;
        public event EventHandler<object> HistoryChanged;
        public event EventHandler<object> DocumentTitleChanged;
#pragma warning restore CS0067

        // Events reach the handlers later, on the view's thread, as Edge delivers them.
        void OnUi(Action a) { if (ui.IsHandleCreated && !ui.IsDisposed) ui.BeginInvoke(a); else a(); }

        public void SetVirtualHostNameToFolderMapping(string hostName, string folderPath, CoreWebView2HostResourceAccessKind accessKind)
        {
            // The access kind is ignored, so a mapped folder resolves the same way whichever kind
            // is passed, while Edge uses it to limit which other origins may load the mapped
            // files.
            hosts[hostName] = folderPath;
        }

        // The file a mapped https address stands for, or null.
        string Local(Uri u)
        {
            string dir;
            if (u.Scheme == Uri.UriSchemeFile) return u.LocalPath;
            if (!hosts.TryGetValue(u.Host, out dir)) return null;
            string rel = Uri.UnescapeDataString(u.AbsolutePath).TrimStart('/');
            return Path.Combine(dir, rel.Length == 0 ? "index.html" : rel.Replace('/', Path.DirectorySeparatorChar));
        }

        public void Navigate(string uri) { Go(uri, true); }

        void Go(string uri, bool add)
        {
            var start = new CoreWebView2NavigationStartingEventArgs { Uri = uri };
            OnUi(delegate
            {
                NavigationStarting?.Invoke(this, start);
                if (start.Cancel) { NavigationCompleted?.Invoke(this, new CoreWebView2NavigationCompletedEventArgs()); return; }
                Uri u;
                string file = Uri.TryCreate(uri, UriKind.Absolute, out u) ? Local(u) : null;
                // A missing or unmapped file is not treated as a failure here: Source, history and
                // title still change, and the completed event has no IsSuccess flag. Edge reports
                // such a load with IsSuccess false and shows its error page.
                bool ok = file != null && File.Exists(file);
                Source = uri;
                if (add) { history.Add(uri); HistoryChanged?.Invoke(this, null); }
                SourceChanged?.Invoke(this, new CoreWebView2SourceChangedEventArgs());
                Match t = ok ? Regex.Match(File.ReadAllText(file), @"<title>(.*?)</title>", RegexOptions.Singleline | RegexOptions.IgnoreCase) : Match.Empty;
                DocumentTitle = t.Success ? t.Groups[1].Value.Trim() : uri;
                DocumentTitleChanged?.Invoke(this, null);
                Changed?.Invoke();
                NavigationCompleted?.Invoke(this, new CoreWebView2NavigationCompletedEventArgs());
            });
        }

        public void Reload() { Go(Source, false); }

        public void GoBack()
        {
            if (!CanGoBack) return;
            // The newest entry is dropped rather than kept for going forward, so unlike Edge there
            // is no forward history. HistoryChanged below fires at once, before the queued
            // navigation runs.
            history.RemoveAt(history.Count - 1);
            Go(history[history.Count - 1], false);
            HistoryChanged?.Invoke(this, null);
        }

        // No script engine: every script evaluates to nothing, which Edge reports as "null" (see the top).
        public Task<string> ExecuteScriptAsync(string javaScript) { return Task.FromResult("null"); }

        public Task<string> CallDevToolsProtocolMethodAsync(string methodName, string parametersAsJson)
        {
            // The one method answered: the product with this runtime's version (IxdeTec hands it to the page unread).
            if (methodName == "Browser.getVersion")
                return Task.FromResult("{\"product\":\"WebView2/" + CoreWebView2Environment.GetAvailableBrowserVersionString() + "\"}");
            var t = new TaskCompletionSource<string>();
            t.SetException(new NotSupportedException("The DevTools method " + methodName + " is not available in the WebView2 stand-in."));
            return t.Task;
        }

        // A one-page PDF of the page size asked for, carrying the page's title as its text.
        public Task<bool> PrintToPdfAsync(string resultFilePath, CoreWebView2PrintSettings s)
        {
            s = s ?? new CoreWebView2PrintSettings();
            double w = (s.Orientation == CoreWebView2PrintOrientation.Landscape ? s.PageHeight : s.PageWidth) * 72;
            double h = (s.Orientation == CoreWebView2PrintOrientation.Landscape ? s.PageWidth : s.PageHeight) * 72;
            string text = Regex.Replace(DocumentTitle ?? string.Empty, @"[^\x20-\x7e]", "?").Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)");
            string content = "BT /F1 12 Tf 36 " + (h - 48).ToString("0.##", System.Globalization.CultureInfo.InvariantCulture) + " Td (" + text + ") Tj ET";
            string[] objs = {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                string.Format(System.Globalization.CultureInfo.InvariantCulture, "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 {0:0.##} {1:0.##}] /Contents 4 0 R /Resources << /Font << /F1 5 0 R >> >> >>", w, h),
                "<< /Length " + content.Length + " >>\nstream\n" + content + "\nendstream",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>" };
            try
            {
                var pdf = new StringBuilder("%PDF-1.4\n");
                var at = new List<int>();
                for (int i = 0; i < objs.Length; i++) { at.Add(pdf.Length); pdf.Append(i + 1).Append(" 0 obj\n").Append(objs[i]).Append("\nendobj\n"); }
                int xref = pdf.Length;
                pdf.Append("xref\n0 ").Append(objs.Length + 1).Append("\n0000000000 65535 f \n");
                foreach (int a in at) pdf.Append(a.ToString("D10")).Append(" 00000 n \n");
                pdf.Append("trailer\n<< /Size ").Append(objs.Length + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
                File.WriteAllText(resultFilePath, pdf.ToString(), Encoding.ASCII);
                return Task.FromResult(true);
            }
            catch (IOException) { return Task.FromResult(false); }
            catch (UnauthorizedAccessException) { return Task.FromResult(false); }
        }

        public void PostWebMessageAsJson(string webMessageAsJson)
        {
            if (!Settings.IsWebMessageEnabled) return;
            lock (posted) posted.Add(webMessageAsJson);
            Changed?.Invoke();
        }

        // What the host has posted to the page so far, oldest first.
        public string[] Posted { get { lock (posted) return posted.ToArray(); } }

        // The page posting a message (chrome.webview.postMessage): delivered on the view's thread.
        public void RaiseWebMessage(string webMessageAsJson)
        {
            if (!Settings.IsWebMessageEnabled) return;
            OnUi(delegate { WebMessageReceived?.Invoke(this, new CoreWebView2WebMessageReceivedEventArgs { WebMessageAsJson = webMessageAsJson }); });
        }
    }
}

namespace Microsoft.Web.WebView2.WinForms
{
    using Microsoft.Web.WebView2.Core;

    // A plain control: it shows the page's title and address, and the last message type posted to it.
    public class WebView2 : Control
    {
        CoreWebView2Controller _coreWebView2Controller;

        public CoreWebView2 CoreWebView2 { get { return _coreWebView2Controller == null ? null : _coreWebView2Controller.CoreWebView2; } }
        /// <summary>
        /// Only stored: nothing reads it when drawing, while Edge zooms the page by this factor.
        /// </summary>
        public double ZoomFactor { get; set; } = 1.0;
        public Color DefaultBackgroundColor { get { return BackColor; } set { BackColor = value; } }

        public Task EnsureCoreWebView2Async(CoreWebView2Environment environment = null, CoreWebView2ControllerOptions controllerOptions = null)
        {
            // A later call returns at once whatever environment it passes, while Edge throws an
            // ArgumentException when a later call names a different environment; here the view
            // also exists before the task is returned.
            if (_coreWebView2Controller == null)
            {
                if (environment == null) environment = CoreWebView2Environment.CreateAsync().Result;
                var core = new CoreWebView2(environment, controllerOptions, this);
                core.Changed = delegate { if (IsHandleCreated && !IsDisposed) BeginInvoke(new Action(Invalidate)); };
                _coreWebView2Controller = new CoreWebView2Controller { CoreWebView2 = core };
            }
            return Task.FromResult(0);
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // Every key reaching ProcessCmdKey goes out as one KeyDown with its modifiers
            // stripped, while Edge also raises AcceleratorKeyPressed when keys are released.
            if (_coreWebView2Controller != null && _coreWebView2Controller.Key(keyData & Keys.KeyCode)) return true;
            return base.ProcessCmdKey(ref msg, keyData);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            CoreWebView2 c = CoreWebView2;
            if (c == null) return;
            string[] p = c.Posted;
            string last = p.Length == 0 ? string.Empty : Regex.Match(p[p.Length - 1], "\"type\":\"([^\"]*)\"").Groups[1].Value;
            TextRenderer.DrawText(e.Graphics, c.DocumentTitle + "\n" + c.Source + "\n" + (last.Length > 0 ? "last message: " + last : string.Empty),
                Font, ClientRectangle, BackColor.GetBrightness() < 0.5 ? Color.White : Color.Black, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
        }
    }
}
