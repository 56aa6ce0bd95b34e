using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Web.Script.Serialization;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;

namespace IxdeTec {
    /// <summary>
    /// One window containing a WebView2 page: the desk's folder watching, the case folder's formulation,
    /// recovery of unsaved work, the tab strip and the side-by-side view.
    /// </summary>
    public partial class WriterWindow : Form {

        /// <summary>
        /// Follow what the desk holds open: watch the folders of the open items, so that a later save,
        /// a new version or a changed <c>case.json</c> shows without anyone pressing Update.
        /// The case folders the desk asks to watch are watched with their subfolders.
        /// </summary>
        private void DeskWatchFolders(Dictionary<string, object> answer) {
            HashSet<string> want = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            Dictionary<string, bool> deep = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
            // The folders the desk asks for: under one of those, subfolders are watched too.
            Dictionary<string, object> cases = Msg.O(answer, "cases") as Dictionary<string, object>;
            foreach (object o in AsList(cases == null ? null : Msg.O(cases, "watch"))) {
                string p = o as string; if (p == null) continue;
                want.Add(p); deep[p] = true;
            }
            // Each existing item adds its case folder and the folder it lies in, unless a deep watch already covers it.
            foreach (object o in AsList(Msg.O(answer, "items"))) {
                Dictionary<string, object> it = o as Dictionary<string, object>;
                if (it == null || !Msg.B(it, "exists")) continue;
                Dictionary<string, object> kase = Msg.O(it, "case") as Dictionary<string, object>;
                string beside = "";
                try { beside = Path.GetDirectoryName(Msg.S(it, "path")); } catch { }
                foreach (string folder in new[] { kase != null ? Msg.S(kase, "folder") : "", beside }) {
                    if (String.IsNullOrEmpty(folder)) continue;
                    bool inDeep = false;
                    // The trailing backslash keeps a deep watch on C:\A from also counting as
                    // covering C:\AB. A folder equal to a deep folder is not matched here, but the
                    // set already holds it.
                    foreach (string w in deep.Keys) if (folder.StartsWith(w.TrimEnd('\\') + "\\", StringComparison.OrdinalIgnoreCase)) inDeep = true;
                    // Watchers are capped at 80. Folders past the cap are dropped, but the deep
                    // folders added above are never held back.
                    if (!inDeep && want.Count < 80) want.Add(folder);     // a limit on the number of watchers
                }
            }
            // The keys are copied first because entries are removed inside the loop. A watcher no
            // longer wanted is disposed before its entry goes.
            foreach (string f in new List<string>(deskWatch.Keys))
                if (!want.Contains(f)) { try { deskWatch[f].Dispose(); } catch { } deskWatch.Remove(f); }
            foreach (string folder in want) {
                // A folder already watched keeps its watcher. A folder that does not exist gets
                // none until a later call finds it.
                if (deskWatch.ContainsKey(folder) || !Directory.Exists(folder)) continue;
                try {
                    FileSystemWatcher w = new FileSystemWatcher(folder);
                    // Only the folders the desk asked for are watched with their subfolders. Item
                    // folders are watched flat.
                    w.IncludeSubdirectories = deep.ContainsKey(folder);
                    w.NotifyFilter = NotifyFilters.FileName | NotifyFilters.Size | NotifyFilters.LastWrite;
                    FileSystemEventHandler changed = delegate(object s, FileSystemEventArgs e) {
                        string name = e.Name ?? "";
                        // Names starting "~$" are Word's lock files, which come and go while a
                        // report is open. They would set off a desk read for nothing.
                        if (name.EndsWith(".docx", StringComparison.OrdinalIgnoreCase) && Path.GetFileName(name).StartsWith("~$")) return;
                        // With subfolders watched, e.Name is a relative path, so the test is on
                        // the ending, which still matches a case.json in a subfolder.
                        if (!name.EndsWith(".docx", StringComparison.OrdinalIgnoreCase) && !name.EndsWith("case.json", StringComparison.OrdinalIgnoreCase)) return;
                        // Watcher events arrive on a pool thread. The timer in DeskSoon is created
                        // and restarted on the window's thread.
                        this.BeginInvokeSafe(DeskSoon);
                    };
                    w.Changed += changed; w.Created += changed; w.Deleted += changed;
                    // A rename is passed on whatever its names, so a report saved under a
                    // temporary name and renamed into place is still seen.
                    w.Renamed += delegate(object s, RenamedEventArgs e) { this.BeginInvokeSafe(DeskSoon); };
                    w.EnableRaisingEvents = true;
                    deskWatch[folder] = w;
                } catch (Exception x) { Native.Log("Desk watch: " + x.Message); }
            }
        }

        /// <summary>A quiet second lets the files saved together in one go land before the desk is read again.</summary>
        private void DeskSoon() {
            if (deskTimer == null) {
                deskTimer = new System.Windows.Forms.Timer();
                deskTimer.Interval = 1000;
                deskTimer.Tick += delegate {
                    deskTimer.Stop();
                    // The desk is read on deskWork, not on the window's thread. The answer is
                    // posted back from there.
                    deskWork.Add(delegate {
                        Dictionary<string, object> r = DeskAnswer(null, true, deskMe);
                        PostLater(Msg.Of("deskItem", "items", r["items"], "cases", r["cases"], "done", true));
                    });
                };
            }
            // Every event restarts the second. Five events 200 ms apart give one read, one second
            // after the last.
            deskTimer.Stop();
            deskTimer.Start();
        }

        /// <summary>
        /// Write the desk's document properties (those whose names start with "Valtatra") into the report, on the save queue.
        /// The file is only written when the stamp changed it.
        /// </summary>
        private void DeskStamp(Dictionary<string, object> d) {
            object id = Msg.O(d, "id");
            string path = Msg.S(d, "path"); Dictionary<string, object> props = Msg.O(d, "props") as Dictionary<string, object>;
            // Only an existing .docx with a props object is stamped. Anything else is answered at
            // once, without queueing.
            if (props == null || !path.EndsWith(".docx", StringComparison.OrdinalIgnoreCase) || !File.Exists(path)) {
                Post(Msg.Of("error", "of", "deskStamp", "id", id, "message", "That report could not be found.")); return;
            }
            Dictionary<string, string> set = new Dictionary<string, string>();
            // Only names starting "Valtatra" are passed on, and the test is case-sensitive. A null
            // value stays null. Other values are turned to text in the invariant culture, so 1.5
            // is never written as 1,5.
            foreach (KeyValuePair<string, object> kv in props) if (kv.Key.StartsWith("Valtatra")) set[kv.Key] = kv.Value == null ? null : Convert.ToString(kv.Value, System.Globalization.CultureInfo.InvariantCulture);
            // The full path is fixed here, before the queued work runs, so the later write, log
            // and rebase all use the same name.
            string full = Path.GetFullPath(path);
            // The stamp runs on the save queue, so it does not interleave with a save of the same
            // file.
            SaveQueue.Add(delegate {
                try {
                    byte[] was = Files.ReadAll(full);
                    // A null from Stamp means the file could not be changed. The same array back
                    // means nothing needed changing.
                    byte[] now = Journey.Stamp(was, set);
                    if (now == null) { PostLater(Msg.Of("error", "of", "deskStamp", "id", id, "message", "Writer could not change that file.")); return; }
                    // This is a reference comparison. A stamp that changes nothing returns the
                    // array it was given, and the file is then left untouched.
                    if (now != was) {
                        string none = Files.Write(full, now);
                        if (none != null) { PostLater(Msg.Of("error", "of", "deskStamp", "id", id, "message", none)); return; }
                        Guard.LogWrite("written (desk stamp)", full, "desk stamp", now.Length, Guard.Hash(was), Guard.Hash(now));
                        // Open tabs are told the old and new hashes, so a tab holding this file
                        // can take the stamped bytes as its new base.
                        Tabs.Rebased(full, Guard.Hash(was), Guard.Hash(now));
                    }
                    PostLater(Msg.Of("ok", "of", "deskStamp", "id", id, "path", full));
                } catch (Exception x) { Native.Log("Desk stamp: " + x.GetType().Name + " " + x.Message); PostLater(Msg.Of("error", "of", "deskStamp", "id", id, "message", Files.OpenProblem(full, x))); }
            });
        }

        /// <summary>
        /// Save a copy of the open document beside the report, under the name the desk gave it, made unique.
        /// The bytes come from the page, so the copy takes the edit in progress with it.
        /// </summary>
        private void DeskSaveCopy(Dictionary<string, object> d) {
            object id = Msg.O(d, "id"); string from = Msg.S(d, "from");
            // The source must still exist, since the copy goes into its folder. Bad base64 is
            // refused the same way.
            byte[] data; if (!File.Exists(from) || !Decode(Msg.S(d, "b64"), out data)) { Post(Msg.Of("error", "of", "deskSaveCopy", "id", id, "message", "The copy could not be made.")); return; }
            string dir = Path.GetDirectoryName(Path.GetFullPath(from));
            string name = Files.CleanName(Msg.S(d, "name"));
            SaveQueue.Add(delegate {
                // The unique name is chosen on the queue, just before writing, so two copies
                // queued together do not get the same name.
                string path = Files.Unique(dir, name);
                string failure = Files.Write(path, data);
                // The write's own message speaks of a save. It is reworded for a copy.
                if (failure != null) { PostLater(Msg.Of("error", "of", "deskSaveCopy", "id", id, "message", failure.Replace("was not saved", "was not made"))); return; }
                Settings.AddRecent(path);
                PostLater(Msg.Of("ok", "of", "deskSaveCopy", "id", id, "path", path, "name", Path.GetFileName(path)));
            });
        }

        /// <summary>
        /// Read the formulation a case folder's <c>case.json</c> holds (CaseLink.cs), on the desk's single strand,
        /// and start watching the folder unless the page asked not to.
        /// </summary>
        private void FormRead(Dictionary<string, object> d) {
            object id = Msg.O(d, "id"); string path = Msg.S(d, "path");
            bool watch = !Msg.B(d, "noWatch");
            deskWork.Add(delegate {
                // The answer carries "allowed", which decides below whether the folder is watched.
                Dictionary<string, object> answer = FormMessage("form", path);
                answer["id"] = id;
                PostLater(answer);
                if (watch && Msg.B(answer, "allowed")) {
                    // The watcher is created on the window's thread, since FormWatch changes the
                    // window's fields.
                    this.BeginInvokeSafe(delegate { FormWatch(Msg.S(answer, "folder"), path); });
                }
            });
        }

        /// <summary>Read what the formulation's case folder holds now, for the page to show (CaseLink.cs).</summary>
        private Dictionary<string, object> FormMessage(string type, string path) {
            // An empty path gives no folder, so the answer says not found.
            string folder = String.IsNullOrEmpty(path) ? null : CaseLink.CaseFolderOf(path);
            Dictionary<string, object> answer = Msg.Of(type, "path", path, "found", folder != null, "folder", folder ?? "", "allowed", false);
            if (folder == null) return answer;
            try { answer["folderName"] = Path.GetFileName(folder); } catch { }
            // A folder that is found but not allowed is named to the page, but its case.json is
            // never read.
            if (!CaseLink.Allowed(folder)) return answer;        // found but not allowed: never read
            answer["allowed"] = true;
            Dictionary<string, object> c = CaseLink.ReadCaseJson(folder);
            if (c == null) { answer["problem"] = "case.json could not be read."; return answer; }
            answer["text"] = Msg.S(c, "focus");
            answer["html"] = Msg.S(c, "focusHtml");
            answer["changed"] = Msg.O(c, "focusChanged");
            // The full name is preferred. The short name is used only when the full one is empty.
            answer["name"] = Msg.S(c, "full").Length > 0 ? Msg.S(c, "full") : Msg.S(c, "name");
            string file = Path.Combine(folder, "case.json");
            // The modification ticks go to the page so it can tell later changes from what it
            // showed.
            answer["mtime"] = CaseLink.Ticks(file);
            try { answer["modified"] = Native.Iso(File.GetLastWriteTime(file)); } catch { }
            return answer;
        }

        /// <summary>
        /// Write the changed formulation back into its case folder's <c>case.json</c>, with a note of which app changed it and when.
        /// <c>base</c> is the text the page last saw: when the file holds something else and the write is not forced,
        /// the page is told of the conflict instead.
        /// </summary>
        private void FormWrite(Dictionary<string, object> d) {
            object id = Msg.O(d, "id"); string path = Msg.S(d, "path");
            string text = Msg.S(d, "text"), html = Msg.S(d, "html"), baseText = Msg.S(d, "base");
            bool force = Msg.B(d, "force");
            deskWork.Add(delegate {
                // The folder and permission are checked again when the write runs on the desk's
                // strand, not when the message came in.
                string folder = CaseLink.CaseFolderOf(path);
                if (folder == null || !CaseLink.Allowed(folder)) { PostLater(Msg.Of("error", "of", "formWrite", "id", id, "message", "Writer may not write into that case folder.")); return; }
                string file = Path.Combine(folder, "case.json");
                try {
                    // The raw text and whether it had a byte-order mark are kept, so the rewrite
                    // changes only the chosen keys and keeps the encoding as it was.
                    bool hasBom; string raw = CaseLink.ReadText(file, out hasBom);
                    Dictionary<string, object> c = CaseLink.ReadCaseJson(folder);
                    string now = Msg.S(c, "focus");
                    // What was written since the page last saw it is not overwritten until the person has said so.
                    if (!force && Norm(now) != Norm(baseText)) {
                        // The conflict answer carries the file's current contents, so the page can
                        // show both sides.
                        Dictionary<string, object> info = FormMessage("formConflict", path); info["id"] = id;
                        PostLater(info); return;
                    }
                    // When nothing would change, no write happens and the file's time stays as it
                    // was. The page is told "same".
                    if (Norm(now) == Norm(text) && Msg.S(c, "focusHtml") == html) { PostLater(Msg.Of("formSaved", "id", id, "mtime", CaseLink.Ticks(file), "same", true)); return; }
                    Dictionary<string, string> chips = new Dictionary<string, string>();
                    chips["focus"] = CaseLink.JsonString(text);
                    chips["focusHtml"] = CaseLink.JsonString(html);
                    // The time is UTC with milliseconds and a Z suffix. It is formatted in the
                    // invariant culture so the text is the same on every machine.
                    chips["focusChanged"] = "{\n  \"app\": \"Writer\",\n  \"at\": " + CaseLink.JsonString(DateTime.UtcNow.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'", System.Globalization.CultureInfo.InvariantCulture)) + "\n}";
                    // SetTop puts the given values, already JSON text, in place of those top-level
                    // keys in the raw file.
                    string put = CaseLink.SetTop(raw, chips);
                    // This is set before the write, because the watcher may fire before
                    // WriteAtomic returns.
                    formSelfWrite = DateTime.UtcNow;                 // so the folder watcher does not report Writer's own write
                    CaseLink.WriteAtomic(file, put, hasBom);
                    PostLater(Msg.Of("formSaved", "id", id, "mtime", CaseLink.Ticks(file), "at", Native.Iso(DateTime.Now)));
                } catch (Exception x) {
                    Native.Log("Formulation not saved: " + x.GetType().Name + " " + x.Message);
                    // An InvalidDataException carries a message meant for the person. Anything
                    // else is reported in general words.
                    PostLater(Msg.Of("error", "of", "formWrite", "id", id, "message", (x is InvalidDataException) ? x.Message : "The formulation could not be saved into the case folder."));
                }
            });
        }

        /// <summary>
        /// Used only to compare: CRLF becomes LF and the ends are trimmed. An empty string and null
        /// compare equal.
        /// </summary>
        private static string Norm(string s) { return (s ?? "").Replace("\r\n", "\n").Trim(); }

        /// <summary>Watch the case folder of the report for changes to <c>case.json</c>, so the page is told without anyone reloading.</summary>
        private void FormWatch(string folder, string path) {
            // The path is updated even when the folder stays the same, so the next change report
            // names the report now shown.
            formPath = path;
            // The same folder, compared without regard to case, keeps its existing watcher.
            if (String.Equals(formFolder, folder, StringComparison.OrdinalIgnoreCase) && formWatcher != null) return;
            // The old watcher is disposed before the new folder is set, so only one case folder is
            // ever watched here.
            if (formWatcher != null) { try { formWatcher.Dispose(); } catch { } formWatcher = null; }
            formFolder = folder;
            // With no folder, or a folder gone, nothing is watched, but formFolder still records
            // the request.
            if (String.IsNullOrEmpty(folder) || !Directory.Exists(folder)) return;
            try {
                FileSystemWatcher w = new FileSystemWatcher(folder, "case.json");
                w.NotifyFilter = NotifyFilters.FileName | NotifyFilters.Size | NotifyFilters.LastWrite;
                // Deletion is not watched. A rewrite that goes through a rename is caught by
                // Renamed.
                FileSystemEventHandler changed = delegate(object s, FileSystemEventArgs e) { this.BeginInvokeSafe(FormSoon); };
                w.Changed += changed; w.Created += changed;
                w.Renamed += delegate(object s, RenamedEventArgs e) { this.BeginInvokeSafe(FormSoon); };
                w.EnableRaisingEvents = true;
                formWatcher = w;
            } catch (Exception x) { Native.Log("Formulation watch: " + x.Message); }
        }

        /// <summary>Half a second later, so a burst of changes is reported to the page once.</summary>
        private void FormSoon() {
            if (formTimer == null) {
                formTimer = new System.Windows.Forms.Timer();
                formTimer.Interval = 500;
                formTimer.Tick += delegate {
                    formTimer.Stop();
                    // A change within 900 ms of Writer's own write is taken as that write. The
                    // timer's 500 ms leaves room for the watcher's delay. A real outside change in
                    // that window is not reported.
                    if ((DateTime.UtcNow - formSelfWrite).TotalMilliseconds < 900) return;   // Writer's own save
                    // The path is read when the timer fires, so the report is about what the
                    // window shows then.
                    string path = formPath;
                    deskWork.Add(delegate { PostLater(FormMessage("formChanged", path)); });
                };
            }
            formTimer.Stop(); formTimer.Start();
        }

        /// <summary>Open Cases itself, the app not a folder in it.</summary>
        private void OpenCasesApp(Dictionary<string, object> d) {
            object id = Msg.O(d, "id");
            // The web scheme is tried first, then the desktop scheme, then the browser address.
            string target = CasesLinks.SchemeRegistered("web+valtatra") ? "web+valtatra:open"
                          : CasesLinks.SchemeRegistered("valtatra-cases") ? "valtatra-cases:open"
                          : "https://cases.example/app/";
            try {
                Process.Start(target);
                // Only the scheme name before the colon is logged, or "browser" for the address.
                Native.Log("Open Cases: " + (target.StartsWith("http") ? "browser" : target.Substring(0, target.IndexOf(':'))));
                Post(Msg.Of("ok", "of", "openCases", "id", id));
            } catch (Exception x) {
                Native.Log("Open Cases: " + x.Message);
                // Any failure to start a scheme falls back to the browser address. Only a failure
                // there too reaches the page as an error.
                try { Process.Start("https://cases.example/app/"); Post(Msg.Of("ok", "of", "openCases", "id", id)); } catch (Exception x2) { Post(Msg.Of("error", "of", "openCases", "id", id, "message", "Cases could not be opened: " + x2.Message)); }
            }
        }

        /// <summary>
        /// Open the report's case folder in Cases: through the web scheme or the desktop scheme when one is registered,
        /// otherwise in the browser.
        /// </summary>
        private void OpenInCases(Dictionary<string, object> d) {
            object id = Msg.O(d, "id"); string path = Msg.S(d, "path");
            string folder = CaseLink.CaseFolderOf(path);
            // Outside a case folder, the report's own folder is used. A path that is not a file is
            // taken as the folder itself.
            if (folder == null) { try { folder = File.Exists(path) ? Path.GetDirectoryName(path) : path; } catch { folder = null; } }
            if (String.IsNullOrEmpty(folder)) { Post(Msg.Of("error", "of", "openInCases", "id", id, "message", "That report is not in a case folder.")); return; }
            // case.json is read only from an allowed folder. Otherwise the links are built from
            // the folder alone.
            Dictionary<string, object> cj = CaseLink.Allowed(folder) ? CaseLink.ReadCaseJson(folder) : null;
            CasesLinks links = CasesLinks.For(folder, cj);
            string target = null, how = null;
            if (CasesLinks.SchemeRegistered("web+valtatra")) { how = "web"; target = links.Web; }
            else if (CasesLinks.SchemeRegistered("valtatra-cases")) { how = "cases"; target = links.Desktop; }
            if (target != null) {
                try { Process.Start(target); Native.Log("Open in Cases: " + how); Post(Msg.Of("ok", "of", "openInCases", "id", id, "how", how)); return; }
                catch (Exception x) { Native.Log("Open in Cases (" + how + "): " + x.Message); }
            }
            try { Process.Start(links.Browser); Native.Log("Open in Cases: browser"); Post(Msg.Of("ok", "of", "openInCases", "id", id, "how", "browser")); }
            catch (Exception x2) { Native.Log("Open in Cases (browser): " + x2.Message); Post(Msg.Of("error", "of", "openInCases", "id", id, "message", "Cases could not be opened: " + x2.Message)); }
        }

        /// <summary>
        /// Is Writer the app for Word documents, and, when asked, register it and open Windows' settings for the person to confirm.
        /// </summary>
        private void DefaultApp(Dictionary<string, object> d, bool make) {
            string id = Msg.S(d, "id");
            // Registering, opening settings and querying the defaults run off the window's thread,
            // so the page is not held up.
            ThreadPool.QueueUserWorkItem(delegate {
                try {
                    string shown = null;
                    if (make) {
                        DefaultApps.Register();
                        shown = DefaultApps.OpenSettings();
                        Native.Log("Default app: registered, settings " + (shown ?? "not opened"));
                    }
                    // The answer reports the state after registering. "isDefault" can stay false
                    // until the person confirms in settings.
                    PostLater(Msg.Of("defaultApp", "id", id,
                        "isDefault", DefaultApps.IsDefault(), "registered", DefaultApps.IsRegistered(), "opened", shown != null));
                } catch (Exception x) {
                    Native.Log("Default app: " + x.ToString());
                    PostLater(Msg.Of("error", "of", make ? "makeDefault" : "defaultApp", "id", id,
                        "message", "Windows did not accept it: " + x.Message));
                }
            });
        }


        /// <summary>Is this one word wrong, and what would be suggested instead.</summary>
        private void SpellAsk(Dictionary<string, object> d) {
            string word = Msg.S(d, "word");
            List<string> sugg = Spell.Suggest(word, Msg.S(d, "lang"));
            // A null list means the word is right. It is sent as an empty list, with "wrong"
            // false.
            Post(Msg.Of("spell", "id", Msg.O(d, "id"), "word", word, "wrong", sugg != null, "sugg", sugg ?? new List<string>()));
        }

        private void SpellAdd(Dictionary<string, object> d) {
            // The word is posted back with the result, so the page knows which word was added.
            Post(Msg.Of("spellAdded", "word", Msg.S(d, "word"), "ok", Spell.Add(Msg.S(d, "word"), Msg.S(d, "lang"))));
        }

        // Recovery's own messages. <c>liveKeys</c> is the set of recovery pieces any window is holding,
        // left out of the list of recoverable work.
        private bool RunRecovery(string type, Dictionary<string, object> d) {
            switch (type) {
                case "recoveryKeep": {
                    string key = Msg.S(d, "key"); byte[] data;
                    // A bad key or bad data is ignored and still counts as handled.
                    if (!Recovery.ValidKey(key) || !Decode(Msg.S(d, "b64"), out data)) return true;
                    // Each window holds one key. A new key replaces its old one in the shared set,
                    // so the window's earlier piece is listed as recoverable again.
                    lock (liveKeys) { if (myKey.Length > 0 && myKey != key) liveKeys.Remove(myKey); myKey = key; liveKeys.Add(key); }
                    int words = 0; try { words = Convert.ToInt32(Msg.O(d, "words") ?? 0, System.Globalization.CultureInfo.InvariantCulture); } catch { }
                    Recovery.Keep(key, Msg.S(d, "name"), Msg.S(d, "path"), words, data);
                    return true;
                }
                case "recoveryDrop": {
                    string key = Msg.S(d, "key");
                    lock (liveKeys) { liveKeys.Remove(key); if (myKey == key) myKey = String.Empty; }
                    Recovery.Drop(key);
                    return true;
                }
                case "recoveryDiscard": {
                    string key = Msg.S(d, "key");
                    lock (liveKeys) { liveKeys.Remove(key); if (myKey == key) myKey = String.Empty; }
                    Recovery.Discard(key);
                    return true;
                }
                case "recoveryList": {
                    object id = Msg.O(d, "id");
                    List<string> skip;
                    // The set is copied under the lock, since other windows change it while the
                    // list is built on kvWork.
                    lock (liveKeys) { skip = new List<string>(liveKeys); }
                    kvWork.Add(delegate { PostLater(Msg.Of("recoveryList", "id", id, "list", Recovery.List(skip))); });
                    return true;
                }
                case "saveText": {
                    object id = Msg.O(d, "id"); string text = Msg.S(d, "text"); bool asMd = Msg.S(d, "kind") != "txt";
                    string path = null;
                    using (SaveFileDialog dlg = new SaveFileDialog()) {
                        dlg.Title = asMd ? "Save a copy as Markdown" : "Save a copy as plain text";
                        dlg.Filter = asMd ? "Markdown (*.md)|*.md" : "Plain text (*.txt)|*.txt";
                        dlg.DefaultExt = asMd ? "md" : "txt"; dlg.AddExtension = true; dlg.OverwritePrompt = true; dlg.RestoreDirectory = true;
                        dlg.InitialDirectory = Settings.LastFolder();
                        // The page's name is cleaned and given the chosen extension. "Report.docx"
                        // becomes "Report.md" or "Report.txt".
                        dlg.FileName = Path.ChangeExtension(Files.CleanName(Msg.S(d, "name")), asMd ? ".md" : ".txt");
                        if (dlg.ShowDialog(DialogOwner) == DialogResult.OK && !String.IsNullOrEmpty(dlg.FileName)) path = dlg.FileName;
                    }
                    if (path == null) { Post(Msg.Of("cancelled", "of", "saveText", "id", id)); return true; }
                    // The text is written as UTF-8 without a byte-order mark.
                    try { File.WriteAllText(path, text, new System.Text.UTF8Encoding(false)); Post(Msg.Of("savedText", "id", id, "path", path, "name", Path.GetFileName(path))); }
                    catch (Exception x) { Native.Log("saveText: " + x.Message); Post(Msg.Of("error", "of", "saveText", "id", id, "message", "Writer could not save that file. " + x.Message)); }
                    return true;
                }
                case "recoveryOpen": {
                    object id = Msg.O(d, "id"); string key = Msg.S(d, "key");
                    kvWork.Add(delegate {
                        Dictionary<string, object> item;
                        byte[] data = Recovery.Take(key, out item);
                        if (data == null || item == null) { PostLater(Msg.Of("error", "of", "recoveryOpen", "id", id, "message", "The unsaved work could not be recovered.")); return; }
                        string name = "";
                        try { name = Convert.ToString(item["name"]); } catch { }
                        // The piece is discarded once taken, so it is not offered again after
                        // being opened.
                        Recovery.Discard(key);
                        if (!Settings.Validate(item["path"], delegate {
                            OpenItem that = new OpenItem("openBytes");
                            that.fields["b64"] = Convert.ToBase64String(data);
                            that.fields["name"] = String.IsNullOrEmpty(name) ? "Recovered document.docx" : name;
                            that.fields["path"] = item["path"];
                            // The recovered document opens marked unsaved and recovered, so it
                            // must be saved to keep it.
                            that.fields["dirty"] = true;
                            that.fields["recovered"] = true;
                            that.Then = delegate { PostLater(Msg.Of("recoveryOpened", "id", id)); };
                            PostLater(that.Message);
                        })) PostLater(Msg.Of("error", "of", "recoveryOpen", "id", id, "message", "The unsaved work could not be recovered."));
                    });
                    return true;
                }
                default: return false;
            }
        }

        protected override bool ShowWithoutActivation { get { return QuietShow; } }

        public bool CloseStarted { get { return closeAsked; } }

        public bool UpdateClosing { get { return updateClosing; } }

        // ===== Tabs ==============================================================
        // One window is one tab; the strip above the page is drawn by the page from what Tabs sends here.

        /// <summary>The tabs this window belongs with, sent whole to the page for its strip.</summary>
        public void PostTabs(List<object> items, bool together, int windows, string split, bool splitActive) {
            if (!IsDisposed && pageReady) Post(Msg.Of("tabs", "items", items, "me", TabId, "together", together, "windows", windows, "split", split, "splitActive", splitActive));
        }

        /// <summary>Scroll the page to a fraction of its length.</summary>
        public void PostScroll(double f) { if (!IsDisposed && pageReady) Post(Msg.Of("tabScrollTo", "f", f)); }

        /// <summary>Open a file in this tab, replacing what it shows.</summary>
        public void OpenInThisTab(string path) {
            TabPath = path;
            TabName = Path.GetFileNameWithoutExtension(path);
            TabAtHome = false;
            TabOpened = DateTime.Now;
            SendFile(path, "openPath");
            Tabs.Broadcast();
        }

        private WriterWindow TabById(Dictionary<string, object> d) {
            int id = Convert.ToInt32(Msg.O(d, "id") ?? 0, System.Globalization.CultureInfo.InvariantCulture);
            return Tabs.All.Find(delegate(WriterWindow x) { return x.TabId == id && !x.IsDisposed; });
        }

        private bool RunTabs(string type, Dictionary<string, object> d) {
            switch (type) {
                case "tabInfo": {
                    bool home = Msg.B(d, "home");
                    string path = Msg.S(d, "path");
                    // A tab still loading its document reports in empty first: that report is not taken.
                    if (home && !String.IsNullOrEmpty(TabPath) && DateTime.Now < TabLoadingUntil) { TabReady = true; return true; }
                    // The first real document report ends the loading period.
                    if (!home) TabLoadingUntil = DateTime.MinValue;
                    if (TabAtHome && !home) TabOpened = DateTime.Now;
                    TabReady = true;
                    TabAtHome = home;
                    // An empty path from the page keeps the known one, for a document with no path
                    // yet.
                    TabPath = home ? String.Empty : path.Length > 0 ? path : TabPath;
                    TabName = home ? String.Empty : Msg.S(d, "name");
                    TabUnsaved = Msg.B(d, "unsaved");
                    TabInitials = Msg.S(d, "initials");
                    string colour;
                    string area = Tabs.AreaOf(TabPath, out colour);
                    // The area found from the path wins over the page's own "la".
                    TabLa = area.Length > 0 ? area : Msg.S(d, "la");
                    TabColour = colour;
                    Tabs.Broadcast();
                    return true;
                }
                case "tabSwitch": {
                    WriterWindow w = TabById(d);
                    if (w != null) Tabs.Switch(w);
                    return true;
                }
                case "tabClose": {
                    WriterWindow w = TabById(d);
                    if (w != null) Tabs.CloseTab(w);
                    return true;
                }
                case "tabStep":
                    // A missing step counts as one forward.
                    Tabs.Step(Convert.ToInt32(Msg.O(d, "d") ?? 1, System.Globalization.CultureInfo.InvariantCulture));
                    return true;
                case "tabNew":
                    Tabs.NewTab(Msg.S(d, "action"), this);
                    return true;
                case "tabHome":
                    Tabs.GoHome(this);
                    return true;
                case "tabsWanted":
                    Tabs.Broadcast();
                    if (!String.IsNullOrEmpty(TabAction)) {
                        Post(Msg.Of("tabAction", "action", TabAction));
                        TabAction = null;
                    }
                    return true;
                case "tabSideBySide": {
                    WriterWindow w = TabById(d);
                    if (w != null) {
                        if (Msg.S(d, "side") == "left") Tabs.SideBySide(w, this);
                        else Tabs.SideBySide(this, w);
                    }
                    return true;
                }
                case "tabSideEnd":
                    Tabs.EndSide(this);
                    return true;
                case "splitSwap":
                    Tabs.Swap(this);
                    return true;
                case "splitClose":
                    Tabs.EndSide(this);
                    return true;
                case "splitFocus":
                    Tabs.FocusHalf(this);
                    return true;
                case "tabTogether":
                    Tabs.Together(this, Msg.B(d, "on"));
                    return true;
                case "tabScroll": {
                    double f = 0;
                    try { f = Convert.ToDouble(Msg.O(d, "f") ?? 0, System.Globalization.CultureInfo.InvariantCulture); } catch { }
                    // NaN is dropped. Other values are held between 0 and 1, so 1.7 becomes 1 and
                    // -0.2 becomes 0.
                    if (!double.IsNaN(f)) Tabs.Scrolled(this, Math.Max(0, Math.Min(1, f)));
                    return true;
                }
                case "tabNewWindow": {
                    WriterWindow w = TabById(d);
                    if (w != null) Tabs.ToNewWindow(w, false);
                    return true;
                }
                case "tabDragOut": {
                    WriterWindow w = TabById(d);
                    if (w != null) Tabs.DragOut(w);
                    return true;
                }
            }
            return false;
        }

        // ===== Side by side ======================================================
        // The host window carries both pages: the guest's WebView2 holder is moved into the host, with a divide between them.

        /// <summary>The window whose page this window shows beside its own, or null.</summary>
        public WriterWindow SplitGuest { get { return splitGuest != null && !splitGuest.IsDisposed ? splitGuest : null; } }

        /// <summary>Which side the guest's page is on.</summary>
        public bool SplitGuestLeft { get { return splitGuestLeft; } }

        /// <summary>Where the divide is, as a fraction of the width.</summary>
        public double SplitFrac { get { return splitFrac; } }

        /// <summary>The form a dialog for this tab is owned by: the host while this tab's page is shown in it, otherwise this window.</summary>
        private Form DialogOwner { get { WriterWindow h = SplitHost; return h != null && !h.IsDisposed && h.Visible ? (Form)h : this; } }

        /// <summary>
        /// The divide stays between a tenth and nine tenths of the width. 0.05 gives 0.1, and NaN
        /// or infinity gives 0.5.
        /// </summary>
        private static double ClampFrac(double f) { return double.IsNaN(f) || double.IsInfinity(f) ? 0.5 : Math.Max(0.1, Math.Min(0.9, f)); }

        /// <summary>
        /// Show <i>guest</i>'s page beside this window's own: its holder is moved into this window, with the divide between them.
        /// </summary>
        public bool SplitWith(WriterWindow guest, bool guestLeft, double frac) {
            // A window cannot pair with itself, and both holders must exist.
            if (guest == null || ReferenceEquals(guest, this) || guest.IsDisposed || guest.pane == null || pane == null || IsDisposed) return false;
            try {
                // The holder of a different old guest goes back first, so a window never hosts two
                // guests.
                if (splitGuest != null && !ReferenceEquals(splitGuest, guest)) SplitRelease();   // the old pair ends first
                SuspendLayout(); try {
                    if (!ReferenceEquals(guest.pane.Parent, this)) {
                        // A control has one parent, so the guest's holder leaves its current
                        // parent before it is added here.
                        if (guest.pane.Parent != null) guest.pane.Parent.Controls.Remove(guest.pane);
                        guest.pane.Dock = DockStyle.None;
                        Controls.Add(guest.pane);
                    }
                    pane.Dock = DockStyle.None;
                    if (splitBar == null || splitBar.IsDisposed) splitBar = new SplitBar(this);
                    if (!ReferenceEquals(splitBar.Parent, this)) Controls.Add(splitBar);
                    splitGuest = guest; guest.SplitHost = this; splitGuestLeft = guestLeft;
                    splitFrac = ClampFrac(frac);
                    // The hidden guest keeps the host's place, so it comes back there when the view ends.
                    try { guest.Bounds = WindowState == FormWindowState.Normal ? Bounds : RestoreBounds; } catch { }
                } finally { ResumeLayout(false); }
                SplitLayout();
                SplitTheme();
                guest.RevealPage();
                return true;
            } catch (Exception x) {
                Native.Log("Split view did not start: " + x);
                // A half-done pairing is undone, so both holders fill their own windows again.
                try { SplitRelease(); } catch { }
                return false;
            }
        }

        /// <summary>
        /// End the side-by-side view: the divide comes out, this window's holder fills it again,
        /// and the guest's holder goes back into the guest window.
        /// </summary>
        public void SplitRelease() {
            WriterWindow guest = splitGuest;
            // The guest is cleared first, so SplitGuest shows no pair while the holders move back.
            splitGuest = null;
            try {
                if (splitBar != null && splitBar.Parent != null) splitBar.Parent.Controls.Remove(splitBar);
                if (pane != null && !pane.IsDisposed) pane.Dock = DockStyle.Fill;
                if (guest != null) {
                    guest.SplitHost = null;
                    if (guest.pane != null && !guest.pane.IsDisposed && !guest.IsDisposed) {
                        // The holder is taken out of this window only when it is not already in
                        // its own.
                        if (guest.pane.Parent != null && !ReferenceEquals(guest.pane.Parent, guest)) guest.pane.Parent.Controls.Remove(guest.pane);
                        guest.pane.Dock = DockStyle.Fill;
                        if (!ReferenceEquals(guest.pane.Parent, guest)) guest.Controls.Add(guest.pane);
                    }
                    // Each window takes back its own title, since the host showed the pair's
                    // title.
                    if (!guest.IsDisposed) guest.Text = guest.PageTitle;
                }
                if (!IsDisposed) Text = PageTitle;
            } catch (Exception x) {
                Native.Log("Split view, back to one: " + x.Message);
            }
        }

        /// <summary>The divide dragged: a new position, for the layout.</summary>
        public void SplitSet(bool guestLeft, double frac) {
            // The divide position and side are stored as given, then clamped and laid out.
            splitGuestLeft = guestLeft;
            splitFrac = ClampFrac(frac);
            SplitLayout();
        }
    }
}
