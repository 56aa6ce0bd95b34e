/*
 * Handles the messages the hosted page sends to the Writer window, and manages the two side panels
 * that draw over that page: the Lumipedia help dock and the Ask browser. RunRest is the
 * dispatcher. It answers update, settings, log, file, key-value and version requests itself, and
 * hands any other type down a chain of handlers that ends with RunAsk. Replies go back through
 * Post. Work put on SaveQueue or kvWork replies through PostLater, and UI work is brought back
 * with Later. The panels share the askWanted, askRect, lumiWanted, lumiRect and sideDragging
 * state, so hiding, placing and restoring must agree on it. OnPageReadyUpdater does one-time setup
 * on the first page-ready and only resends readiness after that.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using System.Drawing;
using System.Reflection;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;

namespace IxdeTec
{
    public partial class WriterWindow : Form
    {
        // ---- Lumipedia: the reference help dock ----

        void OnLumiNewWindow(object sender, CoreWebView2NewWindowRequestedEventArgs a)
        {
            // Setting Handled to true stops WebView2 from opening any window of its own. Only an
            // absolute https address is passed to Native.Open; http, file, relative or null
            // addresses are dropped without a message.
            a.Handled = true;
            Uri u;
            if (Uri.TryCreate(a.Uri ?? string.Empty, UriKind.Absolute, out u) && u.Scheme == Uri.UriSchemeHttps)
                Native.Open(u.AbsoluteUri);
        }

        /// <summary>
        /// The background colour is set whenever the control exists, but the colour scheme is set
        /// only once the core is ready. Profile and PreferredColorScheme are reached through
        /// reflection, so on a WebView2 build without those properties this returns quietly. In
        /// WebView2's preferred colour scheme enum, 2 is Dark and 1 is Light.
        /// </summary>
        void LumiTheme()
        {
            try
            {
                // Set before the ready check so the control matches the window while its page is
                // still loading.
                if (lumi != null) lumi.DefaultBackgroundColor = BackColor;
                if (!lumiReady || lumi == null || lumi.CoreWebView2 == null) return;
                PropertyInfo pi = lumi.CoreWebView2.GetType().GetProperty("Profile");
                object profile = pi == null ? null : pi.GetValue(lumi.CoreWebView2, null);
                if (profile == null) return;
                PropertyInfo cs = profile.GetType().GetProperty("PreferredColorScheme");
                if (cs == null || !cs.CanWrite || !cs.PropertyType.IsEnum) return;
                cs.SetValue(profile, Enum.ToObject(cs.PropertyType, dark ? 2 : 1), null);
            }
            catch (Exception ex) { Native.Log("Lumipedia theme: " + ex.Message); }
        }

        /// <summary>
        /// lumi and lumiReady are cleared even if Dispose throws, so LumiTheme and SideDragShow
        /// then see no control. A second call returns at once.
        /// </summary>
        void LumiDispose()
        {
            if (lumi == null) return;
            try { lumi.Dispose(); } catch { }
            lumi = null;
            lumiReady = false;
        }

        // ---- versions: the saves we have kept for one advice ----

        // The list for one advice: empty when there is none, or when the path is not
        // one Writer keeps versions for.
        void VersionsList(string path)
        {
            // The page always gets a versions message that echoes the path it asked about, with an
            // empty list for a path ValidTarget refuses, so it can match the reply to its request.
            List<object> items = new List<object>();
            if (ValidTarget(path)) items = Versions.For(path);
            Post(Msg.Of("versions", "path", path, "items", items));
        }

        // One saved version as its own message.
        void VersionRead(string id)
        {
            // Unlike VersionRestore, no path is passed alongside the id here.
            Versions.Item it = Versions.Find(id, null);
            if (it == null)
            {
                Post(Msg.Of("error", "of", "versionRead", "id", id, "message", "That version is no longer kept."));
                return;
            }
            byte[] bytes;
            // A read failure is logged and reported with the same of and id fields as the
            // not-found case, so the page can tie either error to its request.
            try { bytes = Versions.Read(it); }
            catch (Exception e)
            {
                Native.Log("Version read: " + e.Message);
                Post(Msg.Of("error", "of", "versionRead", "id", id, "message", "That version could not be read."));
                return;
            }
            // The bytes are base64-encoded so they can travel inside a text message.
            Post(Msg.Of("versionFile", "id", id, "b64", Convert.ToBase64String(bytes)));
        }

        // Put back one advice as it was at a saved moment.
        void VersionRestore(string id, string path)
        {
            // Only a path that ValidTarget accepts and that ends in .docx (any case) can be
            // restored into; anything else gets an error and nothing is written.
            if (!ValidTarget(path) || !path.EndsWith(".docx", StringComparison.OrdinalIgnoreCase))
            {
                Post(Msg.Of("error", "of", "versionRestore", "id", id, "message", "That advice has no file to restore into."));
                return;
            }
            // The full path is used both for Find and for the write, so a relative path from the
            // page is resolved once against the current directory.
            string full = Path.GetFullPath(path);
            Versions.Item it = Versions.Find(id, full);
            if (it == null)
            {
                Post(Msg.Of("error", "of", "versionRestore", "id", id, "message", "That version is no longer kept."));
                return;
            }
            // The write is queued on SaveQueue so it takes its turn with other saves. The delegate
            // replies through PostLater and Later rather than calling Post directly.
            SaveQueue.Add(delegate
            {
                string err;
                // Files.Write returns null on success and otherwise a message. A read failure is
                // turned into a message here so both failures take the same reply path below.
                try { err = Files.Write(full, Versions.Read(it), true); }
                catch (Exception e)
                {
                    Native.Log("Version restore: " + e.Message);
                    err = "That version could not be read, so the advice was not changed.";
                }
                if (err != null)
                {
                    // This one exact save-time message is replaced with a wording about restoring.
                    // Every other message has "was not saved" swapped for "was not restored", so
                    // "...so it was not saved." becomes "...so it was not restored."
                    string shown = err == "The file is open in another program, so it was not saved. Writer will try again."
                        ? "The advice is open in another program, so the version was not restored."
                        : err.Replace("was not saved", "was not restored");
                    PostLater(Msg.Of("error", "of", "versionRestore", "id", id, "message", shown));
                    return;
                }
                // On success, Later moves to the UI thread. It first confirms with the version's
                // saved time in ISO form, then calls SendFile on the restored path, tagged
                // versionRestore.
                Later(delegate
                {
                    Post(Msg.Of("versionRestored", "id", id, "path", full, "at", Native.Iso(it.At)));
                    SendFile(full, "versionRestore");
                });
            });
        }

        /// <summary>
        /// BeginInvoke queues the action on the UI thread without waiting. Nothing is queued if the
        /// form is disposed or has no handle yet. IsDisposed is checked again when the action runs,
        /// because the window can close between queueing and running. Only failures to queue are
        /// logged; exceptions thrown by the action itself are not caught here.
        /// </summary>
        void Later(Action a)
        {
            try { if (!IsDisposed && IsHandleCreated) BeginInvoke(new Action(() => { if (!IsDisposed) a(); })); }
            catch (Exception e) { Native.Log("Later: " + e.Message); }
        }

        /// <summary>
        /// Returns true when some handler took the type. Types not in this switch go to RunTabs,
        /// RunCaseNotes, RunRecovery, RunDesk and finally RunAsk, and the first to return true
        /// wins. A false from RunAsk means no handler knew the type.
        /// </summary>
        bool RunRest(string type, Dictionary<string, object> d)
        {
            switch (type)
            {
                case "checkUpdate":
                    Updater.Check(false, Msg.O(d, "id"), m => Post(m));
                    return true;
                case "maybeCheckUpdate":
                    Updater.MaybeCheck();
                    return true;
                case "setUpdateBeta":
                    {
                        // The choice is saved and BackTo is cleared. AppInfo with the request id
                        // lets the page update its toggle, then a check runs with no id and no
                        // reply callback.
                        bool b = Msg.B(d, "on");
                        Settings.Set("updateBeta", b);
                        Updater.BackTo = string.Empty;
                        Native.Log("Update channel: " + (b ? "beta" : "stable"));
                        Post(AppInfo(Msg.O(d, "id"), false));
                        Updater.Check(false, null);
                        return true;
                    }
                case "goBack":
                    {
                        // Any value other than "previous" is treated as "stable". Choosing stable
                        // also turns the beta setting off.
                        string to = Msg.S(d, "to");
                        if (to == "stable") Settings.Set("updateBeta", false);
                        Updater.GoBack(to == "previous" ? "previous" : "stable", Msg.O(d, "id"), m => Post(m));
                        return true;
                    }
                case "setAutoUpdate":
                    {
                        // Turning auto-update on also starts a check at once through MaybeCheck;
                        // turning it off only saves the setting and replies.
                        bool b = Msg.B(d, "on");
                        Settings.Set("autoUpdate", b);
                        Post(AppInfo(Msg.O(d, "id"), false));
                        if (b) Updater.MaybeCheck();
                        return true;
                    }
                case "installUpdate":
                    InstallUpdate(d);
                    return true;
                case "sideDrag":
                    SideDrag(Msg.B(d, "on"));
                    return true;
                case "kvGet":
                    KvGet(d);
                    return true;
                case "kvSet":
                    KvSet(d);
                    return true;
                case "pickFile":
                    PickFile(d);
                    return true;
                case "readFile":
                    ReadFile(d);
                    return true;
                case "spellLangs":
                    SpellLangs(d);
                    return true;
                case "defaultApp":
                    DefaultApp(d, false);
                    return true;
                case "spell":
                    SpellAsk(d);
                    return true;
                case "openCases":
                    OpenCasesApp(d);
                    return true;
                case "log":
                    // Each carriage return and line feed is replaced by one space, so the page's
                    // text stays on one log line. Each swap is one character for one, so the
                    // length is unchanged and the cut at 600 characters stays in range.
                    Native.Log("Page: " + Msg.S(d, "text").Replace("\r", " ").Replace("\n", " ").Substring(0, Math.Min(600, Msg.S(d, "text").Length)));
                    return true;
                case "spellAdd":
                    SpellAdd(d);
                    return true;
                case "logTail":
                    {
                        string t = string.Empty;
                        try
                        {
                            string p = Path.Combine(Native.DataDir, "log.txt");
                            if (File.Exists(p))
                            {
                                string[] all;
                                using (FileStream fs = new FileStream(p, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                                using (StreamReader sr = new StreamReader(fs)) all = sr.ReadToEnd().Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                                int skip = Math.Max(0, all.Length - 80);
                                t = string.Join("\n", all, skip, all.Length - skip).Trim();
                            }
                        }
                        catch (Exception e) { t = "Could not read the log: " + e.Message; }
                        Post(Msg.Of("logTail", "text", t));
                        return true;
                    }
                case "makeDefault":
                    DefaultApp(d, true);
                    return true;
                case "appInfo":
                    // Unlike AppInfo with first set to false, this reply adds lastVersion,
                    // usedBefore and since. since holds the version the first AppInfo found the
                    // app updated from, or empty.
                    Dictionary<string, object> info = AppInfo(Msg.O(d, "id"), false);
                    info["lastVersion"] = App.LastVersion;
                    info["usedBefore"] = App.UsedBefore;
                    info["since"] = startedFrom ?? string.Empty;
                    Post(info);
                    return true;
                case "versionsKeep":
                    {
                        // n defaults to 30 when it is missing or cannot be converted. Pruning is
                        // queued only when the clamped count differs from the current PerFile. It
                        // goes on SaveQueue so it takes its turn with other saves. The reply, sent
                        // only when an id is given, reports PerFile after the change, which can
                        // differ from the n asked for.
                        int n = 30;
                        try { n = Convert.ToInt32(Msg.O(d, "n") ?? 30, CultureInfo.InvariantCulture); } catch { }
                        if (Versions.Clamp(n) != Versions.PerFile)
                        {
                            Versions.SetPerFile(n);
                            SaveQueue.Add(delegate { Versions.PruneNow(); });
                        }
                        if (Msg.O(d, "id") != null)
                            Post(Msg.Of("ok", "of", "versionsKeep", "id", Msg.O(d, "id"), "n", Versions.PerFile));
                        return true;
                    }
            }
            if (RunTabs(type, d)) return true;
            if (RunCaseNotes(type, d)) return true;
            if (RunRecovery(type, d)) return true;
            if (RunDesk(type, d)) return true;
            return RunAsk(type, d);
        }

        void SideDrag(bool on)
        {
            // The timer is created once, on first use, and fires after 15 seconds. Every call
            // stops it, and an on call starts it again. If the message that ends a drag never
            // arrives, the panels still come back. Turning off here only stops the timer and shows
            // nothing itself.
            sideDragging = on;
            if (sideDragTimer == null)
            {
                sideDragTimer = new System.Windows.Forms.Timer();
                sideDragTimer.Interval = 15000;
                sideDragTimer.Tick += delegate
                {
                    // The timer is stopped first so it fires once per drag. It acts only if the
                    // drag is still marked as running.
                    sideDragTimer.Stop();
                    if (sideDragging)
                    {
                        sideDragging = false;
                        Native.Log("Side drag ended by the safety timer");
                        SideDragShow();
                    }
                };
            }
            sideDragTimer.Stop();
            if (on)
            {
                sideDragTimer.Start();
                // A help panel WebView2 is a child window that draws over the page, so it
                // is taken away until the splitter lets go.
                LumiHide();
                AskHide();
            }
        }

        void SideDragShow()
        {
            try
            {
                // A panel is restored only if the page still wants it, its control exists and a
                // rectangle was remembered for it.
                if (lumiWanted && lumi != null && !lumiRect.IsEmpty) { lumi.Bounds = lumiRect; lumi.Visible = true; lumi.BringToFront(); }
                if (askWanted && ask != null && !askRect.IsEmpty) { ask.Bounds = askRect; ask.Visible = true; ask.BringToFront(); }
            }
            catch (Exception e) { Native.Log("Side drag show: " + e.Message); }
        }

        void OnPageReadyUpdater()
        {
            // appInfoSent makes the setup below run once per window. Later page-ready calls, such
            // as after a reload, only resend readiness.
            UpdateHelper.SayReady();
            if (appInfoSent)
            {
                Updater.ResendReady();
                return;
            }
            appInfoSent = true;
            Vault.MigrateSoon();
            // Attach comes before the first posts, so messages from the updater already have a
            // route to the page.
            Updater.Attach(this, m => Post(m));
            Post(AppInfo(null, true));
            try { Post(Updater.StateMessage(null)); } catch { }
            Updater.ResendReady();
            // The first tick comes after 20 seconds. It then sets the interval to 21600000 ms,
            // which is 6 hours, so later checks run every 6 hours.
            updateTimer = new System.Windows.Forms.Timer();
            updateTimer.Interval = 20000;
            updateTimer.Tick += delegate { updateTimer.Interval = 21600000; Updater.MaybeCheck(); };
            updateTimer.Start();
            WatchForUpdateClose();
        }

        Dictionary<string, object> AppInfo(object id, bool first)
        {
            // The literal "0.6.0" is also compared in this method and in WatchForUpdateClose, so
            // the three must change together.
            Dictionary<string, object> d = Msg.Of("appInfo", "version", "0.6.0", "autoUpdate", Updater.Auto, "beta", Updater.Beta);
            if (id != null) d["id"] = id;
            if (first)
            {
                d["lastVersion"] = App.LastVersion;
                d["usedBefore"] = App.UsedBefore;
                string from = Settings.Str("updatedFrom", string.Empty);
                // updatedFrom is removed as soon as it is read, so the "updated from" notes are
                // sent on one first ready only. Compare above 0 means the running version is
                // newer. For example, a stored "0.5.2" gives notes, while "0.6.0" or later is
                // dropped.
                if (from.Length > 0)
                {
                    Settings.Update(delegate(Dictionary<string, object> s) { s.Remove("updatedFrom"); });
                    if (Updater.Compare("0.6.0", from) > 0)
                    {
                        startedFrom = from;
                        d["updatedFrom"] = from;
                        d["notes"] = Updater.NotesSince(from);
                    }
                }
            }
            return d;
        }

        void InstallUpdate(Dictionary<string, object> d)
        {
            object id = Msg.O(d, "id");
            // updateStarted makes a second request do nothing, not even a reply. It is set only
            // after Install succeeds, so after an error the page can ask again.
            if (updateStarted) return;
            string err = Updater.Install();
            if (err != null) { Post(Msg.Of("error", "of", "installUpdate", "id", id, "message", err)); return; }
            updateStarted = true;
            // A path given by the page takes precedence over currentPath. It is queued to reopen
            // only if the file still exists.
            string path = d.ContainsKey("path") ? Msg.S(d, "path") : currentPath;
            // The window being left is noted to be opened again.
            if (!string.IsNullOrEmpty(path) && File.Exists(path)) Reopen.Add(path);
            // The target version is written to settings so other windows can check that the close
            // signal is for a newer version.
            Settings.Set("updateClosingTo", Updater.Latest);
            try
            {
                // Other windows close as well, so the files are free to replace.
                EventWaitHandle ev = new EventWaitHandle(false, EventResetMode.ManualReset, "Local\\IxdeTec.CloseForUpdate");
                ev.Set();
                Thread t = new Thread(delegate() { Thread.Sleep(4000); try { ev.Reset(); ev.Close(); } catch { } });
                t.IsBackground = true;
                t.Start();
            }
            catch (Exception e) { Native.Log("Other windows not told about the update: " + e.Message); }
            Post(Msg.Of("updating", "id", id, "version", Updater.Latest));
            // updateClosing is set before Close so this window's own watch thread exits instead of
            // acting on its own signal.
            updateClosing = true;
            Exiter.After("for the update", 12);
            Close();
        }

        void WatchForUpdateClose()
        {
            // Every window is watching, so each closes when another starts an update.
            closeWatch = new Thread(delegate()
            {
                EventWaitHandle ev;
                try { ev = new EventWaitHandle(false, EventResetMode.ManualReset, "Local\\IxdeTec.CloseForUpdate"); }
                catch (Exception e) { Native.Log("Update watch: " + e.Message); return; }
                using (ev)
                {
                    while (true)
                    {
                        bool got;
                        try { got = ev.WaitOne(1500); }
                        catch { return; }
                        if (IsDisposed || updateClosing) return;
                        if (!got) continue;
                        // An empty or not-newer marker, such as "0.6.0", is ignored. The 5-second
                        // sleep outlasts the 4 seconds the sender keeps the event set, so the same
                        // signal is not counted again.
                        if (Updater.Compare(Settings.Str("updateClosingTo", string.Empty), "0.6.0") <= 0)
                        {
                            // The event is a thing other processes can name, so the marker on
                            // disk is the test: only a newer version being installed closes this way.
                            Thread.Sleep(5000);
                            continue;
                        }
                        updateClosing = true;
                        try
                        {
                            // Closing runs on the UI thread. Before closing, this window queues
                            // its current file to reopen and tells its page.
                            BeginInvoke(new Action(delegate
                            {
                                if (IsDisposed) return;
                                string p = currentPath;
                                if (!string.IsNullOrEmpty(p) && File.Exists(p)) Reopen.Add(p);
                                Post(Msg.Of("updating", "version", Settings.Str("updateClosingTo", string.Empty)));
                                Close();
                            }));
                        }
                        catch { }
                        return;
                    }
                }
            });
            closeWatch.IsBackground = true;
            closeWatch.Name = "Writer update watch";
            closeWatch.Start();
        }

        void KvGet(Dictionary<string, object> d)
        {
            object id = Msg.O(d, "id");
            string key = Msg.S(d, "key");
            // The key is checked on the calling thread so a bad key gets an error at once. The
            // lookup runs on kvWork and replies through PostLater.
            string bad = Kv.CheckKey(key);
            if (bad != null) { Post(Msg.Of("error", "of", "kvGet", "id", id, "message", bad)); return; }
            kvWork.Add(delegate
            {
                object v = Kv.Get(key);
                PostLater(Msg.Of("kvValue", "id", id, "key", key, "value", v));
            });
        }

        void KvSet(Dictionary<string, object> d)
        {
            object id = Msg.O(d, "id");
            string key = Msg.S(d, "key");
            object value = Msg.O(d, "value");
            // The key is not checked here. Any error Kv.Set returns goes back with the key so the
            // page can match it.
            kvWork.Add(delegate
            {
                string err = Kv.Set(key, value);
                if (err != null) { PostLater(Msg.Of("error", "of", "kvSet", "id", id, "key", key, "message", err)); return; }
                PostLater(Msg.Of("ok", "of", "kvSet", "id", id, "key", key));
            });
        }

        // The spell-check languages the person has chosen. Applied at the next open,
        // because a language cannot be changed on a running WebView environment.
        void SpellLangs(Dictionary<string, object> d)
        {
            // Settings are written only when the cleaned list differs from the saved one. The
            // reply's now flag is true when the chosen list matches spellAtStart, the list the
            // running environment has.
            List<string> ls = WebProfile.Clean(Msg.O(d, "langs"));
            string now = string.Join(",", ls.ToArray());
            if (WebProfile.Wanted().Count != ls.Count || string.Join(",", WebProfile.Wanted().ToArray()) != now)
                Settings.Set("spellLangs", ls);
            Post(Msg.Of("spellLangs", "id", Msg.O(d, "id"), "langs", ls, "now", spellAtStart == now));
        }

        void PickFile(Dictionary<string, object> d)
        {
            object id = Msg.O(d, "id");
            string filter = Msg.S(d, "filter");
            // An empty filter or "docx" in any case is accepted; any other filter is refused with
            // an error.
            if (filter.Length > 0 && !string.Equals(filter, "docx", StringComparison.OrdinalIgnoreCase))
            { Post(Msg.Of("error", "of", "pickFile", "id", id, "message", "Writer only chooses Word documents (.docx).")); return; }
            // A prompt name the page gives a call, capped so nothing long reaches the
            // window title; anything else keeps the ordinary name.
            string nm = Msg.S(d, "title");
            // A title from 1 to 79 characters is used as given; an empty or longer one falls back
            // to the ordinary prompt.
            string path = AskOpen(nm.Length > 0 && nm.Length < 80 ? nm : "Choose a Word document");
            // AskOpen returning null means the person cancelled, and the page is told so under the
            // same id.
            if (path == null) { Post(Msg.Of("cancelled", "of", "pickFile", "id", id)); return; }
            path = Path.GetFullPath(path);
            // The full path is recorded in picked, which Readable consults, so a later readFile
            // for this path is accepted.
            picked.Add(path);
            Settings.RememberFolderOf(path);
            Post(Msg.Of("picked", "id", id, "path", path, "name", Path.GetFileName(path)));
        }

        bool Readable(string path)
        {
            // Only .docx paths can pass. A path passes if it is in picked or matches a template
            // path, with template paths compared ignoring case.
            if (!path.EndsWith(".docx", StringComparison.OrdinalIgnoreCase)) return false;
            if (picked.Contains(path)) return true;
            foreach (object t in Files.Templates())
            {
                Dictionary<string, object> e = t as Dictionary<string, object>;
                if (e != null && string.Equals(Msg.S(e, "path"), path, StringComparison.OrdinalIgnoreCase)) return true;
            }
            return false;
        }

        void ReadFile(Dictionary<string, object> d)
        {
            object id = Msg.O(d, "id");
            string path = Msg.S(d, "path");
            // The path is normalised before the check so it matches the full form stored by
            // PickFile. A path GetFullPath cannot handle becomes empty and is refused.
            try { if (path.Length > 0) path = Path.GetFullPath(path); } catch { path = string.Empty; }
            if (path.Length == 0 || !Readable(path))
            { Post(Msg.Of("error", "of", "readFile", "id", id, "message", "Writer reads only a Word document you chose or one of your templates.")); return; }
            string p = path;
            kvWork.Add(delegate
            {
                try
                {
                    // Files over 104857600 bytes (100 MB) throw. The catch below turns that into
                    // the message from Files.OpenProblem, like any other read failure.
                    if (new FileInfo(p).Length > 100 * 1024 * 1024) throw new IOException("too large");
                    byte[] bytes = Files.ReadAll(p);
                    PostLater(Msg.Of("fileBytes", "id", id, "path", p, "name", Path.GetFileName(p), "b64", Convert.ToBase64String(bytes)));
                }
                catch (Exception e)
                {
                    Native.Log("Read file: " + e.GetType().Name + " " + e.Message);
                    PostLater(Msg.Of("error", "of", "readFile", "id", id, "message", Files.OpenProblem(p, e)));
                }
            });
        }

        static void AllowClipboardRead(CoreWebView2 core)
        {
            try
            {
                core.PermissionRequested += delegate(object sender, CoreWebView2PermissionRequestedEventArgs a)
                {
                    try
                    {
                        // Only clipboard-read requests are decided here. Other permission kinds
                        // keep their default state, and a clipboard request from any address not
                        // starting with Home is left undecided.
                        if (a.PermissionKind == CoreWebView2PermissionKind.ClipboardRead)
                        {
                            // Only our own built-in pages may read the clipboard.
                            string u = a.Uri ?? string.Empty;
                            if (u.StartsWith(Home, StringComparison.OrdinalIgnoreCase)) a.State = CoreWebView2PermissionState.Allow;
                        }
                    }
                    catch (Exception e) { Native.Log("Clipboard permission: " + e.Message); }
                };
            }
            catch (Exception e) { Native.Log("Clipboard permission not set up: " + e.Message); }
        }

        static void PageKeysAndZoom(CoreWebView2 core)
        {
            CoreWebView2Settings s = core.Settings;
            // Zoom controls and browser shortcut keys are turned off. The pinch and swipe settings
            // each get their own try, so if one fails it is logged and the other is still set.
            s.IsZoomControlEnabled = false;
            s.AreBrowserAcceleratorKeysEnabled = false;
            // These are the automatic browser gestures: pinching or a sideways swipe would
            // otherwise rescale the whole page or walk its history.
            try { s.IsPinchZoomEnabled = false; } catch (Exception e) { Native.Log("Pinch zoom setting: " + e.Message); }
            try { s.IsSwipeNavigationEnabled = false; } catch (Exception e) { Native.Log("Swipe setting: " + e.Message); }
        }

        // ---------------- Ask ----------------

        bool RunAsk(string type, Dictionary<string, object> d)
        {
            // Every Ask type returns true even when refused or failed. An askGo address must be
            // absolute and pass IsAskSite. askReload starts the browser through AskEnsure when it
            // is not ready. askText is cut to 20000 characters, and text that is only whitespace
            // is dropped.
            switch (type)
            {
                case "ask": AskPlace(d); return true;
                case "askUse": AskUse(d); return true;
                case "askGo":
                    {
                        string url = Msg.S(d, "url");
                        Uri u;
                        if (!Uri.TryCreate(url, UriKind.Absolute, out u) || !IsAskSite(u)) { Native.Log("Ask address refused"); return true; }
                        AskGo(u.AbsoluteUri);
                        return true;
                    }
                case "askBack": try { if (askReady && ask != null && ask.CoreWebView2 != null && ask.CoreWebView2.CanGoBack) ask.CoreWebView2.GoBack(); } catch (Exception e) { Native.Log("Ask back: " + e.Message); } return true;
                case "askReload": try { if (askReady && ask != null && ask.CoreWebView2 != null) ask.CoreWebView2.Reload(); else AskEnsure(); } catch (Exception e) { Native.Log("Ask reload: " + e.Message); } return true;
                case "askText":
                    {
                        string t = Msg.S(d, "text");
                        if (t.Length > 20000) t = t.Substring(0, 20000);
                        if (t.Trim().Length == 0) return true;
                        AskPutText(t, Msg.B(d, "send"));
                        return true;
                    }
                case "askSignOut": AskSignOut(Msg.O(d, "id")); return true;
                case "askBrowsers": Post(BrowsersMessage(Msg.O(d, "id"))); return true;

                // ---- Ask in the window's own second panel, next to the advice ----
                case "askBeside": BesideOpen(d); return true;
                case "askBesideClose": BesideClose(true); return true;
                case "askBesideFront": BesideFront(); return true;
            }
            return false;
        }

        /// <summary>
        /// A host matches if it is the domain itself or any subdomain of it. The leading dot stops
        /// "notexample.com" from matching "example.com".
        /// </summary>
        static bool HostIs(string h, string domain) { return h == domain || h.EndsWith("." + domain, StringComparison.Ordinal); }

        public bool IsAskSite(Uri u)
        {
            // Only https on its default port 443 passes. In Exact mode the host must equal one of
            // askAs.Own; otherwise a subdomain of one of them also passes.
            if (u == null || u.Scheme != Uri.UriSchemeHttps || !u.IsDefaultPort) return false;
            string h = u.Host.ToLowerInvariant();
            foreach (string own in askAs.Own)
                if (askAs.Exact ? h == own : HostIs(h, own)) return true;
            return false;
        }

        bool IsSignInHost(Uri u)
        {
            // Sign-in hosts are any accounts.google.* host, an exact entry of CommonSignIn, or any
            // subdomain of askAs.Auth. Unlike IsAskSite, the port is not checked.
            if (u == null || u.Scheme != Uri.UriSchemeHttps) return false;
            string h = u.Host.ToLowerInvariant();
            if (h.StartsWith("accounts.google.", StringComparison.Ordinal)) return true;
            foreach (string c in AskAssistant.CommonSignIn) if (h == c) return true;
            foreach (string a in askAs.Auth) if (HostIs(h, a)) return true;
            return false;
        }

        bool IsAskLoginPage(Uri u)
        {
            // Only paths on the assistant's own site count. AbsolutePath leaves out the query, so
            // "/signin?next=x" is matched on "/signin".
            if (!IsAskSite(u)) return false;
            string p = u.AbsolutePath.ToLowerInvariant();
            return p.StartsWith("/login") || p.StartsWith("/log-in") || p.StartsWith("/signin") || p.StartsWith("/sign-in") || p.StartsWith("/auth");
        }

        void AskUse(Dictionary<string, object> d)
        {
            AskAssistant a = AskAssistant.From(Msg.S(d, "id"), Msg.S(d, "url"));
            if (a == null) { Native.Log("Ask: assistant refused"); return; }
            // Picking an assistant with the same profile and start address changes nothing.
            if (a.Profile == askAs.Profile && a.Start == askAs.Start) return;
            askAs = a;
            Native.Log("Ask uses " + a.Id + (a.Id == "other" ? " (" + a.Own[0] + ")" : string.Empty));
            bool wanted = askWanted;
            // Pending text, a pending address and queued after-ready actions all belong to the old
            // assistant, so they are cleared before anything else.
            if (askTextTimer != null) askTextTimer.Stop();
            askText = null;
            askPending = null;
            askAfterReady.Clear();
            // Whatever was open is of the old kind and has nothing to answer back to now.
            foreach (Form w in new List<Form>(askPopups)) { try { w.Close(); } catch { } }
            // The browser of the old assistant is taken away and the next one to open is
            // made for the new one. A browser still starting is left alone.
            if (askStarting) return;
            if (ask != null)
            {
                // The field is cleared before the old control is disposed. If the old control had
                // focus, focus goes back to the page so keyboard input is not left on a removed
                // control.
                WebView2 old = ask;
                ask = null;
                askReady = false;
                try
                {
                    bool had = old.ContainsFocus;
                    old.Visible = false;
                    if (old.Parent != null) old.Parent.Controls.Remove(old);
                    old.Dispose();
                    if (had && web != null) web.Focus();
                }
                catch (Exception e) { Native.Log("Ask switch: " + e.Message); }
            }
            askFailed = false;
            askRefusedSent = false;
            // A new browser is started only if the panel is wanted, has a rectangle and no side
            // drag is running. Otherwise the next placement creates it.
            if (wanted && !askRect.IsEmpty && !sideDragging) AskEnsure();
        }

        // Google has two shapes of its own: where it sends somebody to have theirs checked,
        // and the screen it answers with when the browser signing in is not trusted.
        static bool IsGoogle(Uri u)
        {
            // Matches accounts.google.com and every other accounts.google.* host.
            if (u == null) return false;
            string h = u.Host.ToLowerInvariant();
            return h == "accounts.google.com" || h.StartsWith("accounts.google.", StringComparison.Ordinal);
        }

        static bool GoogleRefusedUrl(string url)
        {
            Uri u;
            if (!Uri.TryCreate(url ?? string.Empty, UriKind.Absolute, out u) || !IsGoogle(u)) return false;
            // Refused means a path containing "/rejected", or "disallowed_useragent" in the path
            // or query. For example, ".../signin/rejected" counts.
            string p = u.AbsolutePath.ToLowerInvariant();
            string q = u.Query.ToLowerInvariant();
            return p.Contains("/rejected") || q.Contains("disallowed_useragent") || p.Contains("disallowed_useragent");
        }

        // The page reports the rectangle Ask would go in, in CSS pixels measured from the
        // page itself.
        void AskPlace(Dictionary<string, object> d)
        {
            // The wanted state is saved even when the panel is hidden, so SideDragShow and AskUse
            // can honour it later.
            bool show = Msg.B(d, "show");
            askWanted = show;
            if (!show || sideDragging) { AskHide(); return; }
            if (web == null) return;
            double dpr = Num(d, "dpr");
            // A dpr outside (0.1, 8] is replaced by the screen scale times the page zoom. Right
            // and bottom are rounded separately and then subtracted, so the edges land on the same
            // pixels as the page's. For example, x=100, y=50, w=400, h=300 at dpr 1.5 gives left
            // 150, top 75, right 750, bottom 525, so the area is 600 by 450.
            if (dpr <= 0.1 || dpr > 8) { dpr = Native.ScaleFor(Bounds); try { dpr *= web.ZoomFactor; } catch { } }
            double x = Num(d, "x"), y = Num(d, "y"), w = Num(d, "w"), h = Num(d, "h");
            int left = (int)Math.Round(x * dpr), top = (int)Math.Round(y * dpr);
            int right = (int)Math.Round((x + w) * dpr), bottom = (int)Math.Round((y + h) * dpr);
            Rectangle cr = web.ClientRectangle;
            // The area is offset by the page control's position and clipped to its client area. If
            // less than 40 pixels remain in either direction, the panel is hidden instead.
            Rectangle want = Rectangle.Intersect(new Rectangle(web.Left + left, web.Top + top, right - left, bottom - top),
                                                  new Rectangle(web.Left, web.Top, cr.Width, cr.Height));
            if (want.Width < 40 || want.Height < 40) { AskHide(); return; }
            askRect = want;
            AskEnsure();
            if (ask == null || askFailed) return;
            try
            {
                if (ask.Bounds != want) ask.Bounds = want;
                if (!ask.Visible) ask.Visible = true;
                ask.BringToFront();
            }
            catch (Exception e) { Native.Log("Ask place: " + e.Message); }
        }

        void AskHide()
        {
            if (ask == null) return;
            try
            {
                if (!ask.Visible) return;
                // If the hidden panel had focus, focus goes back to the page so typing is not lost
                // into an invisible control.
                bool had = ask.ContainsFocus;
                ask.Visible = false;
                if (had && web != null) web.Focus();
            }
            catch (Exception e) { Native.Log("Ask hide: " + e.Message); }
        }

        void AskGo(string url)
        {
            // A fresh address gets a fresh chance to say when it will not open.
            askRefusedSent = false;
            // When the browser is not ready, the address waits in askPending and AskEnsure starts
            // the browser. A newer address replaces a waiting one.
            if (askReady && ask != null && ask.CoreWebView2 != null)
            {
                try { ask.CoreWebView2.Navigate(url); }
                catch (Exception e) { Native.Log("Ask go: " + e.Message); }
            }
            else { askPending = url; AskEnsure(); }
        }

        // Ask's browser keeps its own state, history, cookies and sign-ins under the
        // assistant's profile.
        CoreWebView2ControllerOptions AskOptions()
        {
            try
            {
                // InPrivate is off so sign-ins persist in the named profile. The locale gets its
                // own try so a failure there keeps the options. Null on any other failure means
                // the shared profile is used, as the log says.
                CoreWebView2ControllerOptions o = env.CreateCoreWebView2ControllerOptions();
                o.ProfileName = askAs.Profile;
                o.IsInPrivateModeEnabled = false;
                try { o.ScriptLocale = "en-GB"; } catch { }
                return o;
            }
            catch (Exception e) { Native.Log("Ask profile not available, the shared one is used: " + e.Message); return null; }
        }
    }
}
