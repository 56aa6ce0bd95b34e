/*
 * Keeps a WebView2 profile's spellcheck dictionaries and accept-language list in line with a saved
 * setting. Wanted reads the "spellLangs" setting and Clean narrows it to the known locales.
 * ApplySpelling then builds the accept-language line with AcceptLine and rewrites the profile's
 * Preferences JSON, unless InUse reports the lock file as held. Dir, and every path built from it,
 * decides where each read, write and delete lands, so Root has to be set before these calls if it
 * is used. TidyCrashReports separately empties the Crashpad reports folder.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;

namespace IxdeTec
{
    public static class WebProfile
    {
        /// <summary>
        /// Clean returns codes in this exact casing, and its stop at three entries equals this
        /// array's length, so adding a locale here also needs that limit raised.
        /// </summary>
        public static readonly string[] Known = { "en-GB", "pt-PT", "en-US" };

        // The WebView2 profile directory, under the data directory, or
        // Root when it is set.
        public static string Dir
        {
            get { return !string.IsNullOrEmpty(Root) ? Root : Path.Combine(Native.DataDir, "WebView2"); }
        }
        public static string Root = null;

        private static string Ebw { get { return Path.Combine(Dir, "EBWebView"); } }
        private static string PrefsPath { get { return Path.Combine(Path.Combine(Ebw, "Default"), "Preferences"); } }

        // True while another Writer instance holds the profile, judged
        // by the profile's own lock file.
        public static bool InUse()
        {
            string lockFile = Path.Combine(Ebw, "lockfile");
            if (!File.Exists(lockFile)) return false;
            try
            {
                // Opening with FileShare.None throws IOException while another process has the
                // file open. The stream is disposed at once, so the check itself keeps nothing
                // locked.
                using (new FileStream(lockFile, FileMode.Open, FileAccess.ReadWrite, FileShare.None)) { }
                return false;
            }
            catch (IOException) { return true; }
            catch (UnauthorizedAccessException) { return true; }
            catch { return false; }
        }

        // Empty or junk entries are dropped; a result that's not in the
        // known set falls back to the default rather than handing
        // Chromium an unknown locale.
        public static List<string> Clean(object value)
        {
            var clean = new List<string>();
            var list = value as IEnumerable;
            // A string is itself an IEnumerable of chars, so a single string value is treated as
            // no list and ends in the default. Example: ["pt-pt ", "xx", "en-GB", 5, "PT-PT"]
            // gives ["pt-PT", "en-GB"]: input is trimmed and matched without regard to case,
            // non-strings and unknown codes are skipped, and repeats are dropped.
            if (list != null && !(value is string))
            {
                foreach (var item in list)
                {
                    var code = item as string;
                    if (code == null) continue;
                    foreach (var known in Known)
                        if (string.Equals(known, code.Trim(), StringComparison.OrdinalIgnoreCase) && !clean.Contains(known)) clean.Add(known);
                    if (clean.Count == 3) break;
                }
            }
            if (clean.Count == 0) clean.Add("en-GB");
            return clean;
        }

        public static List<string> Wanted()
        {
            // When the key is missing, value stays null, and Clean turns that into ["en-GB"].
            object value; Settings.Load().TryGetValue("spellLangs", out value); return Clean(value);
        }

        // Each language is listed with its region and then its bare
        // language code (pt-PT, en-GB -> "pt-PT,pt,en-GB,en").
        public static string AcceptLine(List<string> langs)
        {
            var tags = new List<string>();
            foreach (var l in langs)
            {
                if (!tags.Contains(l)) tags.Add(l);
                var bare = l.Split('-')[0];
                // Bare codes already present are not added again, so en-GB, en-US gives
                // "en-GB,en,en-US".
                if (!tags.Contains(bare)) tags.Add(bare);
            }
            return string.Join(",", tags.ToArray());
        }

        public static bool ApplySpelling(List<string> langs)
        {
            try
            {
                if (InUse()) return false;                    // never write while another instance holds the profile
                var s = new JavaScriptSerializer { MaxJsonLength = int.MaxValue, RecursionLimit = 512 };
                Dictionary<string, object> root = null;
                if (File.Exists(PrefsPath)) root = s.Deserialize<Dictionary<string, object>>(File.ReadAllText(PrefsPath, Encoding.UTF8));
                // A file whose JSON text is null deserializes to null and is treated like a
                // missing file.
                if (root == null) root = new Dictionary<string, object>();
                var spell = Msg.O(root, "spellcheck") as Dictionary<string, object>;
                var intl = Msg.O(root, "intl") as Dictionary<string, object>;
                var accept = AcceptLine(langs);
                // The rewrite is skipped, still reporting success, only when the dictionaries
                // match in order, the accept line matches exactly, and use_spelling_service is a
                // stored false.
                if (spell != null && intl != null && SameList(Msg.O(spell, "dictionaries"), langs) && Msg.S(intl, "accept_languages") == accept
                    && Msg.O(spell, "use_spelling_service") is bool && !(bool)Msg.O(spell, "use_spelling_service")) return true;   // already applied
                if (spell == null) { spell = new Dictionary<string, object>(); root["spellcheck"] = spell; }
                if (intl == null) { intl = new Dictionary<string, object>(); root["intl"] = intl; }
                // All other keys in root are written back as they were read, so only these four
                // values change.
                spell["dictionaries"] = new List<string>(langs); spell["dictionary"] = string.Empty; spell["use_spelling_service"] = false;
                intl["accept_languages"] = accept;
                Directory.CreateDirectory(Path.GetDirectoryName(PrefsPath));
                // Written to a temp file and then swapped in; a mid-write
                // crash leaves only the temp file behind.
                var tmp = PrefsPath + ".writer-tmp";
                File.WriteAllText(tmp, s.Serialize(root), new UTF8Encoding(false));
                // File.Replace needs the destination to exist, so the first write uses File.Move
                // instead. The null argument means no backup copy is kept.
                if (File.Exists(PrefsPath)) File.Replace(tmp, PrefsPath, null);
                else File.Move(tmp, PrefsPath);
                return true;
            }
            catch (Exception e) { Native.Log("Spelling languages not set: " + e.GetType().Name + " " + e.Message); return false; }
        }

        private static bool SameList(object v, List<string> langs)
        {
            var list = v as IEnumerable;
            if (list == null || v is string) return false;
            var cur = new List<string>();
            foreach (var item in list) cur.Add(Convert.ToString(item, CultureInfo.InvariantCulture));
            if (cur.Count != langs.Count) return false;
            // The check depends on order, so the same languages in a new order cause a rewrite.
            for (int i = 0; i < cur.Count; i++) if (!string.Equals(cur[i], langs[i], StringComparison.OrdinalIgnoreCase)) return false;
            return true;
        }

        // Deletes the Crashpad reports left in the profile and returns
        // how many were removed.
        public static int TidyCrashReports()
        {
            int n = 0;
            try
            {
                var dir = Path.Combine(Path.Combine(Ebw, "Crashpad"), "reports");
                if (!Directory.Exists(dir)) return 0;
                foreach (var f in Directory.GetFiles(dir))
                {
                    // A file that cannot be deleted is left in place and not counted. GetFiles
                    // lists only top-level files, so subfolders are never touched.
                    try { File.Delete(f); n++; } catch { }
                }
            }
            catch (Exception e) { Native.Log("Crash reports not tidied: " + e.Message); }
            // The result is 0 when the folder is missing or cannot be listed.
            return n;
        }
    }
}
