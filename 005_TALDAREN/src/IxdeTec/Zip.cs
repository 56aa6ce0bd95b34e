using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace IxdeTec
{
    // The parts of a .docx package: read one, or write the package again with some parts replaced.
    public static class Zip
    {
        public class Entry
        {
            public string Name;
        }

        // The package's parts in order, or null when it is not a readable zip.
        public static List<Entry> Read(byte[] docx)
        {
            try
            {
                List<Entry> list = new List<Entry>();
                using (ZipArchive z = new ZipArchive(new MemoryStream(docx), ZipArchiveMode.Read))
                    foreach (ZipArchiveEntry e in z.Entries) list.Add(new Entry { Name = e.FullName });
                return list;
            }
            catch (Exception e) when (e is InvalidDataException || e is IOException || e is ArgumentException) { return null; }
        }

        // One part's bytes, or null when the package has no such part.
        public static byte[] Get(byte[] docx, List<Entry> entries, string name)
        {
            if (entries == null || !entries.Exists(e => e.Name == name)) return null;
            using (ZipArchive z = new ZipArchive(new MemoryStream(docx), ZipArchiveMode.Read))
            using (Stream s = z.GetEntry(name).Open())
            using (MemoryStream ms = new MemoryStream())
            {
                s.CopyTo(ms);
                return ms.ToArray();
            }
        }

        // The package again, parts named in repl replaced (or added at the end), the rest as they were.
        public static byte[] Patch(byte[] docx, Dictionary<string, byte[]> repl)
        {
            MemoryStream o = new MemoryStream();
            using (ZipArchive src = new ZipArchive(new MemoryStream(docx), ZipArchiveMode.Read))
            using (ZipArchive dst = new ZipArchive(o, ZipArchiveMode.Create, true))
            {
                HashSet<string> done = new HashSet<string>();
                foreach (ZipArchiveEntry e in src.Entries)
                {
                    ZipArchiveEntry n = dst.CreateEntry(e.FullName);
                    n.LastWriteTime = e.LastWriteTime;
                    using (Stream w = n.Open())
                    {
                        byte[] b;
                        if (repl.TryGetValue(e.FullName, out b)) { w.Write(b, 0, b.Length); done.Add(e.FullName); }
                        else using (Stream r = e.Open()) r.CopyTo(w);
                    }
                }
                foreach (KeyValuePair<string, byte[]> kv in repl)
                {
                    if (done.Contains(kv.Key)) continue;
                    using (Stream w = dst.CreateEntry(kv.Key).Open()) w.Write(kv.Value, 0, kv.Value.Length);
                }
            }
            return o.ToArray();
        }
    }
}
