/*
 * Hosts a WebView2 page and serves as its native side. Run takes each request the page sends, by
 * type name, and either answers it or hands it on to RunMore and then RunRest. The requests cover
 * file dialogs, file reads, queued saves, templates, theme, title and self-test; replies go back
 * to the page as Msg dictionaries through Post or PostLater. Closing is a handshake: OnFormClosing
 * cancels the first close while the page is ready and posts "closing". A 100 ms timer and the
 * page's closeReady, closeWait, closeNow and closeCancel requests then decide when CloseForReal
 * and FinishClose close the window, which waits first for SaveQueue and DeskBusy. Saves run as
 * delegates on SaveQueue through Guard.Save and update currentPath, recents and known file hashes.
 * A second web view, lumi, is placed over a rectangle the page reports, and its navigation is held
 * to https addresses that IsLumi accepts.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Text;
using System.Windows.Forms;
using System.Web.Script.Serialization;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;

namespace IxdeTec {
    public partial class WriterWindow : Form {
        /// <summary>
        /// Updater.Detach runs only once the window has really closed, not on close attempts that
        /// were cancelled.
        /// </summary>
        protected override void OnFormClosed(FormClosedEventArgs e) {
            Updater.Detach(this);
            base.OnFormClosed(e);
        }

        /// <summary>
        /// Tabs.NoteClosing hears of every close attempt and its reason, including attempts
        /// cancelled just below. The close is held back only while closeNow is unset, Windows or
        /// the Task Manager is not the one closing, and the page is ready with a live CoreWebView2.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e) {
            Tabs.NoteClosing(this, e.CloseReason);
            if (!closeNow && e.CloseReason != CloseReason.WindowsShutDown &&
                    e.CloseReason != CloseReason.TaskManagerClosing && pageReady &&
                    web != null && web.CoreWebView2 != null) {
                // A window with unsaved work may want to ask about it, so
                // check with the page first.
                e.Cancel = true;
                // The closeAsked guard means repeated close attempts during the handshake post
                // "closing" only once and create only one timer; closeAskedAt marks the start of
                // every wait limit counted in CloseTick and FinishClose.
                if (!closeAsked) {
                    closeAsked = true;
                    closeAskedAt = DateTime.Now;
                    Post(Msg.Of("closing"));
                    // A Windows Forms timer ticks on the UI thread, so CloseTick can read and set
                    // the close flags without locking.
                    closeTimer = new System.Windows.Forms.Timer();
                    closeTimer.Interval = 100;
                    closeTimer.Tick += delegate { CloseTick(); };
                    closeTimer.Start();
                }
                // The base handler still runs with e.Cancel already true, so the close stays
                // cancelled.
                base.OnFormClosing(e);
                return;
            }
            // When Windows or the Task Manager closes the window, wait a
            // moment for a save that is still writing.
            if (e.CloseReason == CloseReason.WindowsShutDown ||
                    e.CloseReason == CloseReason.TaskManagerClosing) {
                // The UI thread is blocked here, polling SaveQueue.Busy every 50 ms for at most 3
                // seconds; after that the window closes whether or not the save has finished.
                DateTime lim = DateTime.Now.AddSeconds(3);
                while (SaveQueue.Busy && DateTime.Now < lim) System.Threading.Thread.Sleep(50);
            }
            // This point is reached only when the close goes ahead, so the bounds are stored once,
            // either right away or after CloseForReal has set closeNow.
            SaveBounds();
            base.OnFormClosing(e);
        }

        /// <summary>
        /// If the page has neither answered nor asked to wait, the window closes 3 seconds after
        /// the close was asked. For example, with the close asked at 0 s and no reply, the first
        /// tick at or after 3.0 s calls CloseForReal. While closeWaiting is set, the tick does
        /// nothing until closeNow or closeCancel arrives. Once closeNow is set, each tick retries
        /// FinishClose, which may still be waiting for saves.
        /// </summary>
        private void CloseTick() {
            if (!closeNow && !closeWaiting && (DateTime.Now - closeAskedAt).TotalSeconds >= 3) {
                Native.Log("The page did not answer the close request in time; closing.");
                CloseForReal();
                return;
            }
            if (closeNow) FinishClose();
        }

        /// <summary>
        /// Setting closeNow first lets the later Close call pass straight through OnFormClosing.
        /// </summary>
        private void CloseForReal() {
            closeNow = true;
            FinishClose();
        }

        /// <summary>
        /// FinishClose returns without closing while a save is busy, for up to 18 s after
        /// closeAskedAt, or while DeskBusy holds, for up to 6 s. The timer then calls it again on
        /// the next tick. For example, a save still writing at 5 s delays the close, but at 18 s
        /// the window closes anyway. closeQueued makes sure only one Close is ever queued.
        /// </summary>
        private void FinishClose() {
            if (IsDisposed || closeQueued) return;
            // Wait a while for a save that is still writing, and for open files.
            if (SaveQueue.Busy && (DateTime.Now - closeAskedAt).TotalSeconds < 18.0) return;
            if (DeskBusy && (DateTime.Now - closeAskedAt).TotalSeconds < 6.0) return;
            if (closeTimer != null) {
                closeTimer.Stop();
                closeTimer.Dispose();
                closeTimer = null;
            }
            closeQueued = true;
            // Close runs later on the UI thread, after the current tick or request handler has
            // returned; the IsDisposed check covers a window disposed in between.
            BeginInvoke((Action)delegate { if (!IsDisposed) Close(); });
        }

        /// <summary>
        /// A window inside a split host keeps no bounds of its own. When the window is minimized or
        /// maximized, RestoreBounds holds its normal-state rectangle, so that is the one stored,
        /// and the maximized flag is saved separately.
        /// </summary>
        private void SaveBounds() {
            if (SplitHost != null) return;
            try {
                Rectangle r = WindowState == FormWindowState.Normal ? Bounds : RestoreBounds;
                // An empty rectangle is never stored, so a window with no usable size does not
                // overwrite a good saved position.
                if (r.Width > 0 && r.Height > 0)
                    Settings.SaveBounds(r, WindowState == FormWindowState.Maximized);
            } catch (Exception ex) { Native.Log("Window position not saved: " + ex.Message); }
        }

        /// <summary>
        /// The base handler runs first, so the message is handled normally before the app's theme
        /// is checked.
        /// </summary>
        protected override void WndProc(ref Message m) {
            base.WndProc(ref m);
            const int WM_SETTINGCHANGE = 0x001A;
            if (m.Msg == WM_SETTINGCHANGE) {
                try {
                    bool now = Native.AppsDark();
                    // WM_SETTINGCHANGE arrives for many kinds of setting, so the page hears only
                    // of a real change against the last value kept in winDark.
                    if (now == winDark) return;
                    winDark = now;
                    Native.Log("Windows app mode changed to " + (now ? "dark" : "light"));
                    // winDark is updated even before the page is ready, and "hello" then carries
                    // the current mode. The Post is queued with BeginInvoke so it runs after
                    // WndProc has returned.
                    if (pageReady) {
                        BeginInvoke((MethodInvoker)delegate {
                            Post(Msg.Of("winTheme", "dark", now));
                        });
                    }
                } catch (Exception ex) { Native.Log("Windows theme: " + ex.Message); }
            }
        }


        /// <summary>
        /// Reloads are limited to three in any two minutes. Times older than 2 minutes are dropped
        /// first; if three remain, nothing is reloaded. For example, with reloads at 0:00, 0:30 and
        /// 1:00, a stop at 1:30 is only logged, but at 2:01 the 0:00 entry has expired and a reload
        /// is allowed.
        /// </summary>
        private void Recover() {
            try {
                DateTime now = DateTime.Now;
                recoveries.RemoveAll(delegate(DateTime t) { return (now - t).TotalMinutes > 2; });
                if (recoveries.Count >= 3) { Native.Log("Page stopped again; not reloading"); return; }
                recoveries.Add(now);
                BeginInvoke((MethodInvoker)delegate {
                    try {
                        // pageReady is cleared until the reloaded page sends "ready" again, so the
                        // close handshake and theme posts wait for it; reloadedAt lets "ready"
                        // tell the page that it was reloaded.
                        pageReady = false;
                        reloadedAt = DateTime.Now;
                        if (web != null && web.CoreWebView2 != null) web.CoreWebView2.Reload();
                        Native.Log("Page loaded again after it stopped");
                    } catch (Exception ex) { Native.Log("Reload: " + ex.Message); }
                });
            } catch (Exception ex) { Native.Log("Recover: " + ex.Message); }
        }

        /// <summary>
        /// The background goes on the form, the page's default background and the pane, so no light
        /// or dark flash shows behind content still loading. Failures there are ignored so that the
        /// split view, title bar, lumi and ask themes still follow.
        /// </summary>
        private void SetTheme(bool isDark) {
            dark = isDark;
            BackColor = dark ? DarkBack : LightBack;
            try {
                if (web != null) web.DefaultBackgroundColor = BackColor;
                if (pane != null) pane.BackColor = BackColor;
            } catch { }
            SplitTheme();
            // The title bar can be themed only once a window handle exists.
            if (IsHandleCreated) Native.DarkTitle(Handle, dark);
            LumiTheme();
            AskTheme();
        }

        protected override void Dispose(bool disposing) {
            if (disposing) {
                // A failure while releasing the split view is logged, so the timers and web views
                // below are still disposed.
                try { SplitRelease(); } catch (Exception ex) { Native.Log("Split view, closing: " + ex.Message); }
                if (closeTimer != null) {
                    closeTimer.Stop();
                    closeTimer.Dispose();
                    closeTimer = null;
                }
                if (updateTimer != null) { updateTimer.Stop(); updateTimer.Dispose(); updateTimer = null; }
                LumiDispose();
                AskDispose();
                if (web != null) { try { web.Dispose(); } catch { } web = null; }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The page's requests come in here by type name, and their fields are read from d with
        /// Msg.S, Msg.B and Msg.O. Any type not listed falls through to RunMore.
        /// </summary>
        private void Run(string type, Dictionary<string, object> d) {
            switch (type) {
                case "ready":
                    // pageReady gates the close handshake, theme forwarding and file reloads.
                    // "hello" gives the page the version, the dark mode, the user name and whether
                    // a self-test is running.
                    pageReady = true;
                    Native.Log("Page ready; Windows app mode " + (Native.AppsDark() ? "dark" : "light"));
                    Post(Msg.Of("hello", "version", "0.6.0",
                        "dark", Native.AppsDark(), "user", Native.UserName(),
                        "selftest", SelfTestPath() != null));
                    try {
                        // A failure while listing cloud fonts is ignored, and an empty list is not
                        // sent at all.
                        var cf = CloudFonts.List();
                        if (cf.Count > 0) Post(Msg.Of("cloudFonts", "list", cf));
                    } catch { }
                    // DateTime.MinValue stands for no recent reload, so "reloaded" is posted once
                    // after each reload made by Recover.
                    if (reloadedAt != DateTime.MinValue) {
                        Post(Msg.Of("reloaded", "at", Native.Iso(reloadedAt)));
                        reloadedAt = DateTime.MinValue;
                    }
                    OnPageReadyUpdater();
                    // launchSent makes the launch file open only once per window; a later "ready"
                    // after a reload does not open it again. When there is no launch path, a
                    // launch error is reported once in the same way.
                    if (!launchSent && !string.IsNullOrEmpty(launchPath)) {
                        launchSent = true;
                        SendFile(launchPath, "openPath");
                    } else if (!launchSent && !string.IsNullOrEmpty(launchError)) {
                        launchSent = true;
                        Post(Msg.Of("error", "of", "launch", "message", launchError));
                    }
                    break;
                case "open": {
                    string p = AskOpen("Open a Word document");
                    if (p == null) { Post(Msg.Of("cancelled", "of", "open")); break; }
                    // When this window already shows a document and is not at its home view, the
                    // file opens through Tabs.Open instead; the page is told this window's open
                    // was cancelled.
                    if (!TabAtHome && TabReady) {
                        // A different document gets its own window.
                        Post(Msg.Of("cancelled", "of", "open"));
                        Tabs.Open(p, this);
                        break;
                    }
                    SendFile(p, "open");
                    break;
                }
                case "openPath":
                    // A read-only open does not change currentPath, the known file hash or the
                    // remembered folder.
                    if (Msg.B(d, "readOnly")) SendFileReadOnly(Msg.S(d, "path"));
                    else if (!TabAtHome && TabReady) Tabs.Open(Msg.S(d, "path"), this);
                    else SendFile(Msg.S(d, "path"), "openPath");
                    break;
                case "reloadFile": {
                    // Read the file that is actually on screen; a different
                    // path the page names is replaced by that one.
                    string p = Msg.S(d, "path");
                    // A path that is not rooted, or that names a file other than currentPath, is
                    // replaced by currentPath. The comparison uses full paths and ignores case,
                    // and GetFullPath is never called on an invalid path because ValidTarget is
                    // checked first. If currentPath is empty as well, nothing is sent.
                    if (!ValidTarget(p) || !string.Equals(Path.GetFullPath(p), currentPath,
                            StringComparison.OrdinalIgnoreCase))
                        p = currentPath;
                    if (!string.IsNullOrEmpty(p)) {
                        Native.Log("File reloaded from disk: " + Path.GetFileName(p));
                        SendFile(p, "reloadFile");
                    }
                    break;
                }
                case "save": {
                    // The id is sent back in every reply, so the page can match answers to its
                    // saves.
                    object id = Msg.O(d, "id");
                    string path = Msg.S(d, "path");
                    if (!ValidTarget(path)) {
                        Post(Msg.Of("error", "of", "save", "id", id,
                            "message", "That file has no place to be saved yet. Use Save as."));
                        break;
                    }
                    byte[] data;
                    if (!Decode(Msg.S(d, "b64"), out data)) {
                        Post(Msg.Of("error", "of", "save", "id", id,
                            "message", "The document could not be prepared for saving, so the file was not changed."));
                        break;
                    }
                    // The label, base hash, force flag and reason are passed on to Guard.Save;
                    // withName is false, so the file keeps its name.
                    QueueSave(id, path, data, false, Msg.S(d, "label"), Msg.S(d, "base"),
                              Msg.B(d, "force"), Msg.S(d, "why"));
                    break;
                }
                case "saveAs": {
                    object id = Msg.O(d, "id");
                    byte[] data;
                    // The data is decoded before the dialog is shown, so a bad payload never asks
                    // the user for a name.
                    if (!Decode(Msg.S(d, "b64"), out data)) {
                        Post(Msg.Of("error", "of", "saveAs", "id", id,
                            "message", "The document could not be prepared for saving, so nothing was saved."));
                        break;
                    }
                    string p = AskSave("Save as", Msg.S(d, "name"));
                    if (p == null) { Post(Msg.Of("cancelled", "of", "saveAs", "id", id)); break; }
                    // A save-as is forced and carries the new name, so Guard.Save is not asked to
                    // compare against an earlier hash.
                    QueueSave(id, p, data, true, null, null, true, "save as");
                    break;
                }
                case "pdfPath": {
                    object id = Msg.O(d, "id");
                    // Only a path is chosen here; the PDF is written later, when the page sends
                    // "printPdf" with that path.
                    string p = AskSavePdf(Msg.S(d, "name"), Msg.S(d, "near"));
                    if (p == null) { Post(Msg.Of("cancelled", "of", "pdfPath", "id", id)); break; }
                    Post(Msg.Of("pdfPath", "id", id, "path", p));
                    break;
                }
                case "printPdf":
                    // The id and page size are passed on as the page sent them.
                    SaveAsPdf(Msg.S(d, "path"), Msg.O(d, "id"), Msg.O(d, "w"), Msg.O(d, "h"));
                    break;
                case "saveScrambled": {
                    // A scrambled copy, saved under a new name - never the
                    // document itself.
                    var scrambledId = Msg.O(d, "id");
                    byte[] data;
                    if (!Decode(Msg.S(d, "b64"), out data)) {
                        Post(Msg.Of("error", "of", "saveScrambled", "id", scrambledId,
                            "message", "The copy could not be prepared, so nothing was saved."));
                        break;
                    }
                    string p = AskSave("Save the scrambled copy", Msg.S(d, "name"));
                    if (p == null) { Post(Msg.Of("cancelled", "of", "saveScrambled", "id", scrambledId)); break; }
                    string full = Path.GetFullPath(p);
                    // The write is queued behind any document save. done tells apart a write that
                    // failed from a failure after the file was written: only the first is reported
                    // to the page as an error. The copy never becomes currentPath or a recent
                    // file.
                    SaveQueue.Add(delegate {
                        bool done = false;
                        try {
                            Files.WriteOnce(full, data);
                            done = true;
                            Post(Msg.Of("scrambledSaved", "id", scrambledId, "path", full));
                        } catch (Exception ex) {
                            Native.Log("Save scrambled copy (" + (done ? "sent, report lost"
                                : Path.GetFileName(full)) + "): " + ex.GetType().Name);
                            if (!done) Post(Msg.Of("error", "of", "saveScrambled", "id", scrambledId,
                                "message", "The scrambled copy could not be saved. " + Files.Plain(ex.Message)));
                        }
                    });
                    break;
                }
                case "recents":
                    Post(Msg.Of("recents", "items", Files.Recents()));
                    break;
                case "forget":
                    // The updated list is sent back right away, so the page shows the change.
                    Settings.ForgetRecent(Msg.S(d, "path"));
                    Post(Msg.Of("recents", "items", Files.Recents()));
                    break;
                case "templates":
                    Post(Msg.Of("templates", "items", Files.Templates()));
                    break;
                case "addTemplate": {
                    string p = AskOpen("Add a template");
                    if (p != null) {
                        try { Files.AddTemplate(p); Settings.RememberFolderOf(p); }
                        catch (Exception ex) {
                            Native.Log("Add template: " + ex.Message);
                            Post(Msg.Of("error", "of", "addTemplate",
                                "message", "That file could not be added to your templates."));
                        }
                    }
                    // The list is sent again whether the template was added, cancelled or failed.
                    Post(Msg.Of("templates", "items", Files.Templates()));
                    break;
                }
                case "useTemplate": {
                    string src = Msg.S(d, "path");
                    // When the template has gone, the page also gets a fresh list without it.
                    if (!File.Exists(src)) {
                        Post(Msg.Of("error", "of", "useTemplate", "message", "That template could not be found."));
                        Post(Msg.Of("templates", "items", Files.Templates()));
                        break;
                    }
                    string suggested = Msg.S(d, "suggestedName");
                    if (suggested.Length == 0) suggested = Path.GetFileName(src);
                    string path = AskSave("Save the new document", suggested);
                    if (path == null) { Post(Msg.Of("cancelled", "of", "useTemplate")); break; }
                    // Choosing the template's own path would overwrite it, so that choice is
                    // refused before anything is read. Full paths are compared, ignoring case.
                    if (string.Equals(Path.GetFullPath(path), Path.GetFullPath(src), StringComparison.OrdinalIgnoreCase)) {
                        Post(Msg.Of("error", "of", "useTemplate", "message",
                            "Please choose a different name or folder, so the template itself stays as it is."));
                        break;
                    }
                    string bad = null;
                    // Files.Write returns null on success or a message for the user. A read
                    // failure gives its own message.
                    try { bad = Files.Write(Path.GetFullPath(path), Files.ReadAll(src)); }
                    catch (Exception ex) { Native.Log("Use template: " + ex.Message);
                        bad = "That template could not be read."; }
                    if (bad != null) {
                        // The "open in another program" message is swapped for one that fits a new
                        // document, and other messages are reworded from "was not saved" to "was
                        // not made".
                        Post(Msg.Of("error", "of", "useTemplate", "message",
                            bad == "The file is open in another program, so it was not saved. Writer will try again."
                                ? "A file with that name is open in another program, so the new document was not made."
                                : bad.Replace("was not saved", "was not made")));
                        break;
                    }
                    // The new copy opens as the current document, so later saves go to it and not
                    // to the template.
                    SendFile(path, "useTemplate");
                    break;
                }
                case "theme":
                    SetTheme(Msg.B(d, "dark"));
                    break;
                case "title": {
                    // Shows the open document's name in the window's title bar.
                    string t = Msg.S(d, "text").Trim();
                    // A blank title falls back to "IxdeTec". Inside a live split host, the host's
                    // title changes only when this window is the group's active one; otherwise the
                    // title is just kept in PageTitle.
                    PageTitle = (t.Length > 0) ? t : "IxdeTec";
                    var host = SplitHost;
                    if (host == null || host.IsDisposed) Text = PageTitle;
                    else if ((object)Group != null && Group.Active == this) host.Text = PageTitle;
                    break;
                }
                case "reveal": {
                    string p = Msg.S(d, "path");
                    // The page gets an error instead of an Explorer window when the path is empty
                    // or names neither a file nor a folder.
                    if (p.Length > 0 && (File.Exists(p) || Directory.Exists(p))) {
                        Native.ShowInFolder(p); break;
                    }
                    Post(Msg.Of("error", "of", "reveal", "message", "That file could not be found."));
                    break;
                }
                case "snap":
                    // "snap" passes the page's path with no body, while "snapAdd" always uses
                    // "note/add" with the body, or an empty string if the body is missing.
                    SnapCall(Msg.O(d, "id"), Msg.S(d, "path"), null);
                    break;
                case "snapAdd":
                    SnapCall(Msg.O(d, "id"), "note/add", Msg.S(d, "body") ?? string.Empty);
                    break;
                case "cdp":
                    // A test-only route to the page's own diagnostics.
                    if (SelfTestPath() == null) break;
                    CallDevTools(Msg.S(d, "method"), Msg.S(d, "params"), Msg.O(d, "id"));
                    break;
                case "selftestStart":
                    // Where a self-test's result is written, so the test rides
                    // along with a normal run.
                    string spd = null;
                    // If the Documents folder cannot be found, the result goes to Native.DataDir.
                    // The invariant culture keeps the time in the file name the same under any
                    // regional settings, to the minute.
                    try { spd = Environment.GetFolderPath(Environment.SpecialFolder.Personal); } catch { }
                    if (string.IsNullOrEmpty(spd)) spd = Native.DataDir;
                    selfTestHere = Path.Combine(spd,
                        "IxdeTec self-test " + DateTime.Now.ToString("yyyy-MM-dd HHmm", System.Globalization.CultureInfo.InvariantCulture) + ".json");
                    Native.Log("Self-test started from Writer");
                    Post(Msg.Of("selftestStarted", "id", Msg.O(d, "id"), "path", selfTestHere));
                    break;
                case "selftestDone": {
                    string p = SelfTestPath();
                    if (p == null) break;
                    // The result is written as UTF-8 without a byte order mark. A failure is only
                    // logged, and the screenshot and report still follow.
                    try { File.WriteAllText(p, Msg.S(d, "text") ?? string.Empty, new UTF8Encoding(false)); }
                    catch (Exception ex) { Native.Log("Self-test result: " + ex.Message); }
                    byte[] shot;
                    if (Decode(Msg.S(d, "png"), out shot) && shot.Length > 0) {
                        // The screenshot is written next to the result, under the same name with
                        // ".png" added.
                        try { File.WriteAllBytes(p + ".png", shot); } catch { }
                    }
                    Native.Log("Self-test finished");
                    // A scripted test ends itself, so it does not have to be killed.
                    if (SelfTestFromEnv())
                        Environment.Exit(Msg.S(d, "ok") == "1" ? 0 : 3);
                    // Clearing selfTestHere ends the test for a normal run, and the page is told
                    // where the result went.
                    selfTestHere = null;
                    Post(Msg.Of("selftestSaved", "path", p, "ok", Msg.S(d, "ok") == "1"));
                    break;
                }
                case "closeReady":
                    // closeReady is ignored when no close was asked, or while the page has asked
                    // to wait.
                    if (closeAsked && !closeWaiting) CloseForReal();
                    break;
                case "closeWait":
                    // From now on CloseTick no longer closes by itself after 3 s; only closeNow or
                    // closeCancel ends the wait.
                    if (closeAsked) closeWaiting = true;
                    break;
                case "closeNow":
                    // Resetting closeAskedAt makes the 18 s save wait and the 6 s DeskBusy wait in
                    // FinishClose count from the page's answer.
                    if (closeAsked) { closeWaiting = false; closeAskedAt = DateTime.Now; CloseForReal(); }
                    break;
                case "closeCancel":
                    // The tab group and TabClosing are always reset. The close flags and timer are
                    // cleared only if the close has not already been committed with closeNow.
                    Tabs.CloseCancelled(this);
                    TabClosing = false;
                    if (closeAsked && !closeNow) {
                        closeWaiting = false;
                        closeAsked = false;
                        if (closeTimer != null) { closeTimer.Stop(); closeTimer.Dispose(); closeTimer = null; }
                    }
                    break;
                default:
                    // Only a type that neither RunMore nor RunRest knows is logged.
                    if (!RunMore(type, d)) Native.Log("Page request not known: " + type);
                    break;
            }
        }

        /// <summary>
        /// For a data URL, only the text after the first comma is decoded. An empty result counts
        /// as a failure, as does text that is not valid base64; only FormatException is caught
        /// here.
        /// </summary>
        private static bool Decode(string b64, out byte[] data) {
            data = null;
            if (string.IsNullOrEmpty(b64)) return false;
            try {
                int comma = b64.IndexOf(',');
                if (b64.StartsWith("data:", StringComparison.OrdinalIgnoreCase) && comma > 0)
                    b64 = b64.Substring(comma + 1);
                data = Convert.FromBase64String(b64);
                return data.Length > 0;
            } catch (FormatException) { return false; }
        }

        /// <summary>
        /// A target must be rooted and end in a file name. For example, "C:\docs\a.docx" passes,
        /// while "a.docx" (not rooted) and "C:\docs\" (no file name) do not. A path that makes the
        /// Path methods throw also fails.
        /// </summary>
        private static bool ValidTarget(string path) {
            if (string.IsNullOrEmpty(path)) return false;
            try { return Path.IsPathRooted(path) && Path.GetFileName(path).Length > 0; }
            catch { return false; }
        }

        /// <summary>
        /// currentPath comes from the "path" field of the message Files.FileMessage built, and the
        /// file's hash is recorded through KnowFile, both after the message has been posted. On
        /// failure the page gets an error under the given request name, with text from
        /// Files.OpenProblem.
        /// </summary>
        private void SendFile(string path, string of) {
            try {
                Dictionary<string, object> msg = Files.FileMessage(path);
                Post(msg);
                currentPath = Msg.S(msg, "path");
                KnowFile(currentPath, Msg.S(msg, "hash"));
                Settings.RememberFolderOf(path);
            } catch (Exception ex) {
                Native.Log("Open (" + of + "): " + ex.GetType().Name + " " + ex.Message);
                Post(Msg.Of("error", "of", of, "message", Files.OpenProblem(path, ex)));
            }
        }

        /// <summary>
        /// Files.FileMessage builds the same message as an ordinary open, but with readOnly added.
        /// Nothing about the current file or folder is recorded.
        /// </summary>
        private void SendFileReadOnly(string path) {
            try {
                Dictionary<string, object> msg = Files.FileMessage(path);
                msg["readOnly"] = true;
                Post(msg);
            } catch (Exception ex) {
                Native.Log("Open read only: " + ex.GetType().Name + " " + ex.Message);
                Post(Msg.Of("error", "of", "openPath", "message", Files.OpenProblem(path, ex)));
            }
        }

        private void QueueSave(object id, string path, byte[] data, bool withName, string label,
                               string baseHash, bool force, string why) {
            // The full path is resolved now, when the request arrives, and not later inside the
            // queued delegate.
            string full = Path.GetFullPath(path);
            SaveQueue.Add(delegate {
                // pendingHash holds the hash of the data being written while the save runs and is
                // cleared on every outcome, including an exception, which is thrown on after
                // clearing.
                pendingHash = Guard.Hash(data);
                // A label counts only if it holds something other than white space.
                bool named = !string.IsNullOrEmpty(label) && label.Trim().Length > 0;
                Guard.Result r;
                try { r = Guard.Save(full, data, baseHash, force, withName, named, why); }
                catch { pendingHash = null; throw; }
                string hash = r.Hash;
                // A conflict means the file on disk changed since the page's base hash. The page
                // gets the disk hash and time, and nothing is written over the file.
                if (r.Conflict) {
                    pendingHash = null;
                    PostLater(Msg.Of("error", "of", "save", "id", id, "conflict", true,
                        "hash", r.DiskHash, "modified", Native.Iso(r.DiskTime),
                        "message", "This file was changed outside Writer, so Writer did not save over it."));
                    return;
                }
                if (r.Problem != null) {
                    pendingHash = null;
                    // The error is reported under "saveAs" or "save", to match the request the
                    // page sent.
                    PostLater(Msg.Of("error", "of", withName ? "saveAs" : "save", "id", id, "message", r.Problem));
                    return;
                }
                KnowFile(full, hash);
                pendingHash = null;
                // When the data matches the file, the reply is marked "same". A plain save then
                // leaves recents and currentPath as they are, while a save-as still records the
                // new name, recent entry and currentPath.
                if (r.Same) {
                    var same = Msg.Of("saved", "id", id, "path", full, "at", Native.Iso(DateTime.Now),
                        "hash", hash, "same", true);
                    if (withName) {
                        same["name"] = Path.GetFileName(full);
                        Settings.AddRecent(full);
                        currentPath = full;
                    }
                    PostLater(same);
                    return;
                }
                // A real write always makes the file recent and current, but only a save-as
                // changes the remembered folder.
                Settings.AddRecent(full);
                currentPath = full;
                if (withName) Settings.RememberFolderOf(full);
                var saved = Msg.Of("saved", "id", id, "path", full, "at", Native.Iso(DateTime.Now), "hash", hash);
                if (withName) saved["name"] = Path.GetFileName(full);
                // A labelled save also stores a named version. Its description goes into the reply
                // only if Versions.Named returned one.
                if (named) {
                    Versions.Item v = Versions.Named(full, data, label);
                    if (v != null) saved["version"] = Versions.Describe(v);
                }
                PostLater(saved);
            });
        }

        /// <summary>
        /// Returns null when the dialog is cancelled or gives no name. Only existing .docx files
        /// can be picked.
        /// </summary>
        private string AskOpen(string title) {
            using (var dlg = new OpenFileDialog()) {
                dlg.Title = title;
                dlg.Filter = "Word documents (*.docx)|*.docx";
                dlg.InitialDirectory = Settings.LastFolder();
                dlg.CheckFileExists = true;
                dlg.Multiselect = false;
                dlg.RestoreDirectory = true;
                if (dlg.ShowDialog(DialogOwner) != DialogResult.OK || string.IsNullOrEmpty(dlg.FileName)) return null;
                return dlg.FileName;
            }
        }

        /// <summary>
        /// The dialog starts in the folder of near when that folder exists, and otherwise in the
        /// last folder used. Characters not allowed in file names become spaces; for example
        /// "a/b.pdf" becomes "a b.pdf". ".pdf" is added when the chosen name lacks it, and null
        /// means cancelled.
        /// </summary>
        private string AskSavePdf(string suggested, string near) {
            using (var dlg = new SaveFileDialog()) {
                dlg.Title = "Save as PDF";
                dlg.Filter = "PDF documents (*.pdf)|*.pdf";
                dlg.DefaultExt = "pdf";
                dlg.AddExtension = true;
                dlg.OverwritePrompt = true;
                string folder = null;
                try {
                    if (!string.IsNullOrEmpty(near)) {
                        folder = Path.GetDirectoryName(near);
                        if (!Directory.Exists(folder)) folder = null;
                    }
                } catch { folder = null; }
                dlg.InitialDirectory = folder ?? Settings.LastFolder();
                string name = string.IsNullOrEmpty(suggested) ? "Advice.pdf" : suggested;
                foreach (char c in Path.GetInvalidFileNameChars()) name = name.Replace(c, ' ');
                dlg.FileName = name;
                dlg.RestoreDirectory = true;
                if (dlg.ShowDialog(DialogOwner) != DialogResult.OK || string.IsNullOrEmpty(dlg.FileName)) return null;
                string p = dlg.FileName;
                if (!p.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase)) p += ".pdf";
                return p;
            }
        }

        /// <summary>
        /// Only values strictly between 0 and 5000 are kept. For example, 0, -3, 5000 and text that
        /// is not a number all give fallback.
        /// </summary>
        private static double Num(object o, double fallback) {
            try {
                if (o == null) return fallback;
                double v = Convert.ToDouble(o, CultureInfo.InvariantCulture);
                return (v > 0 && v < 5000) ? v : fallback;
            } catch { return fallback; }
        }

        /// <summary>
        /// The suggested name is first cleaned by Files.CleanName, and ".docx" is added when the
        /// chosen name lacks it. Null means cancelled.
        /// </summary>
        private string AskSave(string title, string suggested) {
            using (var dlg = new SaveFileDialog()) {
                dlg.Title = title;
                dlg.Filter = "Word documents (*.docx)|*.docx";
                dlg.DefaultExt = "docx";
                dlg.AddExtension = true;
                dlg.OverwritePrompt = true;
                dlg.InitialDirectory = Settings.LastFolder();
                dlg.FileName = Files.CleanName(suggested);
                dlg.RestoreDirectory = true;
                if (dlg.ShowDialog(DialogOwner) != DialogResult.OK || string.IsNullOrEmpty(dlg.FileName)) return null;
                string p = dlg.FileName;
                if (!p.EndsWith(".docx", StringComparison.OrdinalIgnoreCase)) p += ".docx";
                return p;
            }
        }

        // Handles the requests Run does not know.
        private bool RunMore(string type, Dictionary<string, object> d) {
            switch (type) {
                case "lumi":
                    LumiPlace(d);
                    return true;
                case "lumiGo": {
                    string url = Msg.S(d, "url");
                    // A refused address still counts as handled, so it is not logged a second time
                    // as an unknown request.
                    if (!IsLumi(url)) { Native.Log("Lumipedia address refused"); return true; }
                    LumiGo(url);
                    return true;
                }
                case "lumiBack":
                    // Going back happens only once lumi is ready and has history; otherwise the
                    // request is silently dropped.
                    try { if (lumiReady && lumi != null && lumi.CoreWebView2 != null && lumi.CoreWebView2.CanGoBack) lumi.CoreWebView2.GoBack(); }
                    catch (Exception ex) { Native.Log("Lumipedia back: " + ex.Message); }
                    return true;
                case "versions":
                    VersionsList(Msg.S(d, "path"));
                    return true;
                case "versionRead":
                    VersionRead(Msg.S(d, "id"));
                    return true;
                case "versionRestore":
                    VersionRestore(Msg.S(d, "id"), Msg.S(d, "path"));
                    return true;
                case "phrases":
                    Post(Phrases.Message());
                    return true;
                // Whatever RunRest returns decides whether Run logs the type as unknown.
                default:
                    return RunRest(type, d);
            }
        }

        // Lumipedia: only the wiki's own https pages count.
        public static bool IsLumi(string url) {
            // An address passes only if it is absolute, uses https on the default port, names
            // exactly one of the two hosts, and has a path starting with "/lumipedia" in any case.
            // For example, an http address, or the same address on port 8443, is refused.
            Uri u;
            if (string.IsNullOrEmpty(url) || !Uri.TryCreate(url, UriKind.Absolute, out u)) return false;
            if (u.Scheme != Uri.UriSchemeHttps || !u.IsDefaultPort) return false;
            string h = u.Host.ToLowerInvariant();
            if (h != "wikihost.example" && h != "www.wikihost.example") return false;
            return u.AbsolutePath.StartsWith("/lumipedia", StringComparison.OrdinalIgnoreCase);
        }

        // A missing or non-number value counts as 0.
        private static double Num(Dictionary<string, object> d, string k) {
            object o = Msg.O(d, k);
            if (o == null) return 0;
            try {
                double v = Convert.ToDouble(o, CultureInfo.InvariantCulture);
                return (double.IsNaN(v) || double.IsInfinity(v)) ? 0 : v;
            } catch { return 0; }
        }

        /// <summary>
        /// lumiWanted keeps the page's wish even when the view is hidden. The view is hidden while
        /// sideDragging is set.
        /// </summary>
        private void LumiPlace(Dictionary<string, object> d) {
            bool show = Msg.B(d, "show");
            lumiWanted = show;
            if (!show || sideDragging) { LumiHide(); return; }
            if (web == null) return;
            // The page sends a rectangle in its own pixels, and dpr turns it into device pixels.
            // When dpr is missing or outside (0.1, 8], the window's display scale times the page
            // zoom is used instead.
            double scale = Num(d, "dpr");
            if (scale <= 0.1 || scale > 8) {
                scale = Native.ScaleFor(Bounds);
                try { scale *= web.ZoomFactor; } catch { }
            }
            double x = Num(d, "x");
            double y = Num(d, "y");
            double w = Num(d, "w");
            double h = Num(d, "h");
            // Each edge is rounded on its own, and width and height come from the rounded edges.
            // For example, with x=10, w=100 and scale 1.5, left is 15, right is 165 and the width
            // is 150.
            int left = (int)Math.Round(x * scale);
            int top = (int)Math.Round(y * scale);
            int right = (int)Math.Round((x + w) * scale);
            int bottom = (int)Math.Round((y + h) * scale);
            Rectangle client = web.ClientRectangle;
            // The rectangle is moved by web's position within the form and clipped to web's
            // visible client area. If less than 40 pixels remain in either direction, the view is
            // hidden.
            Rectangle r = Rectangle.Intersect(
                new Rectangle(web.Left + left, web.Top + top, right - left, bottom - top),
                new Rectangle(web.Left, web.Top, client.Width, client.Height));
            if (r.Width < 40 || r.Height < 40) { LumiHide(); return; }
            lumiRect = r;
            LumiEnsure();
            // LumiEnsure may not have produced a usable view yet, or creating it may have failed;
            // the rectangle is still kept in lumiRect.
            if (lumi == null || lumiFailed) return;
            try {
                if (lumi.Bounds != r) lumi.Bounds = r;
                if (!lumi.Visible) lumi.Visible = true;
                lumi.BringToFront();
            } catch (Exception ex) { Native.Log("Lumipedia place: " + ex.Message); }
        }

        /// <summary>
        /// If the keyboard focus was inside the view being hidden, it moves back to the main page,
        /// so typing does not go to a hidden control.
        /// </summary>
        private void LumiHide() {
            if (lumi == null) return;
            try {
                if (!lumi.Visible) return;
                bool focused = lumi.ContainsFocus;
                lumi.Visible = false;
                if (focused && web != null) web.Focus();
            } catch (Exception ex) { Native.Log("Lumipedia hide: " + ex.Message); }
        }

        /// <summary>
        /// The address waits in lumiPending while the view is not ready, and LumiEnsure is called
        /// to set the view up.
        /// </summary>
        private void LumiGo(string url) {
            lumiPending = url;
            if (lumiReady && lumi != null && lumi.CoreWebView2 != null) {
                lumiPending = null;
                try { lumi.CoreWebView2.Navigate(url); }
                catch (Exception ex) { Native.Log("Lumipedia go: " + ex.Message); }
            } else {
                LumiEnsure();
            }
        }

        /// <summary>
        /// Only a bool changes lumiLoading; any other value reports the last loading state again,
        /// with the current title, address and back history.
        /// </summary>
        private void LumiState(object loading) {
            if (loading is bool) lumiLoading = (bool)loading;
            try {
                if (lumi == null || lumi.CoreWebView2 == null) return;
                CoreWebView2 core = lumi.CoreWebView2;
                Post(Msg.Of("lumiState", "loading", lumiLoading, "title", core.DocumentTitle ?? string.Empty,
                    "url", core.Source ?? string.Empty, "canGoBack", core.CanGoBack));
            } catch (Exception ex) { Native.Log("Lumipedia state: " + ex.Message); }
        }

        /// <summary>
        /// Addresses that IsLumi accepts load in place and show as loading.
        /// </summary>
        private void OnLumiNavigating(object sender, CoreWebView2NavigationStartingEventArgs e) {
            string url = e.Uri ?? string.Empty;
            if (IsLumi(url)) { LumiState(true); return; }
            Uri u;
            bool https = Uri.TryCreate(url, UriKind.Absolute, out u) && u.Scheme == Uri.UriSchemeHttps;
            // byUser defaults to true, so if the flags cannot be read, the navigation is handled
            // like a click by the user.
            bool byUser = true;
            bool redirected = false;
            try {
                byUser = e.IsUserInitiated;
                redirected = e.IsRedirected;
            } catch { }
            // Redirects and steps the page takes itself may pass; a link a
            // person follows off the wiki opens in the browser instead.
            if (https && (redirected || !byUser)) { LumiState(true); return; }
            // Any other navigation is cancelled in the view. Only https addresses are then opened
            // through Native.Open, and all others are dropped.
            e.Cancel = true;
            if (https) Native.Open(u.AbsoluteUri);
        }
    }
}
