using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Web.Script.Serialization;

namespace IxdeTec
{
    // Unsaved work the page hands over as it goes, one piece per window (its key), kept locked in
    // the data folder's recovery folder until it is saved, dropped or discarded. After a crash the
    // pieces no window holds are offered again.
    public static class Recovery
    {
        static readonly Regex KeyForm = new Regex(@"^[A-Za-z0-9-]{8,64}$");
        static readonly JavaScriptSerializer json = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
        static readonly object gate = new object();
        static string Dir { get { return Native.SubDir("recovery"); } }
        static string DataOf(string key) { return Path.Combine(Dir, key + ".docx"); }
        static string InfoOf(string key) { return Path.Combine(Dir, key + ".json"); }

        public static bool ValidKey(string key) { return key != null && KeyForm.IsMatch(key); }

        public static void Keep(string key, string name, string path, int words, byte[] data)
        {
            lock (gate)
            {
                try
                {
                    File.WriteAllBytes(DataOf(key), Vault.Lock(data));
                    File.WriteAllBytes(InfoOf(key), Vault.TextBytes(json.Serialize(Msg.Of("piece", "key", key, "name", name ?? string.Empty,
                        "path", path ?? string.Empty, "words", words, "at", Native.Iso(DateTime.Now), "size", data.Length))));
                }
                catch (Exception e) { Native.Log("Unsaved work not kept: " + e.Message); }
            }
        }

        // The work was saved: its piece is no longer needed.
        public static void Drop(string key) { Remove(key); }

        // The person chose to throw the piece away.
        public static void Discard(string key) { if (Remove(key)) Native.Log("Unsaved work discarded"); }

        static bool Remove(string key)
        {
            if (!ValidKey(key)) return false;
            lock (gate)
            {
                bool had = File.Exists(DataOf(key));
                try { File.Delete(DataOf(key)); File.Delete(InfoOf(key)); } catch (Exception e) { Native.Log("Unsaved work not removed: " + e.Message); }
                return had;
            }
        }

        static Dictionary<string, object> Info(string key)
        {
            try { return File.Exists(DataOf(key)) ? json.Deserialize<Dictionary<string, object>>(Vault.ReadText(InfoOf(key))) : null; }
            catch { return null; }
        }

        // Every piece no window is holding, newest first.
        public static List<object> List(List<string> skip)
        {
            List<Dictionary<string, object>> all = new List<Dictionary<string, object>>();
            lock (gate)
                foreach (string f in Directory.GetFiles(Dir, "*.json"))
                {
                    string key = Path.GetFileNameWithoutExtension(f);
                    if (!ValidKey(key) || (skip != null && skip.Contains(key))) continue;
                    Dictionary<string, object> i = Info(key);
                    if (i != null) all.Add(i);
                }
            all.Sort((a, b) => string.CompareOrdinal(Msg.S(b, "at"), Msg.S(a, "at")));
            return all.ConvertAll(i => (object)i);
        }

        // A piece's bytes and what was noted with it, or null.
        public static byte[] Take(string key, out Dictionary<string, object> item)
        {
            item = null;
            if (!ValidKey(key)) return null;
            lock (gate)
            {
                try
                {
                    item = Info(key);
                    return item == null ? null : Vault.Unlock(Files.ReadAll(DataOf(key)));
                }
                catch (Exception e) { Native.Log("Unsaved work not read: " + e.Message); item = null; return null; }
            }
        }
    }

    // A document for the page to open from bytes (not a file), with what to do once it is on its way.
    public class OpenItem
    {
        public class Out : Dictionary<string, object> { public Action Then; }

        readonly string type;
        public readonly Dictionary<string, object> fields = new Dictionary<string, object>();
        public Action Then;

        public OpenItem(string type) { this.type = type; }

        public Dictionary<string, object> Message
        {
            get
            {
                Out m = new Out { Then = Then };
                m["type"] = type;
                foreach (KeyValuePair<string, object> kv in fields) m[kv.Key] = kv.Value;
                return m;
            }
        }
    }
}
