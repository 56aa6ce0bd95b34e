using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.Script.Serialization;

namespace IxdeTec
{
    // Small values the page keeps between runs (its own settings, drafts of choices), in kv.json
    // beside the settings. A null value removes the key.
    public static class Kv
    {
        static readonly Regex KeyForm = new Regex(@"^[A-Za-z0-9][A-Za-z0-9._-]{0,79}$");
        static readonly JavaScriptSerializer json = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
        static readonly object gate = new object();
        static string FilePath { get { return Path.Combine(Native.DataDir, "kv.json"); } }

        public static string CheckKey(string key)
        {
            return key != null && KeyForm.IsMatch(key) ? null : "That is not a name Writer keeps a value under.";
        }

        static Dictionary<string, object> Load()
        {
            try { return File.Exists(FilePath) ? json.Deserialize<Dictionary<string, object>>(Vault.ReadText(FilePath)) ?? new Dictionary<string, object>() : new Dictionary<string, object>(); }
            catch (Exception e) { Native.Log("Kept values not read: " + e.Message); return new Dictionary<string, object>(); }
        }

        public static object Get(string key)
        {
            lock (gate) return Msg.O(Load(), key);
        }

        public static string Set(string key, object value)
        {
            string bad = CheckKey(key);
            if (bad != null) return bad;
            lock (gate)
            {
                try
                {
                    Dictionary<string, object> d = Load();
                    if (value == null) d.Remove(key); else d[key] = value;
                    string tmp = FilePath + ".tmp";
                    File.WriteAllBytes(tmp, Vault.TextBytes(json.Serialize(d)));
                    if (File.Exists(FilePath)) File.Replace(tmp, FilePath, null); else File.Move(tmp, FilePath);
                    return null;
                }
                catch (Exception e) { Native.Log("Kept value not saved: " + e.Message); return "The value could not be kept: " + e.Message; }
            }
        }

        public static string Hex(byte[] b)
        {
            StringBuilder s = new StringBuilder(b.Length * 2);
            foreach (byte x in b) s.Append(x.ToString("x2"));
            return s.ToString();
        }
    }
}
