using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;
using System.Windows.Forms;

namespace IxdeTec {

// =================================================================
// Updates
//
//   valtatra.com/downloads/writer.json is the whole of it:
//
//     {"version":"0.6.1","url":"https://valtatra.com/downloads/IxdeTec-Setup-0.6.1.exe",
//      "sha256":"…","size":9241632,"date":"2025-12-15",
//      "releases":[{"version":"0.6.1","date":"2025-12-15","notes":["Recent documents open by default."]}]}
//
//   A new version is downloaded in the background and every open tab is
//   told about it. It is installed only when asked for.
//
// SECURITY
//
//   The installer is only as trustworthy as the address stored in
//   writer.json. Every link Writer will act on is therefore checked:
//
//     * it must be https:// to valtatra.com or one of its subdomains, on the
//       default port, so a changed manifest cannot send anyone elsewhere;
//     * it must carry a 64 character sha256, and the downloaded file must
//       hash to that value before it is run, or it is deleted;
//     * the installer is written to a temporary folder, and anything else
//       left there is removed when a tab attaches.
//
//   None of this stops a valtatra.com account that is itself compromised.
//   That would need the installer to be signed as well.
// =================================================================

public static class Updater {

    // --- State, shown by the tab and by Settings --------------------
    // none | checking | available | downloading | ready | error
    public static string State = "none";            // A rollback also runs through "available"; BackTo holds that version.
    public static string BackTo = "";
    public static string Latest = "";
    public static string Error = "";
    public static string Url    = "";
    public static string Sha    = "";
    public static long   Size   = 0;
    public static string Date   = "";
    public static int    Progress = 0;              // 0-100 while downloading
    public static DateTime Checked = DateTime.MinValue;
    public static List<Object> Notes = new List<Object>();

    // Where downloads are kept. Under the user's own temporary folder, never
    // next to Writer.exe, which lives in Program Files.
    public static string Folder { get { return Path.Combine(Path.GetTempPath(), "IxdeTec update"); } }
    static string FileFor(string version) { return Path.Combine(Folder, "IxdeTec-Setup-" + version + ".exe"); }

    const string AllowedHost = "valtatra.com";

    public const string StableUrl = "https://valtatra.com/downloads/writer.json";
    public const string BetaUrl   = "https://valtatra.com/downloads/writer-beta.json";
    public const string CloseEventName = "Local\\IxdeTec.CloseForUpdate";

    // --- Stable or beta release channel -----------------------------
    // Stored in the ordinary settings file.
    public static bool Beta { get { return SettingsBool("updateBeta", false); } }
    public static string ManifestUrl { get { return Beta ? BetaUrl : StableUrl; } }

    static bool Newer() {
        // After a rollback, every installer on the channel that is not the
        // version being gone back from is on offer - including a later
        // release, which is the way forward again. Comparing versions here
        // would refuse exactly that.
        if (BackTo.Length > 0) return Latest.Length > 0 && Latest != App.Ver;
        // Compare puts an unparsable Latest below everything, so a bad manifest is never newer.
        return Compare(Latest, App.Ver) > 0;
    }

    // --- Talking to open tabs --------------------------------------
    // Every open tab hears what Writer does about its updates. One tab that
    // fails must not silence the others, so each is tried on its own.
    // `except` is skipped: it has already been answered directly.
    static readonly List<System.Collections.Generic.KeyValuePair<object, Action<Dictionary<string, object>>>>
        posts = new List<System.Collections.Generic.KeyValuePair<object, Action<Dictionary<string, object>>>>();

    static void Broadcast(Dictionary<string, object> m, Action<Dictionary<string, object>> except) {
        // The list is copied so that a tab which attaches or detaches inside its callback cannot
        // break the loop.
        foreach (System.Collections.Generic.KeyValuePair<object, Action<Dictionary<string, object>>> w in posts.ToArray()) {
            // The tab that asked was already answered directly. The cast makes this compare
            // delegates by target and method, not by reference.
            if (except != null && (Delegate)w.Value == (Delegate)except) continue;
            try { w.Value(m); }
            catch (Exception ex) { Native.Log("Updater: a tab could not be told: " + ex.Message); }
        }
    }

    // A tab calls this when it closes.
    public static void Detach(object owner) {
        posts.RemoveAll(delegate(System.Collections.Generic.KeyValuePair<object, Action<Dictionary<string, object>>> p) {
            return p.Key == owner;
        });
    }

    public static bool Auto { get { return SettingsBool("autoUpdate", true); } }

    // A settings value may hold anything, and the callers want a boolean:
    // a null, a number or a word where one belongs falls back.
    static bool SettingsBool(string key, bool fallback) {
        object o;
        Dictionary<string, object> d = Settings.Load();
        // Only a real JSON boolean is read. "true" as a string or 1 as a number falls back.
        return d.TryGetValue(key, out o) && o is bool ? (bool)o : fallback;
    }

    public static void Attach(object owner, Action<Dictionary<string, object>> send) {
        // The context of the last attaching thread is the one all later UI callbacks go to.
        ui = SynchronizationContext.Current;
        // Attaching the same owner again replaces its callback, so each owner is told once.
        posts.RemoveAll(delegate(System.Collections.Generic.KeyValuePair<object, Action<Dictionary<string, object>>> p) {
            return p.Key == owner;
        });
        posts.Add(new System.Collections.Generic.KeyValuePair<object, Action<Dictionary<string, object>>>(owner, send));

        DateTime saved;
        if (DateTime.TryParse(Settings.Str("updateChecked", ""), CultureInfo.InvariantCulture,
                              DateTimeStyles.RoundtripKind, out saved)) Checked = saved;

        // If the last check found a version, and that exact installer is
        // still on disk, it is not downloaded again.
        string kept = Settings.Str("updateManifest", "");
        // Parse refills Latest, Url and Sha from the stored manifest as a side effect. The
        // installer is only considered when that copy parses and is newer than the running
        // version.
        if (kept.Length > 0 && Parse(kept) == null && Compare(Latest, App.Ver) > 0) {
            State = "available";
            string f = FileFor(Latest);
            // An empty string from Sha256File never equals a 64 character Sha, so a file that
            // cannot be read is not taken as ready.
            if (File.Exists(f) && Sha256File(f) == Sha) { downloaded = f; State = "ready"; Progress = 100; }
        }
        // Tidy runs after downloaded is set, so a reusable installer survives the cleanup.
        Tidy();
    }

    public static void MaybeCheck() {
        // A ready download is announced again to the new tab, even with automatic updates off.
        if (State == "ready") { SendReady(); return; }   // The tab just opened
        if (!Auto) return;
        // A version found earlier but not yet downloaded is fetched without checking again.
        if (State == "available") { Download(); return; }
        // At least two hours between automatic checks.
        if (Checked != DateTime.MinValue
            && (DateTime.Now - Checked).TotalHours < 2) return;
        Check(true, null);
    }

    // --- Reporting back to the tabs ---------------------------------
    static SynchronizationContext ui;

    // Everything that changes the UI goes through here, so its callback
    // runs on the thread that attached. Without a context it runs where it is.
    static void OnUi(Action a) {
        SendOrPostCallback cb = delegate { try { a(); } catch (Exception ex) { Native.Log("Updater: " + ex.Message); } };
        // When there is no context, for example before any tab attached, the callback runs on the
        // calling thread, which may be a worker.
        if (ui != null) ui.Post(cb, null);   // Post, never Send: the tab closing must not deadlock us
        else cb(null);
    }

    // One answer to "where are you with the updates", built in one place so
    // the tab and Settings can never be told different numbers for it. A
    // chosen rollback is reported through the same answer, with BackTo set.
    public static System.Collections.Generic.Dictionary<string, object> StateMessage(object id) {
        // When no version is known yet, the running version is reported so the field is never
        // empty.
        var m = Msg.Of("updateState", "state", State, "version", Latest.Length > 0 ? Latest : App.Ver,
                                                        "current", App.Ver, "notes", Notes,
                                                        "progress", Progress, "message", Error,
                                                        "checked", Checked == DateTime.MinValue ? "" : Native.Iso(Checked),
                                                        "autoUpdate", Auto, "beta", Beta, "backTo", BackTo);
        if (id != null) m["id"] = id;
        return m;
    }

    static void Changed(object id) { Changed(id, null); }

    // `reply` is how a tab learns the answer to what it asked: it gets the
    // answer with its id, and the other tabs get the news without one.
    static void Changed(object id, Action<Dictionary<string, object>> reply) {
        if (id != null && reply != null) {
            try { reply(StateMessage(id)); } catch (Exception ex) { Native.Log("Updater: " + ex.Message); }
            // The others get the same state without the id, so they do not treat it as their own
            // answer.
            Broadcast(StateMessage(null), reply);     // the rest
        } else {
            Broadcast(StateMessage(id), null);        // An update, not a question: everyone hears
        }
    }

    static bool readySent;

    static void SendReady() {
        if (State != "ready" || posts.Count == 0) return;
        // readySent is set whether or not any tab's callback succeeded.
        readySent = true;
        Broadcast(Msg.Of("updateReady", "version", Latest, "current", App.Ver, "notes", Notes), null);
    }

    // Sent again if the window reopens while the download is waiting.
    public static void ResendReady() { if (State == "ready") SendReady(); }

    static void Tls() {
        // .NET Framework 4.5 does not turn TLS 1.2 on by default. Without
        // this the update checks could fail before they start.
        try { ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12; } catch { }
    }

    // A WebClient with a timeout. Without one, a request that connects and
    // then stops answering would leave the State stuck at "checking" until
    // Writer is closed.
    sealed class TimedClient : WebClient {
        public int Timeout = 15000;
        protected override WebRequest GetWebRequest(Uri address) {
            WebRequest r = base.GetWebRequest(address);
            // Timeout covers the synchronous DownloadString calls used here, in milliseconds.
            if (r != null) r.Timeout = Timeout;
            return r;
        }
    }

    static TimedClient Client() {
        Tls();
        TimedClient c = new TimedClient();
        c.Headers[HttpRequestHeader.UserAgent] = "IxdeTec/" + App.Ver + " (Windows)";
        c.Headers[HttpRequestHeader.CacheControl] = "no-cache";
        c.Encoding = Encoding.UTF8;
        return c;
    }

    // 1 when a is newer, -1 when b is, 0 when they are the same. A version
    // with more than four parts, or whose first three parts are not numbers,
    // is rejected rather than guessed at, so a mangled manifest cannot sort
    // above a real release.
    public static int Compare(string a, string b) {
        Version va, vb;
        // An invalid a loses even when b is also invalid, so Compare(bad, bad) is -1.
        if (!TryVersion(a, out va)) return -1;
        if (!TryVersion(b, out vb)) return 1;
        return va.CompareTo(vb);
    }

    static bool TryVersion(string s, out Version v) {
        v = null;
        if (string.IsNullOrEmpty(s)) return false;
        string[] parts = s.Trim().Split('.');
        // A fourth part is allowed but never read or checked. Only the first three count.
        if (parts.Length > 4) return false;
        int[] n = new int[3];
        // Missing parts count as 0, so "0.6" equals "0.6.0", and "0.6.1" is newer than "0.6".
        for (int i = 0; i < 3 && i < parts.Length; i++) {
            // NumberStyles.None refuses signs, spaces and separators, so "-1" and " 6" fail.
            if (!int.TryParse(parts[i], NumberStyles.None, CultureInfo.InvariantCulture, out n[i])) return false;
        }
        v = new Version(n[0], n[1], n[2]);
        return true;
    }

    // --- The address check ------------------------------------------
    public static bool SafeUrl(string url) {
        Uri u;
        if (!Uri.TryCreate(url, UriKind.Absolute, out u)) return false;
        if (u.Scheme != Uri.UriSchemeHttps) return false;
        // Only 443 is accepted for https.
        if (!u.IsDefaultPort) return false;              // No :8080 here
        string h = u.Host.ToLowerInvariant();
        // The leading dot stops a host like "evil" + AllowedHost from matching.
        return h == AllowedHost || h.EndsWith("." + AllowedHost);
    }

    public static string Parse(string json) {
        Dictionary<string, object> m;
        try { m = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(json); }
        catch { return "The update information could not be read."; }
        if (m == null || !m.ContainsKey("version")) return "The update information could not be read.";

        Latest = Convert.ToString(m["version"], CultureInfo.InvariantCulture);
        Url    = m.ContainsKey("url")    ? Convert.ToString(m["url"], CultureInfo.InvariantCulture)    : "";
        // Lower-cased because Kv.Hex output is compared with plain string equality.
        Sha    = m.ContainsKey("sha256") ? Convert.ToString(m["sha256"], CultureInfo.InvariantCulture).Trim().ToLowerInvariant() : "";
        Date   = m.ContainsKey("date")   ? Convert.ToString(m["date"], CultureInfo.InvariantCulture)   : "";
        Size   = 0;
        // A size that is not a number leaves Size at 0, and progress then falls back to
        // Content-Length.
        try { if (m.ContainsKey("size")) Size = Convert.ToInt64(m["size"], CultureInfo.InvariantCulture); } catch { }
        Notes  = ReleasesBetween(m, App.Ver, null);

        // Address and checksum are only demanded when there is something to install, so an older
        // or equal manifest is not an error.
        if (!Newer()) return null;                       // Nothing to offer

        if (!SafeUrl(Url)) return "The download address is not on valtatra.com.";
        if (Sha.Length != 64) return "The update has no checksum, so Writer will not install it.";
        return null;
    }

    // The releases between two versions, oldest first. Anything in the
    // manifest that is not a version is ignored.
    public static List<Object> ReleasesBetween(Dictionary<string, object> m, string after, string upTo) {
        List<Object> @out = new List<Object>();
        object rel;
        // A string is IEnumerable too, so it is excluded explicitly.
        if (m != null && m.TryGetValue("releases", out rel) && rel is System.Collections.IEnumerable && !(rel is string)) {
            foreach (object it in (System.Collections.IEnumerable)rel) {
                Dictionary<string, object> r = it as Dictionary<string, object>;
                if (r == null || !r.ContainsKey("version")) continue;
                string v = Convert.ToString(r["version"], CultureInfo.InvariantCulture);
                // A release whose version does not parse is skipped, because Compare puts it below
                // any version.
                if (Compare(v, after) <= 0) continue;          // Already had it
                if (upTo != null && Compare(v, upTo) > 0) continue;
                @out.Add(r);
            }
        }
        return @out;
    }

    // --- From the copy already on disk ------------------------------
    // The settings file keeps the manifest that was fetched, so the notes
    // since the version you came from need no second request.
    public static List<Object> NotesSince(string from) {
        try {
            string json = Settings.Str("updateManifest", "");
            if (json.Length == 0) return new List<Object>();
            Dictionary<string, object> m = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(json);
            // Only releases after the old version and up to the running one, both ends by Compare.
            return ReleasesBetween(m, from, App.Ver);
        } catch { return new List<Object>(); }
    }

    // --- Checking ---------------------------------------------------
    public static void Check(bool quiet, object id) { Check(quiet, id, null); }

    public static void Check(bool quiet, object id, Action<Dictionary<string, object>> reply) {
        // "ready" is included so a check cannot discard an installer that has already been
        // verified.
        if (State == "checking" || State == "downloading" || State == "ready") {
            Changed(id, reply);                          // Already busy: the asker is told where things stand
            return;
        }
        // A quiet check that fails keeps an earlier "available" offer instead of losing it.
        string before = State;
        State = "checking";
        Error = "";
        if (!quiet) Changed(null);

        Thread t = new Thread(delegate() {
            string json = null, err = null;
            bool noneYet = false;
            try {
                // The version in the query string varies the address per release, on top of the
                // no-cache header.
                using (TimedClient c = Client()) json = c.DownloadString(ManifestUrl + "?v=" + App.Ver);
            } catch (WebException wx) {
                // No manifest on the server: nothing has been released yet.
                HttpWebResponse resp = wx.Response as HttpWebResponse;
                // A 404 is not an error: the running version counts as latest.
                if (resp != null && resp.StatusCode == HttpStatusCode.NotFound) noneYet = true;
                else { err = "Writer could not reach valtatra.com. Check the internet connection and try again."; Native.Log("Update check: " + wx.Message); }
            } catch (Exception ex) {
                err = "Writer could not reach valtatra.com. Check the internet connection and try again.";
                Native.Log("Update check: " + ex.Message);
            }

            OnUi(delegate {
                if (err == null && !noneYet) {
                    err = Parse(json);
                    // The manifest is stored only when it parsed and, if newer, passed the address
                    // and hash rules. Attach relies on this.
                    if (err == null) Settings.Set("updateManifest", json);
                }
                if (noneYet) { Latest = App.Ver; Notes = new List<Object>(); }
                Checked = DateTime.Now;
                Settings.Set("updateChecked", Checked.ToString("o", CultureInfo.InvariantCulture));

                if (err != null) {
                    Native.Log("Update check: " + err);
                    // A quiet failure shows no error. Only a check the user asked for ends in
                    // "error".
                    State = quiet ? (before == "available" ? before : "none") : "error";
                    Error = quiet ? "" : err;
                } else if (Newer()) {
                    State = "available";
                } else {
                    State = "none";
                }
                Changed(id, reply);
                // A check the user asked for downloads even with automatic updates off.
                if (State == "available" && (!quiet || Auto)) Download();
            });
        });
        t.IsBackground = true;
        t.Name = "Writer update check";
        t.Start();
    }

    // --- Going back to an earlier version ---------------------------
    // Going back uses the very same download and the very same checks as
    // going forward.

    // `which` is "previous" for the release before the latest one; anything
    // else takes the latest release itself.
    public static void GoBack(string which, object id) { GoBack(which, id, null); }

    public static void GoBack(string which, object id, Action<Dictionary<string, object>> reply) {
        // Unlike Check, a rollback may replace an installer that is "ready".
        if (State == "checking" || State == "downloading") {
            Changed(id, reply);                          // Already busy: the asker is told where things stand
            return;
        }
        State = "checking";
        Error = "";
        Changed(null);

        Thread t = new Thread(delegate() {
            string json = null, err = null;
            try {
                using (TimedClient c = Client()) json = c.DownloadString("https://valtatra.com/downloads/writer.json?v=" + App.Ver + "&back=1");
            } catch (Exception ex) {
                err = "Writer could not reach valtatra.com. Check the internet connection and try again.";
                Native.Log("Going back: " + ex.Message);
            }

            OnUi(delegate {
                if (err == null) {
                    try {
                        Dictionary<string, object> m = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(json);
                        if (which == "previous") {
                            object p;
                            // The "previous" entry must be a JSON object. Anything else means
                            // there is nothing to go back to.
                            if (m == null || !m.TryGetValue("previous", out p) || !(p is Dictionary<string, object>)) {
                                err = "valtatra.com has no earlier version to go back to.";
                            } else m = (Dictionary<string, object>)p;
                        }
                        if (err == null) {
                            Latest = Convert.ToString(m["version"], CultureInfo.InvariantCulture);
                            Url    = m.ContainsKey("url")    ? Convert.ToString(m["url"], CultureInfo.InvariantCulture)    : "";
                            Sha    = m.ContainsKey("sha256") ? Convert.ToString(m["sha256"], CultureInfo.InvariantCulture).Trim().ToLowerInvariant() : "";
                            Size   = 0;
                            try { if (m.ContainsKey("size")) Size = Convert.ToInt64(m["size"], CultureInfo.InvariantCulture); } catch { }
                            Notes  = new List<Object>();

                            // A rollback is refused when it would install the running version
                            // again.
                            if (Latest == App.Ver) err = "You already have Writer " + Latest + ".";
                            else if (!SafeUrl(Url) || Sha.Length != 64)
                                err = "That version cannot be checked, so Writer will not install it.";
                        }
                    } catch { err = "The update information could not be read."; }
                }

                if (err != null) {
                    // Clearing BackTo means Newer goes back to comparing versions after a failed
                    // rollback.
                    BackTo = "";
                    State = "error";
                    Error = err;
                    Changed(id, reply);
                    return;
                }

                // Setting BackTo before Download lets Newer accept an older version.
                BackTo = Latest;                        // Offered through the normal path
                State = "available";
                Native.Log("Going back to " + Latest + " offered.");
                Changed(id, reply);
                // Downloaded at once, as any other update is.
                Download();
            });
        });
        // Background threads do not keep the process alive when the last window closes.
        t.IsBackground = true;
        t.Name = "Writer going back";
        t.Start();
    }

    // --- Downloading ------------------------------------------------
    public static void Download() {
        if (State != "available" && State != "error") return;
        // A download needs an allowed address, a 64 character hash and a version still on offer.
        // If any is missing the state drops to "none" rather than "error".
        if (!SafeUrl(Url) || Sha.Length != 64 || !Newer()) {     // FAIL CLOSED: nothing to offer is nothing
            State = "none"; Changed(null); return;
        }

        // A file from an earlier attempt that already hashes right is reused
        // rather than downloading again.
        string file = FileFor(Latest);
        // A file already under this name is trusted only if it hashes to the current Sha.
        if (File.Exists(file) && Sha256File(file) == Sha) { Ready(file); return; }

        State = "downloading";
        Progress = 0;
        Error = "";
        Changed(null);

        // These are copied because Check or GoBack can replace Url, Sha and Latest on the UI
        // thread while this thread runs.
        string url = Url, sha = Sha, version = Latest;          // Snapshot; Check() could change Latest mid-download
        long expected = Size;

        Thread t = new Thread(delegate() {
            // A random suffix keeps two downloads of the same version from writing to one .part
            // file. The file only takes the installer's own name after its hash has matched.
            string part = file + "." + Guid.NewGuid().ToString("N").Substring(0, 8) + ".part";
            try {
                Directory.CreateDirectory(Folder);
                Tls();
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
                req.UserAgent = "IxdeTec/" + App.Ver + " (Windows)";
                req.Timeout = 30000;
                req.ReadWriteTimeout = 30000;

                using (WebResponse resp = req.GetResponse())
                using (Stream s = resp.GetResponseStream())
                using (FileStream f = new FileStream(part, FileMode.Create, FileAccess.Write, FileShare.None)) {
                    long total = resp.ContentLength > 0 ? resp.ContentLength : expected;
                    byte[] buf = new byte[65536];
                    long got = 0;
                    int last = 0;
                    int read;
                    while ((read = s.Read(buf, 0, buf.Length)) > 0) {
                        f.Write(buf, 0, read);
                        got += read;
                        // Any download past 200 MB is abandoned, whatever size the server or
                        // manifest claims.
                        if (got > 200L * 1024 * 1024) throw new IOException("The download is far larger than expected.");
                        // Held at 99 until the hash has been checked and Ready sets 100. With no
                        // Content-Length and no manifest size, the total is 0 and progress stays
                        // at 0.
                        int pct = total > 0 ? (int)Math.Min(99, got * 100 / total) : 0;
                        // A report goes out only when the percentage crosses into a new band of
                        // five, so 4 to 5 reports and 5 to 9 does not. On a 9241632 byte
                        // installer, 4620816 bytes read gives 50.
                        if (pct / 5 != last / 5) {                       // A report every 5%
                            last = pct;
                            int p = pct;
                            OnUi(delegate { if (State == "downloading") { Progress = p; Changed(null); } });
                        }
                    }
                }

                string hash = Sha256File(part);
                if (hash != sha) {
                    try { File.Delete(part); } catch { }
                    OnUi(delegate { Fail("The download did not match what valtatra.com expected, so it was deleted.", new Exception("sha256 " + hash + " expected " + sha)); });
                    return;
                }
                // Only now under the name the rest of the code trusts
                try { if (File.Exists(file)) File.Delete(file); } catch { }
                // If the old file could not be deleted, the new part is discarded and the existing
                // file keeps the name.
                if (!File.Exists(file)) File.Move(part, file);
                else { try { File.Delete(part); } catch { } }

                // If a later check has moved Latest to another version, this finished file is not
                // announced as ready.
                OnUi(delegate { if (Latest == version) Ready(file); });
            } catch (Exception ex) {
                try { if (File.Exists(part)) File.Delete(part); } catch { }
                OnUi(delegate { Fail("The download stopped. Check the internet connection and try again.", ex); });
            }
        });
        t.IsBackground = true;
        t.Name = "Writer update download";
        t.Start();
    }

    static void Ready(string file) {
        downloaded = file;
        State = "ready";
        Progress = 100;
        Error = "";
        Changed(null);
        SendReady();
    }

    static void Fail(string message, Exception ex) {
        State = "error";
        Error = message;
        if (ex != null) Native.Log("Update: " + ex.Message);
        Changed(null);
    }

    public static string Sha256File(string file) {
        try {
            using (FileStream f = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read))
            using (SHA256 h = SHA256.Create()) {
                return Kv.Hex(h.ComputeHash(f));
            }
        } catch { return ""; }
    }

    // Anything in the download folder that is not the installer about to be
    // used is removed, so nothing already downloaded is left for anyone to
    // swap later.
    static string downloaded = null;
    static void Tidy() {
        try {
            if (!Directory.Exists(Folder)) return;
            foreach (string f in Directory.GetFiles(Folder)) {
                // Paths are compared ignoring case, as Windows does.
                if (downloaded == null || !string.Equals(f, downloaded, StringComparison.OrdinalIgnoreCase))
                    try { File.Delete(f); } catch { }
            }
        } catch { }
    }

    // --- Installing: only when asked for, never quietly underneath ---
    // Callers decide when; this never decides for them.
    public static string Install() {
        // A "ready" state whose file is missing or vanished turns back into "available" so the next
        // step can download it again; any other state stays as it is.
        if (State != "ready" || downloaded == null || !File.Exists(downloaded)) {
            if (State == "ready") State = "available";
            Changed(null);
            return "The update is not ready yet.";
        }
        // Re-check at the moment of use: nothing may have changed since.
        if (Sha256File(downloaded) != Sha) {
            try { File.Delete(downloaded); } catch { }
            downloaded = null;
            Fail("The downloaded update was changed on this computer, so it was deleted. Writer will download it again.", null);
            return Error;
        }
        // Written before the installer starts, so the new Writer knows the
        // version it came from.
        Settings.Set("updatedFrom", App.Ver);
        try {
            // UpdateHelper is tried first. "/S" is passed only when it returns false.
            if (!UpdateHelper.Start(downloaded, Latest))
                Process.Start(new ProcessStartInfo(downloaded, "/S") { UseShellExecute = true, WorkingDirectory = Folder });
            Native.Log("Update to " + Latest + " started.");
            // null is success, and the caller closes the window. A string is the error to show.
            return null;          // Success: close the window now
        } catch (Exception ex) {
            // UAC declined, or the start failed: the old window stays open.
            Fail("Windows did not let the installer start.", ex);
            return Error;
        }
    }
}

// =================================================================
// Documents to open when Writer is installed again
//
// The paths that were open when the install started are kept in the
// settings, and the new Writer takes them once, if they are recent.
// =================================================================

public static class Reopen {
    public static void Add(string path) {
        if (string.IsNullOrEmpty(path)) return;
        Settings.Update(delegate(Dictionary<string, object> d) {
            List<string> l = new List<string>();
            object o;
            // Existing entries that are not non-empty strings are dropped when the list is written
            // back.
            if (d.TryGetValue("updateReopen", out o) && o is System.Collections.IEnumerable && !(o is string))
                foreach (object x in (System.Collections.IEnumerable)o) { string s = x as string; if (!string.IsNullOrEmpty(s)) l.Add(s); }
            // Duplicates are found ignoring case, so one document is listed once.
            if (!l.Exists(delegate(string p) { return string.Equals(p, path, StringComparison.OrdinalIgnoreCase); }))
                l.Add(path);
            d["updateReopen"] = l;
            // Every Add restarts the 15 minute window that Take checks.
            d["updateReopenAt"] = DateTime.Now.ToString("o", CultureInfo.InvariantCulture);
        });
    }

    // Taken once and removed, so one install opens its drafts once.
    public static List<string> Take() {
        List<string> @out = new List<string>();
        Settings.Update(delegate(Dictionary<string, object> d) {
            object o, t;
            DateTime at;
            bool recent = d.TryGetValue("updateReopenAt", out t) && t is string
                          && DateTime.TryParse((string)t, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out at)
                          && Math.Abs((DateTime.Now - at).TotalMinutes) < 15;
            if (recent && d.TryGetValue("updateReopen", out o) && o is System.Collections.IEnumerable && !(o is string))
                foreach (object x in (System.Collections.IEnumerable)o) {
                    string s = x as string;
                    // Only existing .docx files are returned. Other entries are dropped along with
                    // the list.
                    if (!string.IsNullOrEmpty(s) && s.EndsWith(".docx", StringComparison.OrdinalIgnoreCase) && File.Exists(s)) @out.Add(s);
                }
            // Removed even when stale or empty, so a later start never reopens them.
            d.Remove("updateReopen");
            d.Remove("updateReopenAt");
        });
        return @out;
    }

    public static void StartWindow(string path) {
        try {
            // A quote would end the argument and let the rest be read as more of the command.
            if (path != null && path.IndexOf('"') >= 0) { Native.Log("Reopen after update: the path was refused."); return; }
            string script = Path.Combine(App.Dir, "Writer.ps1");
            string exe = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "conhost.exe");
            Process.Start(new ProcessStartInfo(exe, "--headless powershell.exe -NoProfile -ExecutionPolicy Bypass -File \"" + script + "\" \"" + path + "\"") {
                UseShellExecute = false, CreateNoWindow = true
            });
        } catch (Exception ex) { Native.Log("Reopen after update: " + ex.Message); }
    }

}

} // namespace IxdeTec
