using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace IxdeTec
{
    // The notes kept in a child's case folder (typed notes, meeting transcripts, earlier letters),
    // listed and read as plain text beside the report.
    public static class CaseNotes
    {
        static readonly string[] Kinds = { ".txt", ".md", ".docx" };

        // The folder's notes, two levels deep, newest first, the report itself left out.
        public static List<object> List(string folder, string report)
        {
            List<FileInfo> found = new List<FileInfo>();
            Walk(new DirectoryInfo(folder), 0, found);
            found.RemoveAll(f => string.Equals(f.FullName, Path.GetFullPath(report), StringComparison.OrdinalIgnoreCase));
            found.Sort((a, b) => b.LastWriteTime.CompareTo(a.LastWriteTime));
            List<object> items = new List<object>();
            foreach (FileInfo f in found)
            {
                string rel = f.DirectoryName.Length > folder.TrimEnd('\\', '/').Length ? f.DirectoryName.Substring(folder.TrimEnd('\\', '/').Length + 1) : string.Empty;
                items.Add(Msg.Of("note", "file", f.FullName, "name", f.Name, "folder", rel, "modified", Native.Iso(f.LastWriteTime), "size", f.Length, "transcript", IsTranscript(f.Name)));
            }
            return items;
        }

        static void Walk(DirectoryInfo d, int depth, List<FileInfo> found)
        {
            foreach (FileInfo f in d.GetFiles())
                if (Array.IndexOf(Kinds, f.Extension.ToLowerInvariant()) >= 0) found.Add(f);
            if (depth < 1)
                foreach (DirectoryInfo s in d.GetDirectories()) Walk(s, depth + 1, found);
        }

        // Whether the file lies inside the folder (not beside it, nor reached through "..").
        public static bool Inside(string folder, string file)
        {
            if (string.IsNullOrEmpty(folder) || string.IsNullOrEmpty(file)) return false;
            try { return Path.GetFullPath(file).StartsWith(Path.GetFullPath(folder).TrimEnd('\\', '/') + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase); }
            catch { return false; }
        }

        // The note's words: a text file as written, a Word file paragraph by paragraph.
        public static string Text(string file)
        {
            if (file.EndsWith(".docx", StringComparison.OrdinalIgnoreCase))
            {
                byte[] docx = Files.ReadAll(file);
                byte[] xml = Zip.Get(docx, Zip.Read(docx), "word/document.xml");
                if (xml == null) return string.Empty;
                StringBuilder b = new StringBuilder();
                foreach (Match p in Regex.Matches(Encoding.UTF8.GetString(xml), @"<w:p[ >].*?</w:p>|<w:p/>", RegexOptions.Singleline))
                {
                    foreach (Match t in Regex.Matches(p.Value, @"<w:t(?: [^>]*)?>([^<]*)</w:t>|<w:tab/>|<w:br/>"))
                        b.Append(t.Groups[1].Success ? System.Net.WebUtility.HtmlDecode(t.Groups[1].Value) : t.Value == "<w:tab/>" ? "\t" : "\n");
                    b.Append('\n');
                }
                return b.ToString();
            }
            using (StreamReader r = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite), Encoding.UTF8, true))
                return r.ReadToEnd();
        }

        public static bool IsTranscript(string name)
        {
            return (name ?? string.Empty).IndexOf("transcript", StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }
}
