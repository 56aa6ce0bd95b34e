using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Web.Script.Serialization;

namespace IxdeTec
{
    // The small store behind the Desk, kept in desk.json beside the other data.
    public static class DeskStore
    {
        static readonly JavaScriptSerializer json = NewJson();
        static readonly object gate = new object();
        static Dictionary<string, object> mem;

        static JavaScriptSerializer NewJson()
        {
            return new JavaScriptSerializer() { MaxJsonLength = int.MaxValue };
        }
        static string FilePath
        {
            get { return Path.Combine(Native.DataDir, "desk.json"); }
        }

        public static Dictionary<string, object> Load()
        {
            lock (gate)
            {
                // The first load is cached for the life of the process; later calls return the
                // same dictionary.
                if (mem != null) { return mem; }
                Dictionary<string, object> d = null;
                try
                {
                    if (File.Exists(FilePath))
                    {
                        d = json.Deserialize<Dictionary<string, object>>(Vault.ReadText(FilePath));
                    }
                }
                catch (Exception ex)
                {
                    Native.Log("Desk record not read: " + ex.Message);
                }
                if (d == null) { d = new Dictionary<string, object>(); }
                // "files" and "marks" are always present as dictionaries after load, so Sub can
                // cast them without checks.
                if (!(Msg.O(d, "files") is Dictionary<string, object>)) { d["files"] = new Dictionary<string, object>(); }
                if (!(Msg.O(d, "marks") is Dictionary<string, object>)) { d["marks"] = new Dictionary<string, object>(); }
                mem = d;
                return d;
            }
        }

        // The records by name.
        public static Dictionary<string, object> Sub(string name)
        {
            // Sub throws for any name other than "files" and "marks" unless that record was loaded
            // from the file.
            return (Dictionary<string, object>)Load()[name];
        }

        // Refresh only the mark records from disk, leaving every other loaded
        // record untouched, so a save does not write away marks another process
        // stored since this one loaded them.
        public static void ReloadMarks()
        {
            lock (gate)
            {
                try
                {
                    if (!File.Exists(FilePath) || mem == null) { return; }
                    Dictionary<string, object> d = json.Deserialize<Dictionary<string, object>>(Vault.ReadText(FilePath));
                    Dictionary<string, object> m = Msg.O(d, "marks") as Dictionary<string, object>;
                    // A file without a valid marks record leaves the loaded marks as they are.
                    if (m != null) { mem["marks"] = m; }
                }
                catch { }
            }
        }

        // One document's record in a store (keyed by its full path in lower case) changed under the
        // lock, marks first read fresh from disk; a null result removes it.
        public static void Update(string sub, string path, Func<Dictionary<string, object>, Dictionary<string, object>> change)
        {
            lock (gate)
            {
                Load();
                ReloadMarks();
                Dictionary<string, object> d = Sub(sub);
                string full = Path.GetFullPath(path);
                string key = full.ToLowerInvariant();
                Dictionary<string, object> now = change(Msg.O(d, key) as Dictionary<string, object>);
                if (now == null) d.Remove(key);
                else { now["path"] = full; d[key] = now; }
                Save();
            }
        }

        public static void Save()
        {
            lock (gate)
            {
                if (mem == null) { return; }
                // A named mutex keeps saves from separate processes from interleaving.
                using (Mutex mutex = new Mutex(false, "Local\\IxdeTec.Desk"))
                {
                    bool got = false;
                    // After two seconds the save goes ahead without the mutex; an abandoned mutex
                    // counts as held.
                    try { got = mutex.WaitOne(2000); }
                    catch (AbandonedMutexException) { got = true; }
                    try
                    {
                        string p = FilePath + ".tmp";
                        File.WriteAllBytes(p, Vault.TextBytes(json.Serialize(mem)));
                        // Writing to a temp file and replacing keeps desk.json whole if the save
                        // fails midway.
                        if (File.Exists(FilePath)) { File.Replace(p, FilePath, null); }
                        else { File.Move(p, FilePath); }
                    }
                    catch (Exception ex)
                    {
                        Native.Log("Desk record not saved: " + ex.Message);
                    }
                    finally { if (got) { try { mutex.ReleaseMutex(); } catch { } } }
                }
            }
        }

    }
}
