using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web.Script.Serialization;

namespace IxdeTec
{
    // The link to the case folder. Valtatra's folders are the database, and this
    // class finds the case's authority from Valtatra's own settings.
    public static class CaseLink
    {
        // One serializer for reading case.json, with room for large files.
        private static readonly JavaScriptSerializer json = NewJson();
        private static JavaScriptSerializer NewJson()
        {
            return new JavaScriptSerializer() { MaxJsonLength = int.MaxValue };
        }

        // Valtatra's colour names and the CSS colour each stands for.
        public static readonly Dictionary<string, string> AreaColours = new Dictionary<string, string>()
        {
            { "orange", "#ff7a1a" },
            { "green",  "#22b35e" },
            { "blue",   "#2f86f6" },
            { "violet", "#8b5cf6" },
            { "teal",   "#12b5c9" },
            { "red",    "#ef3e4a" },
            { "amber",  "#f5b400" },
            { "pink",   "#ec4899" },
        };

        private static readonly object writeLock = new object();

        // The folder holding case.json for a file or folder, looked for up to
        // three levels up.
        public static string CaseFolderOf(string path)
        {
            try
            {
                // A path with an extension is taken as a file even when it does not exist yet, so
                // a planned file name still finds its case folder.
                string dir = File.Exists(path) || (!Directory.Exists(path) && Path.HasExtension(path)) ? Path.GetDirectoryName(path) : path;
                for (int hop = 0; hop < 3 && !String.IsNullOrEmpty(dir); dir = Path.GetDirectoryName(dir), hop++)
                {
                    // The folder itself counts as the first level, so the loop looks at the folder
                    // and its two parents.
                    if (File.Exists(Path.Combine(dir, "case.json"))) { return dir; }
                }
            }
            catch { }
            // Any path error, such as illegal characters, ends the search as "no case folder"
            // rather than an exception.
            return null;
        }

        // The case folders the writer has allowed, from the Writer settings.
        public static List<string> AllowedList()
        {
            List<string> list = new List<string>();
            object raw = Msg.O(Settings.Load(), "caseFolders");
            // A string is also IEnumerable, so it is excluded here to keep a lone string from
            // being read character by character.
            if (raw is IEnumerable && !(raw is string))
            {
                foreach (object o in (IEnumerable)raw)
                {
                    string s = o as string;
                    if (!String.IsNullOrEmpty(s)) { list.Add(s); }
                }
            }
            return list;
        }

        public static bool Allowed(string folder)
        {
            if (String.IsNullOrEmpty(folder)) { return false; }
            // Both sides get one trailing backslash so a root of "C:\Cases" does not also allow
            // "C:\Cases2".
            string f = folder.TrimEnd('\\', '/') + "\\";
            foreach (string root in AllowedList())
            {
                string r = root.TrimEnd('\\', '/') + "\\";
                if (f.StartsWith(r, StringComparison.OrdinalIgnoreCase)) { return true; }
            }
            return false;
        }

        // Adds a folder to the allowed list. Idempotent, and never removes.
        public static void Allow(string folder)
        {
            if (String.IsNullOrEmpty(folder)) { return; }
            Settings.Update(delegate(Dictionary<string, object> d)
            {
                List<string> list = new List<string>();
                object raw = Msg.O(d, "caseFolders");
                if (raw is IEnumerable && !(raw is string))
                {
                    foreach (object o in (IEnumerable)raw)
                    {
                        string s = o as string;
                        if (!String.IsNullOrEmpty(s)) { list.Add(s); }
                    }
                }
                // Comparison ignores case and trailing backslashes, so "D:\Case\" and "d:\case"
                // count as one entry.
                if (!list.Exists(delegate(string s)
                    {
                        return String.Equals(s.TrimEnd('\\'), folder.TrimEnd('\\'),
                            StringComparison.OrdinalIgnoreCase);
                    }))
                {
                    list.Add(folder);
                }
                // The list is written back even when unchanged, which also drops empty or
                // non-string entries kept in the settings.
                d["caseFolders"] = list;
            });
        }

        private static List<string> SettingsFiles()
        {
            List<string> files = new List<string>();
            string roaming = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            // Order matters: CasesRoot stops at the first profile with areas, so these roaming
            // builds win over packaged ones.
            foreach (string build in new string[] { "Valtatra", "Canvas", "Valtatra Cases" })
            {
                files.Add(Path.Combine(Path.Combine(roaming, build), "settings.json"));
            }
            // Packaged builds keep their settings in the package's LocalCache.
            try
            {
                string packages = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Packages");
                if (Directory.Exists(packages))
                {
                    foreach (string dir in Directory.GetDirectories(packages))
                    {
                        string low = Path.GetFileName(dir).ToLowerInvariant();
                        // Only package folders whose names contain one of the two build names are
                        // searched, matched without regard to case.
                        if (low.IndexOf("valtatra") < 0 && low.IndexOf("canvas") < 0)
                        {
                            continue;
                        }
                        foreach (string build in new string[] { "Valtatra", "Canvas" })
                        {
                            files.Add(Path.Combine(Path.Combine(Path.Combine(
                                Path.Combine(dir, "LocalCache"), "Roaming"), build),
                                "settings.json"));
                        }
                    }
                }
            }
            catch { }
            return files;
        }

        public sealed class Area
        {
            public string Id;
            public string Name;
            public string Dir;
            public string Colour;
        }

        private static List<Area> ReadAreas(string root)
        {
            return ParseAreas(Path.Combine(root, "canvas.json"), root);
        }

        // The parser, separated from the file it came from so other files of the
        // same shape can feed it.
        private static List<Area> ParseAreas(string cfgP, string root)
        {
            List<Area> areas = new List<Area>();
            if (!File.Exists(cfgP)) { return areas; }
            JavaScriptSerializer js = new JavaScriptSerializer();
            js.MaxJsonLength = Int32.MaxValue;
            Dictionary<string, object> cfg = js.Deserialize<Dictionary<string, object>>(File.ReadAllText(cfgP, Encoding.UTF8));
            object raw = Msg.O(cfg, "areas");
            if (raw is IEnumerable && !(raw is string))
            {
                foreach (object o in (IEnumerable)raw)
                {
                    Dictionary<string, object> a = o as Dictionary<string, object>;
                    if (a == null) { continue; }
                    Area ar = new Area();
                    ar.Id = Msg.S(a, "id");
                    ar.Name = Msg.S(a, "name");
                    ar.Colour = Msg.S(a, "colour");
                    // "colour" wins when present; "color" is read only when "colour" is missing or
                    // empty.
                    if (ar.Colour.Length == 0) { ar.Colour = Msg.S(a, "color"); }
                    // A network area is addressed "/H/<folder>/<area>/"; the area
                    // folder sits beside the root's own folder.
                    string path = Msg.S(a, "path");
                    if (path.StartsWith("/H/"))
                    {
                        string[] segs = path.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                        // For "/H/Shared/North/" the segments are "H", "Shared" and "North", so
                        // the area folder is "North"; with fewer than three segments the cleaned
                        // area name is used.
                        string part = segs.Length > 2 ? segs[2] : SafeName(ar.Name);
                        string hDrive = string.Empty;
                        // The area folder is placed beside the root: a root of "D:\Valtatra" gives
                        // "D:\North". A drive root has no parent and is used as it stands.
                        try { hDrive = Path.GetDirectoryName(root.TrimEnd('\\', '/')) ?? root; }
                        catch { hDrive = root; }
                        ar.Dir = Path.Combine(hDrive, part);
                    }
                    else
                    {
                        // A relative or empty path is not resolved against the root; the area then
                        // falls back to "<root>\Cases\<cleaned name>".
                        ar.Dir = path.Length > 0 && Path.IsPathRooted(path) ? path : Path.Combine( Path.Combine(root, "Cases"), SafeName(ar.Name));
                    }
                    areas.Add(ar);
                }
            }
            return areas;
        }

        // Walks the known settings files. A profile only counts when its recorded
        // root is non-empty and exists as a directory; the first one that also
        // yields areas gives both the root and the areas. What was read is
        // recorded in LastSource.
        public static string CasesRoot(out List<Area> areas)
        {
            areas = new List<Area>();
            string firstUsable = null;
            string report = String.Empty;
            foreach (string sf in SettingsFiles())
            {
                try
                {
                    if (!File.Exists(sf)) { continue; }
                    var js0 = new JavaScriptSerializer();
                    js0.MaxJsonLength = Int32.MaxValue;
                    Dictionary<string, object> st = js0.Deserialize<Dictionary<string, object>>(
                        File.ReadAllText(sf, Encoding.UTF8));
                    string root = Msg.S(st, "root");
                    if (root.Length == 0 || !Directory.Exists(root))
                    {
                        report += sf + ": no folder; ";
                        continue;
                    }
                    List<Area> found = ReadAreas(root);
                    report += sf + " -> " + root + ": " + found.Count + " authorities; ";
                    // A profile with a valid root but no areas is remembered, so the caller still
                    // gets a root when no profile yields areas.
                    if (firstUsable == null) { firstUsable = root; }
                    if (found.Count > 0)
                    {
                        areas = found;
                        LastSource = report;
                        // LastSource is written on both exits so it always describes the most
                        // recent walk.
                        return root;
                    }
                }
                catch (Exception ex) { report += sf + ": " + ex.Message + "; "; }
            }
            LastSource = report;
            return firstUsable;
        }

        // What the last CasesRoot walk read, profile by profile.
        public static string LastSource = String.Empty;

        // Punctuation, case and words such as "council" are removed before
        // comparing names.
        public static string Plain(string s)
        {
            s = (s ?? String.Empty).ToLowerInvariant();
            s = Regex.Replace(s, "[^a-z0-9]+", " ").Trim();
            // This runs after punctuation became spaces, so word boundaries hold; "cc" is removed
            // only as a whole word.
            s = Regex.Replace(s, @"\b(county council|city council|borough council|council|county|cc)\b", " ");
            // All spaces are removed, so "Rossendale Borough Council" and "rossendale" both become
            // "rossendale".
            return Regex.Replace(s, @"\s+", String.Empty).Trim();
        }

        private static string SafeName(string s)
        {
            s = Regex.Replace(s ?? String.Empty, "[\\\\/:*?\"<>|]+", " ").Trim();
            // An empty or all-illegal name becomes "Area" so a path can always be built from it.
            return s.Length > 0 ? s : "Area";
        }

        public static Dictionary<string, object> ReadCaseJson(string folder)
        {
            try
            {
                string p = Path.Combine(folder, "case.json");
                if (!File.Exists(p)) { return null; }
                string text = File.ReadAllText(p, Encoding.UTF8);
                return json.Deserialize<Dictionary<string, object>>(text);
            }
            catch (Exception ex)
            {
                Native.Log("case.json not read: " + ex.Message);
                return null;
            }
        }

        // Areas read per folder, cleared after a minute.
        private static readonly Dictionary<string, List<Area>> mirrorCache = new Dictionary<string, List<Area>>(StringComparer.OrdinalIgnoreCase);
        private static DateTime mirrorAt = DateTime.MinValue;

        // The areas from a Valtatra settings copy found near the case folder, up to
        // six levels up, including in the sibling folders of each level.
        private static List<Area> MirrorAreas(string folder)
        {
            List<Area> none = new List<Area>();
            try
            {
                // The whole cache is cleared at once after 60 seconds rather than entry by entry.
                if ((DateTime.Now - mirrorAt).TotalSeconds > 60)
                {
                    mirrorCache.Clear();
                    mirrorAt = DateTime.Now;
                }
                string key = Path.GetFullPath(folder).TrimEnd('\\', '/');
                List<Area> hit;
                // The cache is keyed by the starting folder, so a hit skips the whole directory
                // walk, including a cached empty result.
                if (mirrorCache.TryGetValue(key, out hit)) { return hit; }

                HashSet<string> tried = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                string start = key;
                for (int depth = 0; depth < 6 && !String.IsNullOrEmpty(key); key = Path.GetDirectoryName(key), depth++)
                {
                    List<string> candidates = new List<string>();
                    candidates.Add(Path.Combine(key, "Valtatra settings.json"));
                    candidates.Add(Path.Combine(key, "canvas.json"));
                    string above = Path.GetDirectoryName(key);
                    if (!String.IsNullOrEmpty(above))
                    {
                        try
                        {
                            // Every sibling of each level is checked, so a settings copy kept in a
                            // folder beside the case tree is still found.
                            foreach (string sib in Directory.GetDirectories(above))
                            {
                                candidates.Add(Path.Combine(sib, "Valtatra settings.json"));
                            }
                        }
                        catch { }
                    }
                    foreach (string cand in candidates)
                    {
                        // Siblings at one level are the next level's candidates too; the set stops
                        // each file from being parsed twice.
                        if (tried.Contains(cand)) { continue; }
                        tried.Add(cand);
                        if (!File.Exists(cand)) { continue; }
                        // The settings copy's own folder stands in as the root, so "/H/" paths
                        // resolve beside that folder.
                        List<Area> parsed = ParseAreas(cand, Path.GetDirectoryName(cand));
                        if (parsed.Count > 0)
                        {
                            mirrorCache[start] = parsed;
                            // Logged once per process, so repeated lookups do not flood the log.
                            if (!mirrorLogged)
                            {
                                mirrorLogged = true;
                                Native.Log("Desk: " + parsed.Count + " authorities read from Valtatra's settings copy beside the case folders (" + cand + ")");
                            }
                            return parsed;
                        }
                    }
                }
                // A failed search is cached as empty so the next minute of calls does not walk the
                // disk again.
                mirrorCache[start] = none;
            }
            catch { }
            return none;
        }
        private static bool mirrorLogged = false;

        public static Area AreaOf(string folder)
        {
            try
            {
                if (String.IsNullOrEmpty(folder)) { return null; }
                List<Area> areas;
                string root = CasesRoot(out areas);
                // No usable profile: try a settings copy beside the case folders.
                if (root == null || areas.Count == 0)
                {
                    areas = MirrorAreas(folder);
                }
                if (areas.Count == 0) { return null; }
                // Both sides get a trailing backslash so "D:\North" does not match
                // "D:\Northern\case".
                string f = Path.GetFullPath(folder).TrimEnd('\\', '/') + "\\";
                Area best = null;
                int bestLen = -1;
                foreach (Area a in areas)
                {
                    if (String.IsNullOrEmpty(a.Dir)) { continue; }
                    string d;
                    try { d = Path.GetFullPath(a.Dir).TrimEnd('\\', '/') + "\\"; }
                    catch { continue; }
                    // The longest matching area folder wins, so a nested area beats its parent.
                    if (f.StartsWith(d, StringComparison.OrdinalIgnoreCase) && d.Length > bestLen)
                    {
                        best = a;
                        bestLen = d.Length;
                    }
                }
                if (best != null) { return best; }

                // Then by name: the folder's parents, nearest first, against each
                // area's name and its folder's name.
                string probe = Path.GetDirectoryName(Path.GetFullPath(folder).TrimEnd('\\', '/'));
                // Name matching looks at the four parents nearest the case folder, skipping
                // parents whose cleaned name is empty.
                for (int hop = 0; hop < 4 && !String.IsNullOrEmpty(probe); probe = Path.GetDirectoryName(probe), hop++)
                {
                    string there = Plain(Path.GetFileName(probe));
                    if (there.Length == 0) { continue; }
                    foreach (Area a in areas)
                    {
                        string dirName = String.Empty;
                        try { dirName = Plain(Path.GetFileName((a.Dir ?? String.Empty).TrimEnd('\\', '/'))); }
                        catch { }
                        if (there == Plain(a.Name) || there == Plain(SafeName(a.Name)) ||
                            (dirName.Length > 0 && there == dirName))
                        {
                            return a;
                        }
                    }
                }

                foreach (Area a in areas)
                {
                    string an = Plain(a.Name);
                    string parent = Plain(Path.GetFileName(Path.GetDirectoryName(Path.GetFullPath(folder).TrimEnd('\\', '/')) ?? String.Empty));
                    // Both names must be longer than three characters so short fragments do not
                    // match by prefix.
                    if (an.Length > 3 && parent.Length > 3 && (parent.StartsWith(an) || an.StartsWith(parent)))
                    {
                        return a;   // "Rossendale Borough Council" vs "Rossendale"
                    }
                }
                return null;
            }
            catch { return null; }
        }

        public static Dictionary<string, object> CaseInfoAt(string folder, Dictionary<string, object> c)
        {
            Area area = AreaOf(folder);
            // Without a found area the colour is left out entirely, not set to empty.
            return area != null ? CaseInfo(folder, c, area.Name, area.Colour) : CaseInfo(folder, c, null);
        }

        // The area's dot rides on "colour" as one CSS colour string.
        public static Dictionary<string, object> CaseInfo(string folder, Dictionary<string, object> c, string areaName, string areaColour)
        {
            Dictionary<string, object> info = CaseInfo(folder, c, areaName);
            info["colour"] = ColourHex(areaColour);
            return info;
        }

        // The CSS colour for a Valtatra colour name, a hex colour as given, or empty.
        public static string ColourHex(string c)
        {
            c = c ?? String.Empty;
            if (AreaColours.ContainsKey(c)) { return AreaColours[c]; }
            // A string starting with "#" and at most nine characters, such as "#rrggbbaa", is
            // passed through; anything else gives empty.
            return c.StartsWith("#") && c.Length <= 9 ? c : String.Empty; // already owns one
        }

        public static Dictionary<string, object> CaseInfo(string folder, Dictionary<string, object> c, string areaName)
        {
            Dictionary<string, object> info = new Dictionary<string, object>();
            info["folder"] = folder;
            string[] keep = new string[] { "full", "name", "ref", "year", "school", "due", "sessionAt", "sentOn", "report", "type", "created" };
            foreach (string k in keep) { info[k] = Msg.S(c, k); }
            info["sent"] = Msg.B(c, "sent");
            info["archived"] = Msg.B(c, "archived");
            info["area"] = areaName ?? String.Empty;
            if (String.IsNullOrEmpty(areaName))
            {
                // Without an area, the name of the folder's parent stands in.
                try { info["area"] = Path.GetFileName(Path.GetDirectoryName(folder)); }
                catch { }
            }
            return info;
        }

        // Enough of JSON to say whether a top-level value is an object and where
        // its members are, so one member can be replaced without the text around
        // it being re-shaped. Returns spans keyed by decoded member name and the
        // offset of the closing brace; false when the text is not an object.
        public static bool TopSpans(string s, out Dictionary<string, int[]> spans, out int close)
        {
            spans = new Dictionary<string, int[]>();
            close = -1;
            int i = SkipWs(s, 0);
            // A leading byte order mark is skipped so a file read without stripping it still
            // parses.
            if (i < s.Length && s[i] == '\uFEFF') { i = SkipWs(s, i + 1); }
            if (i >= s.Length || s[i] != '{') { return false; }
            i++;
            while (true)
            {
                i = SkipWs(s, i);
                if (i >= s.Length) { return false; }
                if (s[i] == '}') { close = i; return true; }
                if (s[i] != '"') { return false; }
                int ke = SkipString(s, i);
                if (ke < 0) { return false; }
                string key;
                try { key = json.Deserialize<string>(s.Substring(i, ke - i)); }
                catch { return false; }
                i = SkipWs(s, ke);
                if (i >= s.Length || s[i] != ':') { return false; }
                int vs = SkipWs(s, i + 1);
                int ve = SkipValue(s, vs);
                if (ve < 0) { return false; }
                // A repeated key keeps only the span of its last occurrence.
                spans[key] = new int[] { vs, ve };
                i = SkipWs(s, ve);
                if (i < s.Length && s[i] == ',') { i++; continue; }
                if (i < s.Length && s[i] == '}') { close = i; return true; }
                return false;
            }
        }

        static int SkipWs(string s, int i)
        {
            while (i < s.Length && Char.IsWhiteSpace(s[i])) { i++; }
            return i;
        }

        // The end of the value starting at i, skipping strings inside nested
        // objects and arrays so quotes and brackets in text do not end it early.
        static int SkipValue(string s, int i)
        {
            i = SkipWs(s, i);
            if (i >= s.Length) { return -1; }
            char c = s[i];
            if (c == '"') { return SkipString(s, i); }
            if (c == '{' || c == '[')
            {
                int depth = 0;
                while (i < s.Length)
                {
                    c = s[i];
                    // Strings are skipped whole so a "}" or "]" inside text does not change the
                    // depth.
                    if (c == '"') { i = SkipString(s, i); if (i < 0) { return -1; } continue; }
                    if (c == '{' || c == '[') { depth++; i++; continue; }
                    if (c == '}' || c == ']') { depth--; i++; if (depth == 0) { return i; } continue; }
                    i++;
                }
                return -1;
            }
            // Numbers, true, false and null end at the first delimiter or whitespace.
            while (i < s.Length && ",}] \t\r\n".IndexOf(s[i]) < 0) { i++; }
            return i;
        }

        static int SkipString(string s, int i)
        {
            i++;
            while (i < s.Length)
            {
                char c = s[i];
                // A backslash skips the next character, so an escaped quote does not end the
                // string.
                if (c == '\\') { i += 2; continue; }
                if (c == '"') { return i + 1; }
                i++;
            }
            return -1;
        }

        // The JSON string literal for v, escaping the characters a JSON string
        // cannot hold raw.
        public static string JsonString(string v)
        {
            StringBuilder b = new StringBuilder("\"");
            foreach (char c in v ?? String.Empty)
            {
                switch (c)
                {
                    case '\\': b.Append("\\\\"); break;
                    case '"': b.Append("\\\""); break;
                    case '\n': b.Append("\\n"); break;
                    case '\r': b.Append("\\r"); break;
                    case '\t': b.Append("\\t"); break;
                    case '\b': b.Append("\\b"); break;
                    case '\f': b.Append("\\f"); break;
                    default:
                        // U+2028 and U+2029 are valid raw in JSON but break JavaScript string
                        // literals, so they are escaped as well.
                        if (c < 0x20 || c == 0x2028 || c == 0x2029)
                        {
                            // Control characters and the line separators go as \u escapes.
                            b.Append("\\u").Append(((int)c).ToString("x4", CultureInfo.InvariantCulture));
                        }
                        else
                        {
                            b.Append(c);
                        }
                        break;
                }
            }
            return b.Append('"').ToString();
        }

        // Replaces (or adds) only top-level members, leaving every other byte of the
        // file untouched. raw holds values already serialised to JSON text. The
        // shape is checked before anything changes: a file that is not an object
        // is refused.
        public static string SetTop(string s, Dictionary<string, string> raw)
        {
            foreach (KeyValuePair<string, string> kv in raw)
            {
                Dictionary<string, int[]> spans;
                int close;
                // The spans are re-read for every member because each replacement shifts the
                // offsets of everything after it.
                if (!TopSpans(s, out spans, out close))
                {
                    throw new InvalidDataException("case.json is not in the shape Writer expects.");
                }
                // The file counts as indented only if a newline follows the opening brace; the
                // first member's indent is reused for new lines.
                Match indented = Regex.Match(s, "^[\\s\uFEFF]*\\{[ \\t]*\\r?\\n([ \\t]*)\"");
                bool multi = indented.Success;
                string indent = multi ? indented.Groups[1].Value : String.Empty;
                string eol = s.Contains("\r\n") ? "\r\n" : "\n";
                string text = multi
                    ? kv.Value.Replace("\n", eol + indent)
                    : Regex.Replace(kv.Value, "\n[ \t]*", String.Empty);
                int[] span;
                if (spans.TryGetValue(kv.Key, out span))
                {
                    s = s.Substring(0, span[0]) + text + s.Substring(span[1]);
                }
                else
                {
                    // A new member goes after the last non-space character before the closing
                    // brace, keeping the file's closing layout.
                    int pos = close - 1;
                    while (pos >= 0 && Char.IsWhiteSpace(s[pos])) { pos--; }
                    // When the object is empty no leading comma is written.
                    bool empty = pos >= 0 && s[pos] == '{';
                    string add = (empty ? String.Empty : ",")
                        + (multi ? eol + indent : String.Empty)
                        + JsonString(kv.Key) + (multi ? ": " : ":") + text;
                    s = s.Substring(0, pos + 1) + add + s.Substring(pos + 1);
                }
            }
            return s;
        }

        // Temp file then replace in the case folder, under this class's own lock.
        // bom says whether the file is written with a UTF-8 byte order mark.
        public static void WriteAtomic(string path, string text, bool bom)
        {
            lock (writeLock)
            {
                // The text is encoded without a BOM so the three bytes are added only when asked.
                byte[] b = new UTF8Encoding(false).GetBytes(text);
                if (bom)
                {
                    byte[] withBom = new byte[b.Length + 3];
                    withBom[0] = 0xEF; withBom[1] = 0xBB; withBom[2] = 0xBF;
                    Buffer.BlockCopy(b, 0, withBom, 3, b.Length);
                    b = withBom;
                }
                string tmp = path + ".writer-tmp";
                // Four attempts over a second: antivirus scanning the folder and desktop
                // sync both hold files open for moments.
                Exception last = null;
                for (int attempt = 0; attempt < 4; attempt++)
                {
                    if (attempt > 0) { Thread.Sleep(250); }
                    try
                    {
                        File.WriteAllBytes(tmp, b);
                        if (File.Exists(path))
                        {
                            // A null backup name means File.Replace keeps no copy of the old file.
                            try { File.Replace(tmp, path, null); }
                            catch (IOException)
                            {
                                // No backup file: a case folder can be a shared or
                                // synced location.
                                File.Copy(tmp, path, true);
                                // The fallback copy is not atomic; a failure partway can leave the
                                // file part written until the retry.
                                File.Delete(tmp);
                            }
                        }
                        else
                        {
                            File.Move(tmp, path);
                        }
                        return;
                    }
                    catch (Exception e)
                    {
                        last = e;
                        // A failed attempt removes its temp file so the next attempt and other
                        // readers do not see stale data.
                        try { if (File.Exists(tmp)) { File.Delete(tmp); } } catch { }
                    }
                }
                // After four failures the last error is rethrown to the caller.
                throw last ?? new IOException("case.json could not be written.");
            }
        }

        // Raw read plus whether the file carried a BOM, so the write back keeps both.
        public static string ReadText(string path, out bool bom)
        {
            byte[] b = Files.ReadAll(path);
            bom = b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF;
            // The BOM bytes are cut off before decoding so they do not reach the text as a
            // character.
            return new UTF8Encoding(false).GetString(b, bom ? 3 : 0, b.Length - (bom ? 3 : 0));
        }

        // The file's last write time in UTC ticks, as a change signal; empty when
        // it cannot be read.
        public static string Ticks(string path)
        {
            try
            {
                DateTime w = File.GetLastWriteTimeUtc(path);
                return w.Ticks.ToString(CultureInfo.InvariantCulture);
            }
            catch { return String.Empty; }
        }
    }
}
