/*
 * Hosts a WebView2 page inside a form and connects it to the rest of the app. StartHidden creates
 * the window handle and runs Init once; Init builds the browser environment, sets up the page and
 * attaches the event handlers before the first navigation. When a split view is active, this
 * window's pane and its guest's pane are laid out side by side with a draggable bar, using the
 * shared splitFrac. Page requests such as DevTools calls, PDF export and case note reads are
 * answered by posting messages back with the request's id. KnowFile, LookOutside and Rebase share
 * knownPath, knownHash, knownStamp and outsideTold, which a UI timer and thread-pool work both use
 * to report edits made to the open file by other programs.
 */
using System;
using System.IO;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.Web.WebView2.WinForms;
using Microsoft.Web.WebView2.Core;

namespace IxdeTec
{
    public partial class WriterWindow : Form
    {
        // Creates the window's handle and starts the page without showing the window.
        public void StartHidden()
        {
            try
            {
                if (IsDisposed) return;
                // Reading Handle happens before the initStarted check, so a second call still
                // creates the handle if needed but never runs Init again.
                IntPtr h = Handle; // creates the window without showing it
                if (initStarted) return;
                initStarted = true;
                Init();
            }
            catch (Exception ex) { Native.Log("Split view, starting the report: " + ex.Message); }
        }

        // Shows the page again. Visibility off and back, once, gives the page another chance to draw.
        public void RevealPage()
        {
            try
            {
                if (web != null && !web.IsDisposed) { web.Visible = false; web.Visible = true; }
            }
            catch (Exception ex) { Native.Log("Split view, showing the page: " + ex.Message); }
        }

        public void FocusPage()
        {
            // A failed focus is ignored without logging.
            try { if (web != null && !web.IsDisposed) web.Focus(); } catch { }
        }

        // ---------------- Split view ----------------

        int SplitPx(int css)
        {
            // Converts a CSS-pixel length to device pixels for the screen holding the window,
            // using scale 1 if the lookup throws; for example 420 at scale 1.5 gives 630, and the
            // result is never below 1.
            float scale = 1f;
            try { scale = Native.ScaleFor(Bounds); } catch { }
            return Math.Max(1, (int)Math.Round(css * scale));
        }

        /// <summary>
        /// Splits the client area into a left pane, the bar and a right pane; splitFrac chooses the
        /// left share of the width left after the bar.
        /// </summary>
        void SplitLayout()
        {
            WriterWindow g = SplitGuest;
            // With no guest, or a pane still missing, nothing is laid out.
            if (g == null || g.pane == null || pane == null) return;
            try
            {
                Rectangle cr = ClientRectangle;
                // A minimized or zero-sized client area keeps the previous bounds.
                if (cr.Width <= 0 || cr.Height <= 0) return;
                int barW = SplitPx(6);
                int min = SplitPx(420);
                int avail = Math.Max(0, cr.Width - barW);
                int wLeft = (int)Math.Round(avail * splitFrac);
                // At scale 1 with a client width of 1206: avail is 1200, min is 420 and splitFrac
                // 0.2 gives 240, which is raised to 420. At width 806, avail is 800, which is
                // below 840, so each side gets 400 whatever splitFrac is.
                if (avail >= min * 2) wLeft = Math.Max(min, Math.Min(avail - min, wLeft));
                else wLeft = avail / 2;
                // splitGuestLeft only swaps which pane goes on which side; the arithmetic stays
                // the same.
                Panel l = splitGuestLeft ? g.pane : pane;
                Panel r = splitGuestLeft ? pane : g.pane;
                l.Bounds = new Rectangle(cr.X, cr.Y, wLeft, cr.Height);
                if (splitBar != null)
                {
                    splitBar.Bounds = new Rectangle(cr.X + wLeft, cr.Y, barW, cr.Height);
                    // Keeps the bar above both panes so it can still be grabbed where their edges
                    // meet.
                    splitBar.BringToFront();
                }
                // The right width is avail minus wLeft, so left, bar and right together fill the
                // client width.
                r.Bounds = new Rectangle(cr.X + wLeft + barW, cr.Y, Math.Max(0, avail - wLeft), cr.Height);
            }
            catch (Exception ex) { Native.Log("Split view layout: " + ex.Message); }
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            // A plain window with no guest skips layout entirely.
            if (SplitGuest != null) SplitLayout();
        }

        /// <summary>
        /// Turns a client x position from a bar drag into a new splitFrac. Subtracting half the bar
        /// width puts the bar's centre under the pointer: with barW 6 and x 303, pos is 300; with
        /// width 1200 that is raised to 420, and 420/1200 = 0.35 goes to ClampFrac.
        /// </summary>
        internal void SplitDragTo(int x)
        {
            Rectangle cr = ClientRectangle;
            int barW = SplitPx(6);
            int width = cr.Width - barW;
            // No room beside the bar, so splitFrac is left alone, which also avoids dividing by
            // zero.
            if (width <= 0) return;
            int min = SplitPx(420);
            int pos = x - barW / 2;
            if (width >= min * 2) pos = Math.Max(min, Math.Min(width - min, pos));
            splitFrac = ClampFrac((double)pos / width);
            SplitLayout();
        }

        /// <summary>
        /// Dragging only changes layout; Tabs hears about the split when the drag ends or when the
        /// split is reset to half.
        /// </summary>
        internal void SplitDragEnd() { Tabs.SplitMoved(this); }
        internal void SplitHalfAndHalf() { splitFrac = 0.5; SplitLayout(); Tabs.SplitMoved(this); }

        void SplitTheme()
        {
            // Repaints the bar in the current theme; errors are swallowed.
            try { if (splitBar != null && !splitBar.IsDisposed) { splitBar.Dark = dark; splitBar.Invalidate(); } } catch { }
        }

        void SplitFocused()
        {
            // Tabs is told only when this window takes part in a split, as host or as guest.
            try { if (SplitHost != null || SplitGuest != null) Tabs.FocusHalf(this); }
            catch (Exception ex) { Native.Log("Split view focus: " + ex.Message); }
        }

        static readonly Color DarkBack = Color.FromArgb(20, 26, 36);
        static readonly Color LightBack = Color.FromArgb(234, 238, 244);

        /// <summary>
        /// Allows only the listed route names, each optionally followed by a query made of the
        /// listed characters; "search?q=a+b" matches, while "search/x" and "note/other" do not,
        /// because both ends are anchored.
        /// </summary>
        static readonly Regex SnapPath = new Regex(@"^(hello|cases|search|recent|note/add|note|item)(\?[A-Za-z0-9_.~%&=+,!*'()\-]*)?$");

        /// <summary>
        /// Static, so every WriterWindow in the process shares these workers and this key set.
        /// </summary>
        static readonly SerialWorker kvWork = new SerialWorker("Writer kept values");
        static readonly SerialWorker deskWork = new SerialWorker("Writer desk");
        static readonly HashSet<string> liveKeys = new HashSet<string>();

        // One lane, in the order they were asked.
        static readonly SerialWorker CaseNotesWork = new SerialWorker("Writer case notes");

        async void Init()
        {
            try
            {
                // The browser's user data folder lives under the app's data folder.
                string wv2 = Path.Combine(Native.DataDir, "WebView2");
                var opts = new CoreWebView2EnvironmentOptions();
                SetLanguage(opts, "en-GB");
                opts.AdditionalBrowserArguments = "--enable-smooth-scrolling";
                List<string> langs = WebProfile.Wanted();
                // Recorded only when the list was actually applied.
                spellAtStart = WebProfile.ApplySpelling(langs) ? string.Join(",", langs.ToArray()) : null;
                var tEnv = CoreWebView2Environment.CreateAsync(null, wv2, opts);
                // The form may close while the environment is created, so disposal is checked
                // after each await.
                CoreWebView2Environment created = await tEnv;
                if (IsDisposed || web == null) return;
                env = created;
                await web.EnsureCoreWebView2Async(env);
                if (IsDisposed || web == null || web.CoreWebView2 == null) return;
                CoreWebView2 core = web.CoreWebView2;
                // Off by default: a file called devtools.txt in the data folder turns the tools on.
                core.Settings.AreDevToolsEnabled = File.Exists(Path.Combine(Native.DataDir, "devtools.txt"));
                core.Settings.IsStatusBarEnabled = false;
                PageKeysAndZoom(core);
                core.Settings.IsPasswordAutosaveEnabled = false;
                core.Settings.IsGeneralAutofillEnabled = false;
                core.Settings.AreHostObjectsAllowed = false;
                // Pages under Host are served from the ui folder next to the app.
                core.SetVirtualHostNameToFolderMapping(Host, Path.Combine(App.Dir, "ui"), CoreWebView2HostResourceAccessKind.Allow);
                CloudFonts.Map(core);
                AllowClipboardRead(core);
                // Handlers are attached before Navigate so the first navigation already raises
                // them.
                core.WebMessageReceived += OnMessage;
                core.NewWindowRequested += OnNewWindow;
                core.NavigationStarting += OnNavigating;
                core.ProcessFailed += OnProcessFailed;
                core.Navigate("https://writer.app/index.html");
            }
            catch (Exception ex)
            {
                // Logs the whole exception, stack included, where other handlers log only the
                // message.
                Native.Log("Window did not start: " + ex);
                if (IsDisposed) return;
                // Posted to the UI thread; the dialog then closes this window.
                BeginInvoke(new Action(ShowStartFailure));
            }
        }

        void OnProcessFailed(object s, CoreWebView2ProcessFailedEventArgs a)
        {
            Native.Log("WebView2 process failed: " + a.ProcessFailedKind + " " + a.Reason);
            // Only renderer exits and an unresponsive renderer lead to Recover; any other failure
            // kind is just logged.
            if (a.ProcessFailedKind == CoreWebView2ProcessFailedKind.RenderProcessExited
                || a.ProcessFailedKind == CoreWebView2ProcessFailedKind.RenderProcessUnresponsive
                || a.ProcessFailedKind == CoreWebView2ProcessFailedKind.FrameRenderProcessExited) Recover();
        }

        void ShowStartFailure()
        { MessageBox.Show(DialogOwner, "IxdeTec could not open its window.\r\n\r\nIt needs the Microsoft Edge WebView2 Runtime, which Windows 11 normally includes. If it is missing, Windows Update or Microsoft's WebView2 page can add it.\r\n\r\nDetails are in " + Path.Combine(Native.DataDir, "log.txt"), "IxdeTec", MessageBoxButtons.OK, MessageBoxIcon.Information); closeNow = true; Close(); }

        void OnLumiNavigated(object a, CoreWebView2NavigationCompletedEventArgs b)
        { LumiState(false); }

        void OnLumiSourceChanged(object a, CoreWebView2SourceChangedEventArgs b)
        { LumiState(null); }

        void OnLumiHistoryChanged(object a, object b)
        { LumiState(null); }

        void OnLumiTitleChanged(object a, object b)
        { LumiState(null); }

        async void CallDevTools(string method, string args, object id)
        {
            try
            {
                if (IsDisposed || web == null || web.CoreWebView2 == null) return;
                // Empty arguments are sent as an empty JSON object.
                string result = await web.CoreWebView2.CallDevToolsProtocolMethodAsync(method, string.IsNullOrEmpty(args) ? "{}" : args);
                // The caller's id is echoed in both the result and the error message; if the
                // browser is gone, no reply is sent.
                Post(Msg.Of("cdp", "id", id, "result", result ?? string.Empty));
            }
            catch (Exception ex) { Post(Msg.Of("error", "of", "cdp", "id", id, "message", ex.Message)); }
        }

        async void SaveAsPdf(string path, object id, object w, object h)
        {
            try
            {
                if (IsDisposed || web == null || web.CoreWebView2 == null) return;
                if (string.IsNullOrEmpty(path))
                {
                    Post(Msg.Of("error", "of", "printPdf", "id", id, "message", "The PDF has no place to be saved."));
                    return;
                }
                // A relative path is resolved against the process's current directory.
                string full = Path.GetFullPath(path);
                CoreWebView2PrintSettings ps = web.CoreWebView2.Environment.CreatePrintSettings();
                ps.ShouldPrintBackgrounds = true;
                ps.ShouldPrintHeaderAndFooter = false;
                ps.ShouldPrintSelectionOnly = false;
                ps.Orientation = CoreWebView2PrintOrientation.Portrait;
                ps.ScaleFactor = 1;
                ps.MarginTop = 0;
                ps.MarginBottom = 0;
                ps.MarginLeft = 0;
                ps.MarginRight = 0;
                // The page size comes in points; the print settings want inches.
                ps.PageWidth = Num(w, 595.3) / 72;
                ps.PageHeight = Num(h, 841.9) / 72;
                bool ok = await web.CoreWebView2.PrintToPdfAsync(full, ps);
                // Success needs both a true result and a file present at the path.
                if (!ok || !File.Exists(full))
                {
                    Post(Msg.Of("error", "of", "printPdf", "id", id, "message", "The PDF could not be saved there. Is the file open in another program?"));
                    return;
                }
                // Remembering the folder is best effort and cannot fail the save.
                try { Settings.RememberFolderOf(full); } catch { }
                Post(Msg.Of("saved", "of", "printPdf", "id", id, "path", full, "name", Path.GetFileName(full)));
            }
            catch (Exception ex)
            {
                Native.Log("Save as PDF: " + ex.Message);
                Post(Msg.Of("error", "of", "printPdf", "id", id, "message", "The PDF was not saved: " + ex.Message));
            }
        }

        async void AskCheckPage(CoreWebView2 core, Form popup)
        {
            try
            {
                // ExecuteScriptAsync returns the script's result as JSON, so a substring test is
                // used rather than an exact comparison.
                string result = await core.ExecuteScriptAsync(RefusalScript);
                if (result == null || !result.Contains("refused")) return;
                AskRefused("page");
                if (popup != null)
                {
                    // The popup is closed after the refusal is reported; an error while closing is
                    // ignored.
                    try { popup.Close(); } catch { }
                }
            }
            catch (Exception ex) { Native.Log("Ask sign-in check: " + ex.Message); }
        }

        /// <summary>
        /// Records path and hash as the version the page holds and makes sure the polling timer
        /// exists.
        /// </summary>
        void KnowFile(string path, string hash)
        {
            knownPath = path;
            knownHash = hash;
            outsideTold = false;      // the guard speaks once per known version, not once per check
            try
            {
                FileInfo fi = new FileInfo(path);
                // Size and time in one number, never tested for equality as a rule, only "changed since
                // the last look". A file can be rewritten without its size moving at all.
                knownStamp = fi.Exists ? (fi.Length ^ fi.LastWriteTimeUtc.Ticks) : 0;
            }
            catch { knownStamp = 0; }
            // A WinForms timer ticks on the thread that created it, so it is made only from the UI
            // thread and only once; LookOutside then runs every 4 seconds.
            if (outsideTimer == null && !InvokeRequired)
            {
                outsideTimer = new System.Windows.Forms.Timer();
                outsideTimer.Interval = 4000;
                outsideTimer.Tick += delegate { LookOutside(); };
                outsideTimer.Start();
            }
        }

        void LookOutside()
        {
            string p = knownPath, exp = knownHash;
            // Runs no check while a hash is already in progress, while nothing is known, or after
            // a change has been reported for this version.
            if (outsideBusy || string.IsNullOrEmpty(p) || string.IsNullOrEmpty(exp) || outsideTold) return;
            long stamp;
            try
            {
                FileInfo fi = new FileInfo(p);
                if (!fi.Exists) return;
                stamp = fi.Length ^ fi.LastWriteTimeUtc.Ticks;
            }
            catch { return; }
            // The cheap stamp comparison on the UI thread lets the costly hash run only when size
            // or write time has moved.
            if (stamp == knownStamp) return;
            outsideBusy = true;
            // Hashing runs on the thread pool; outsideBusy stops a second hash from starting until
            // this one finishes.
            System.Threading.ThreadPool.QueueUserWorkItem(delegate
            {
                try
                {
                    string now = Guard.DiskHash(p);
                    if (now == null || p != knownPath) return;   // the copy moved on meanwhile
                    // Storing the new stamp stops the same on-disk change from being hashed again
                    // on every tick.
                    knownStamp = stamp;
                    // pendingHash: the page saving this file right now writes a changed copy of it; not a
                    // stranger, and worth no warning, or every save would set it off.
                    if (now != knownHash && now != pendingHash && !outsideTold)
                    {
                        outsideTold = true;
                        // Falls back to the current time if the write time cannot be read.
                        DateTime modified = DateTime.Now;
                        try { modified = File.GetLastWriteTime(p); } catch { }
                        Native.Log("File changed outside Writer: " + Path.GetFileName(p) + " | known " + Guard.Short(knownHash) + " | on disk " + Guard.Short(now));
                        // Reported through PostLater, since this runs on a pool thread.
                        PostLater(Msg.Of("changedOutside", "path", p, "hash", now, "modified", Native.Iso(modified)));
                    }
                }
                catch (Exception ex) { Native.Log("Guard look: " + ex.Message); }
                finally { outsideBusy = false; }
            });
        }

        // The page saved this file and the copy on disk has become the next version.
        public void Rebase(string path, string from, string to)
        {
            // Paths are compared without regard to case.
            if (!string.Equals(knownPath, path, StringComparison.OrdinalIgnoreCase)) return;
            // The known version moves forward only when the page saved over the version being
            // watched; KnowFile also resets the stamp and the one-time warning.
            if (knownHash == from) KnowFile(path, to);
            // The page is told about the rebase even when the known hash did not match from.
            PostLater(Msg.Of("rebased", "path", path, "from", from, "hash", to));
        }

        // note reads and lists are answered from a background thread so a notes folder on a 50 MB
        // transcript cannot freeze the window. Returns false for anything that is not a notes
        // message so the caller falls through to its switch as before.
        bool RunCaseNotes(string type, Dictionary<string, object> d)
        {
            // Only these two message types are taken; the method returns true as soon as the work
            // is queued, and the reply comes later.
            if (type != "notesList" && type != "notesRead") return false;
            object id = Msg.O(d, "id");
            string path = Msg.S(d, "path");
            string file = Msg.S(d, "file");
            // All requests share one queue, so replies are posted in the order requests came in.
            CaseNotesWork.Add(delegate
            {
                Dictionary<string, object> msg;
                try
                {
                    // An empty path means no case folder, which gives found false or a read error.
                    string folder = string.IsNullOrEmpty(path) ? null : CaseLink.CaseFolderOf(path);
                    if (type == "notesList")
                    {
                        msg = Msg.Of("notesList", "id", id, "found", folder != null, "folder", folder ?? string.Empty, "allowed", folder != null && CaseLink.Allowed(folder));
                        if (folder != null)
                        {
                            // The folder name is best effort and is left out if it cannot be
                            // taken.
                            try { msg["folderName"] = Path.GetFileName(folder); }
                            catch { }
                            // Items are listed only for a permitted folder; otherwise the reply
                            // carries just the flags.
                            if (CaseLink.Allowed(folder)) msg["items"] = CaseNotes.List(folder, path);
                        }
                    }
                    else
                    {
                        // The file must sit inside the case folder: the page asked for a name, and
                        // names are not trusted.
                        if (folder == null || !CaseLink.Allowed(folder) || !CaseNotes.Inside(folder, file) || !File.Exists(file))
                            msg = Msg.Of("error", "of", "notesRead", "id", id, "message", "Writer can only show files in this child's case folder.");
                        else
                            msg = Msg.Of("notesText", "id", id, "file", file, "text", CaseNotes.Text(file), "transcript", CaseNotes.IsTranscript(Path.GetFileName(file)));
                    }
                }
                catch (Exception ex) { msg = Msg.Of("error", "of", type, "id", id, "message", "Writer could not read that file. " + ex.Message); }
                // Each queued request posts exactly one reply, whether success or error.
                PostLater(msg);
            });
            return true;
        }
    }
}
