using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Web.Script.Serialization;

namespace IxdeTec {
    // Safety copies of the plans, each kept with the exact day and minute - so
    // "the version from Tuesday afternoon" actually exists, instead of having to
    // remember a date inside a file name.
    // One copy per plan for ten minutes at a time, so the folder does not fill
    // with copies of every save.
    public static class Versions {
        public const int Every = 10;        // minutes
        // How many unnamed copies one file may keep, and the ceiling over all
        // files together. Named copies are never counted against either.
        public const int DefaultPerFile = 30;
        public const int MinPerFile = 5, MaxPerFile = 200;
        // Stray copies the index no longer names that are left in the folder.
        public const int KeepLoose = 30;
        public static int PerFile {
            get {
                // -1 means the setting has not been read yet. It is read once, and after that only
                // SetPerFile changes it.
                if (perFile < 0) {
                    int n = DefaultPerFile;
                    object v;
                    if (Settings.Load().TryGetValue("versionsKeep", out v) && v != null) {
                        try { n = Convert.ToInt32(v, CultureInfo.InvariantCulture); }
                        catch { n = DefaultPerFile; }
                    }
                    perFile = Clamp(n);
                }
                return perFile;
            }
        }
        public static int Clamp(int n) { return Math.Max(MinPerFile, Math.Min(MaxPerFile, n)); }
        public static int SetPerFile(int n) {
            perFile = Clamp(n); Settings.Set("versionsKeep", perFile); return perFile; }
        /// <summary>
        /// The overall cap is never below 300. With the default 30 per file it is 30 × 10 = 300; at
        /// the maximum of 200 it is 2000.
        /// </summary>
        public static int Overall { get { return Math.Max(300, PerFile * Every); } }

        private static int perFile = -1;
        // Set when the last Load found an index it could not read.
        private static bool indexUnread;
        private static JavaScriptSerializer NewSerializer() {
            return new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
        }
        private static readonly JavaScriptSerializer json = NewSerializer();
        // The files this app has already kept a copy of since it opened. A file's
        // first save of a session is always kept; after that ten quiet minutes
        // still rules.
        private static readonly HashSet<string> keptThisSession =
            new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        // One list of them all, guarded by a named lock so that a second copy of
        // Writer cannot change it at the same moment.
        private static string IndexPath { get { return Path.Combine(Files.SafetyDir, "index.json"); } }
        private delegate T Locked<T>();
        // The list is saved only after the copy is fully written - a crash in the
        // middle must never leave a list that names a file that is not there.
        private static T WithLock<T>(Locked<T> work) {
            // A "Local\\" mutex is shared only by processes in the same logon session.
            using (var m = new Mutex(false, "Local\\IxdeTec.Versions")) {
                bool got = false;
                // After three seconds the work runs anyway without the lock, and only a lock
                // actually held is released.
                try { got = m.WaitOne(3000); }
                catch (AbandonedMutexException) { got = true; }
                try { return work(); }
                finally { if (got) try { m.ReleaseMutex(); } catch { } }
            }
        }
        // One recorded safety copy.
        public class Item {
            public string Id, Path, Label = string.Empty;
            public DateTime At;
            public long Size;
        }
        private static List<Item> Load() {
            var o = new List<Item>();
            indexUnread = false;
            try {
                if (!File.Exists(IndexPath)) return o;
                var root = json.Deserialize<Dictionary<string, object>>(Vault.ReadText(IndexPath));
                object items;
                if (root == null || !root.TryGetValue("items", out items) || !(items is System.Collections.IEnumerable)) return o;
                foreach (var raw in (System.Collections.IEnumerable)items) {
                    var d = raw as Dictionary<string, object>;
                    if (d == null) continue;
                    var it = new Item();
                    it.Id = Msg.S(d, "id"); it.Path = Msg.S(d, "path");
                    DateTime at;
                    // Entries with a missing or unreadable time are dropped from the list.
                    if (!DateTime.TryParseExact(Msg.S(d, "at"), "yyyy-MM-dd'T'HH:mm:ss",
                        CultureInfo.InvariantCulture, DateTimeStyles.None, out at)) continue;
                    it.At = at;
                    long sz; long.TryParse(Msg.S(d, "size"), NumberStyles.Integer, CultureInfo.InvariantCulture, out sz);
                    it.Size = sz;
                    it.Label = Msg.S(d, "label");
                    // Entries whose id would fail ValidId, or that have no source path, are
                    // dropped here, so every id in the list is a plain .docx file name.
                    if (ValidId(it.Id) && it.Path.Length > 0) o.Add(it);
                }
            } catch (Exception e) { indexUnread = true; Native.Log("Versions index not read: " + e.Message); }
            return o;
        }
        private static void Store(List<Item> list) {
            var arr = new List<object>();
            foreach (var it in list) {
                var d = new Dictionary<string, object>();
                d["id"] = it.Id; d["path"] = it.Path; d["at"] = Native.Iso(it.At); d["size"] = it.Size;
                if (!string.IsNullOrEmpty(it.Label)) d["label"] = it.Label;
                arr.Add(d);
            }
            var root = new Dictionary<string, object>();
            root["items"] = arr;
            // Written beside the index and then swapped in, so a reader never sees a half-written
            // list.
            string tmp = IndexPath + ".tmp";
            File.WriteAllBytes(tmp, Vault.TextBytes(json.Serialize(root)));
            if (File.Exists(IndexPath)) File.Replace(tmp, IndexPath, null); else File.Move(tmp, IndexPath);
        }

        // Keeps a file handed to restore from wandering out of our own folder.
        public static bool ValidId(string id) {
            if (string.IsNullOrEmpty(id) || id.Length > 240) return false;
            if (id.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0) return false;
            if (id == "." || id == ".." || string.Equals(id, "index.json", StringComparison.OrdinalIgnoreCase)) return false;
            return id.EndsWith(".docx", StringComparison.OrdinalIgnoreCase);
        }

        // Short, instant, and the same for a given path - eight characters does
        // not need to be random, only consistent, and it must not depend on the
        // runtime (String.GetHashCode has changed between .NET versions before).
        private static string Tag(string path) {
            unchecked {
                // 32-bit FNV-1a offset basis and prime, applied to the lower-cased path so that
                // case changes give the same tag.
                uint h = 2166136261;
                foreach (char c in path.ToLowerInvariant()) { h ^= (uint)c; h *= 16777619; }
                return h.ToString("x8", CultureInfo.InvariantCulture);
            }
        }

        public static void BeforeSave(string path, bool force) {
            try {
                string full = System.IO.Path.GetFullPath(path);
                // A file that does not exist yet has nothing to copy, but it is marked as seen so
                // its next save falls under the ten-minute rule.
                if (!File.Exists(full)) { keptThisSession.Add(full); return; }

                // The test, the copy and the list entry are one act, so two
                // copies of Writer that both save at the same minute cannot both
                // decide the plan is due, one overwriting the other's entry.
                bool first = !keptThisSession.Contains(full);
                byte[] data = null;
                WithLock(delegate() {
                    var list = Load();
                    DateTime last = DateTime.MinValue;
                    foreach (var it in list)
                        if (string.Equals(it.Path, full, StringComparison.OrdinalIgnoreCase)
                            && it.At > last) last = it.At;
                    // The newest copy of this plan decides. For example, a copy at 14:03 blocks
                    // another until 14:13 unless force or first is set.
                    if (!force && !first && (DateTime.Now - last).TotalMinutes < Every) return false;

                    data = Files.ReadAll(full);
                    DateTime now = DateTime.Now;
                    string id = now.ToString("yyyyMMdd-HHmmss", CultureInfo.InvariantCulture)
                              + "-" + Tag(full) + " " + Path.GetFileName(full);
                    if (!id.EndsWith(".docx", StringComparison.OrdinalIgnoreCase)) id += ".docx";
                    // Two copies in the same second of the same plan get distinct names instead of
                    // overwriting each other.
                    string copy = Files.Unique(Files.SafetyDir, id);
                    File.WriteAllBytes(copy, Vault.Lock(data));

                    var it2 = new Item();
                    it2.Id = Path.GetFileName(copy); it2.Path = full; it2.At = now; it2.Size = data.Length;
                    list.Add(it2);
                    Prune(list);
                    Store(list);
                    return true;
                });
                // Reached whether or not a copy was taken, because an early false return from the
                // delegate is not an error.
                keptThisSession.Add(full);
            } catch (Exception e) { Native.Log("Version not kept: " + e.Message); }
        }

        // A copy with its own name, taken at the moment it is asked for from the
        // bytes given. A label is kept apart from the ten-minute cut and is never
        // pruned away.
        public static Item Named(string path, byte[] data, string label) {
            try {
                string full = System.IO.Path.GetFullPath(path);
                label = (label ?? string.Empty).Trim();
                if (label.Length > 120) label = label.Substring(0, 120);
                return WithLock(delegate() {
                    var list = Load();
                    DateTime now = DateTime.Now;
                    string id = now.ToString("yyyyMMdd-HHmmss", CultureInfo.InvariantCulture)
                              + "-" + Tag(full) + " " + Path.GetFileName(full);
                    if (!id.EndsWith(".docx", StringComparison.OrdinalIgnoreCase)) id += ".docx";
                    string copy = Files.Unique(Files.SafetyDir, id);
                    File.WriteAllBytes(copy, Vault.Lock(data));
                    var it = new Item();
                    it.Id = Path.GetFileName(copy); it.Path = full; it.At = now; it.Size = data.Length; it.Label = label;
                    list.Add(it);
                    Prune(list);
                    Store(list);
                    return it;
                });
            } catch (Exception e) { Native.Log("Named version not kept: " + e.Message); return null; }
        }
        public static Dictionary<string, object> Describe(Item it) {
            var o = new Dictionary<string, object>();
            o["id"] = it.Id; o["at"] = Native.Iso(it.At); o["size"] = it.Size;
            o["label"] = it.Label ?? string.Empty;
            return o;
        }

        // Running it on its own drops rows pointing at files that no longer exist
        // and trims the copies to the current limits.
        public static void PruneNow() {
            try {
                WithLock(delegate() { var list = Load(); Prune(list); Store(list); return true; });
            } catch (Exception e) { Native.Log("Versions prune: " + e.Message); }
        }

        private static void Prune(List<Item> list) {
            // An index that could not be read is neither trimmed against nor rewritten.
            if (indexUnread) throw new IOException("Versions index not read; left as it is.");
            // Entries whose file someone already deleted are dropped, not counted.
            list.RemoveAll(delegate(Item it) { return !File.Exists(Path.Combine(Files.SafetyDir, it.Id)); });
            // Newest first, so the per-file and overall limits keep the most recent copies and
            // delete the oldest.
            list.Sort(delegate(Item a, Item b) { return b.At.CompareTo(a.At); });
            // Called only from inside WithLock.
            var per = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            var kept = new List<Item>();
            int loose = 0;
            foreach (var it in list) {
                if (!string.IsNullOrEmpty(it.Label)) { kept.Add(it); continue; }   // a named copy stays
                int n; per.TryGetValue(it.Path, out n);
                // Named copies are skipped above, so they count toward neither limit.
                if (n >= PerFile || loose >= Overall) { Delete(it.Id); continue; }
                per[it.Path] = n + 1; loose++; kept.Add(it);
            }
            list.Clear(); list.AddRange(kept);
            // Files left behind by a copy that was interrupted between being
            // written and being recorded - without this they survive forever,
            // invisible to anyone. Only the newest few of them are left.
            try {
                var wanted = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                foreach (var it in list) wanted.Add(it.Id);
                var orphans = new List<string>();
                foreach (string f in Directory.GetFiles(Files.SafetyDir, "*.docx"))
                    if (!wanted.Contains(Path.GetFileName(f))) orphans.Add(f);
                // Names begin with yyyyMMdd-HHmmss, so in ordinal order the oldest come first and
                // only the last 30 survive.
                orphans.Sort(StringComparer.Ordinal);
                for (int i = 0; i < orphans.Count - Versions.KeepLoose; i++)
                    try { File.Delete(orphans[i]); } catch { }
            } catch (Exception e) { Native.Log("Safety copies tidy: " + e.Message); }
        }
        private static void Delete(string id) { try { File.Delete(Path.Combine(Files.SafetyDir, id)); } catch { } }

        // Every kept version of one plan, newest first.
        public static List<object> For(string path) {
            var items = new List<object>();
            string full;
            try { full = Path.GetFullPath(path); } catch { return items; }
            List<Item> list = WithLock(delegate() { return Load(); });
            list.Sort(delegate(Item a, Item b) { return b.At.CompareTo(a.At); });
            foreach (var it in list) {
                if (!string.Equals(it.Path, full, StringComparison.OrdinalIgnoreCase)) continue;
                // One whose file has gone missing is never offered.
                if (!File.Exists(Path.Combine(Files.SafetyDir, it.Id))) continue;
                items.Add(Describe(it));
            }
            return items;
        }
        // Refused unless the id is one of ours AND, when a path is given, belongs
        // to the path being restored - otherwise a restore could load any copy
        // into any plan.
        public static Item Find(string id, string path) {
            // Checking the id first means a path with separators or "..", or the index name
            // itself, never reaches the lookup.
            if (!ValidId(id)) return null;
            List<Item> list = WithLock(delegate() { return Load(); });
            foreach (var it in list) {
                if (!string.Equals(it.Id, id, StringComparison.OrdinalIgnoreCase)) continue;
                if (!string.IsNullOrEmpty(path)) {
                    string full;
                    try { full = Path.GetFullPath(path); } catch { return null; }
                    // A matching id recorded for a different plan gives null rather than a later
                    // entry.
                    if (!string.Equals(it.Path, full, StringComparison.OrdinalIgnoreCase)) return null;
                }
                // A listed copy whose file is gone is treated as not found.
                return File.Exists(Path.Combine(Files.SafetyDir, it.Id)) ? it : null;
            }
            return null;
        }
        public static byte[] Read(Item it) {
            return Vault.Unlock(Files.ReadAll(Path.Combine(Files.SafetyDir, it.Id)));
        }

        // Locks every safety copy, and the index, that is still in plain form;
        // returns how many were locked.
        public static int LockPlainFiles() {
            try {
                return WithLock(delegate() {
                    int n = 0;
                    foreach (string f in Directory.GetFiles(Files.SafetyDir, "*.docx"))
                        if (Vault.LockFile(f)) n++;
                    if (Vault.LockFile(IndexPath)) n++;
                    return n;
                });
            } catch (Exception e) { Native.Log("Versions not locked: " + e.Message); return 0; }
        }
    }
}
