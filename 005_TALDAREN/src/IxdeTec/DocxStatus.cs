/*
 * Reads one text value from a .docx's custom properties by parsing the ZIP central directory by
 * hand and extracting only the entry it needs. Of builds a cache key from the path and the file's
 * last-write ticks. On a cache miss it calls the path overload of ReadEntry, which opens the file
 * shared and hands the stream to the stream overload with a 4 MiB cap. That overload finds the
 * end-of-directory record, walks the directory records to the named entry and returns it stored or
 * inflated. Of then uses two regexes: one isolates the named property element and the other takes
 * the inner text of its first typed value.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace IxdeTec {
    // The status a plan carries in its custom document properties, read straight
    // out of the .docx's ZIP directory without opening the whole document.
    public static class DocxStatus {
        /// <summary>
        /// Stale keys for a rewritten file are never removed one by one; the whole dictionary is
        /// cleared once it passes 200 entries. Paths differing only in case share entries.
        /// </summary>
        private static readonly Dictionary<string, string> cache =
            new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Singleline lets the lazy .*? cross line breaks, and laziness stops it at the first
        /// closing property tag after the name.
        /// </summary>
        private static readonly Regex Prop = new Regex(
            "<property\\b[^>]*\\bname=\"ValtatraStatus\"[^>]*>(.*?)</property>",
            RegexOptions.Compiled | RegexOptions.Singleline);
        /// <summary>
        /// Takes the first typed value element of any type; for example, an element holding the
        /// text Draft inside vt:lpwstr tags yields Draft.
        /// </summary>
        private static readonly Regex Val = new Regex(
            "<vt:[A-Za-z0-9]+>(.*?)</vt:[A-Za-z0-9]+>",
            RegexOptions.Compiled | RegexOptions.Singleline);

        // Cached against the file's last write, so an unchanged plan is read once.
        public static string Of(string path) {
            try {
                // A missing file makes the FileStream in ReadEntry throw, so the catch returns
                // empty and nothing is cached for it.
                string key = path + "|" + File.GetLastWriteTimeUtc(path).Ticks;
                string status;
                // The lock covers only the lookup, so two threads may read the same file at once;
                // both then store the same value under the same key.
                lock (cache) {
                    if (cache.TryGetValue(key, out status)) return status;
                }
                // Empty is both cached and returned when there is no custom.xml, no such property,
                // or no typed value inside it.
                status = string.Empty;
                byte[] xml = ReadEntry(path, "docProps/custom.xml");
                if (xml != null) {
                    Match prop = Prop.Match(Encoding.UTF8.GetString(xml));
                    if (prop.Success) {
                        Match val = Val.Match(prop.Groups[1].Value);
                        // Entities such as &amp; are decoded before trimming, so the 60-character
                        // cap below counts decoded characters.
                        if (val.Success) status = WebUtility.HtmlDecode(val.Groups[1].Value).Trim();
                        if (status.Length > 60) status = status.Substring(0, 60);
                    }
                }
                lock (cache) {
                    // Clearing at more than 200 keeps the dictionary at no more than 201 entries.
                    if (cache.Count > 200) cache.Clear();
                    cache[key] = status;
                }
                return status;
            } catch { return string.Empty; }
        }

        /// <summary>
        /// ZIP stores every integer little-endian, low byte first.
        /// </summary>
        private static ushort U16(byte[] b, int i) { return (ushort)(b[i] | b[i + 1] << 8); }
        private static uint U32(byte[] b, int i) {
            return b[i] | (uint)b[i + 1] << 8 | (uint)b[i + 2] << 16 | (uint)b[i + 3] << 24;
        }

        // Shared for reading, so a plan open in Word can still be looked into.
        public static byte[] ReadEntry(string path, string entry) {
            // ReadWrite and Delete sharing let the read succeed while another process holds the
            // file open for writing. The entry is capped at 4194304 bytes (4 MiB).
            using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read,
                FileShare.ReadWrite | FileShare.Delete))
                return ReadEntry(fs, entry, 4194304u);
        }

        // One entry of a ZIP, stored or deflated, no bigger than `most` bytes -
        // null for anything else, including a file that is not a ZIP at all.
        public static byte[] ReadEntry(Stream fs, string entry, uint most) {
            long length = fs.Length;
            // Twenty-two bytes is the smallest possible end-of-directory record, so anything
            // shorter cannot be a ZIP.
            if (length < 22) return null;
            // The end-of-directory record lies within the last 64 KB and its own 22 bytes.
            int tailLen = (int)Math.Min(length, 65557L);
            // 65557 is the largest archive comment (65535 bytes) plus the 22-byte record that
            // precedes it.
            byte[] tail = new byte[tailLen];
            fs.Seek(length - tailLen, SeekOrigin.Begin);
            if (Fill(fs, tail, tailLen) != tailLen) return null;
            int end = -1;
            // Scanning backwards from the last spot where a full record fits takes the PK\5\6
            // signature nearest the end of the file.
            for (int i = tailLen - 22; i >= 0; i--) {
                if (tail[i] == 0x50 && tail[i + 1] == 0x4B && tail[i + 2] == 5 && tail[i + 3] == 6) {
                    end = i;
                    break;
                }
            }
            if (end < 0) return null;
            // Offsets 12 and 16 of the end record hold the directory's size and its start offset.
            uint dirSize = U32(tail, end + 12), dirStart = U32(tail, end + 16);
            // A value of uint.MaxValue marks a Zip64 archive, which is refused, as is a directory
            // reaching past the file end or larger than 16 MiB.
            if (dirSize == uint.MaxValue || dirStart == uint.MaxValue
                || (long)dirStart + dirSize > length || dirSize > 16777216u) return null;
            byte[] dir = new byte[dirSize];
            fs.Seek(dirStart, SeekOrigin.Begin);
            if (Fill(fs, dir, (int)dirSize) != dirSize) return null;

            // Names are compared byte for byte as UTF-8, so the match is case-sensitive.
            byte[] name = Encoding.UTF8.GetBytes(entry);
            int at = 0;
            // Each directory record has 46 fixed bytes; the walk stops at the first record without
            // the PK\1\2 signature or that would run past the buffer.
            while (at + 46 <= dir.Length && U32(dir, at) == 0x02014B50u) {
                // Fixed offsets within a record: method 10, packed size 20, full size 24, name,
                // extra and comment lengths at 28, 30 and 32, and local header offset 42.
                int method = U16(dir, at + 10);
                uint packed = U32(dir, at + 20), size = U32(dir, at + 24);
                int nameLen = U16(dir, at + 28), extraLen = U16(dir, at + 30), commentLen = U16(dir, at + 32);
                uint local = U32(dir, at + 42);
                bool match = nameLen == name.Length && at + 46 + nameLen <= dir.Length;
                for (int i = 0; match && i < nameLen; i++)
                    if (dir[at + 46 + i] != name[i]) match = false;
                if (match) {
                    // An oversized or unsupported matching entry ends the search with null rather
                    // than moving on to a later record.
                    if (size > most || packed > most || (method != 0 && method != 8)) return null;
                    byte[] head = new byte[30];
                    fs.Seek(local, SeekOrigin.Begin);
                    if (Fill(fs, head, 30) != 30 || U32(head, 0) != 0x04034B50u) return null;
                    // The data starts after the local header's own name and extra lengths, which
                    // can differ from the directory's copies.
                    fs.Seek(local + 30u + U16(head, 26) + U16(head, 28), SeekOrigin.Begin);
                    byte[] raw = new byte[packed];
                    if (Fill(fs, raw, (int)packed) != packed) return null;
                    if (method == 0) return raw;
                    using (var ms = new MemoryStream(raw))
                    using (var inflate = new DeflateStream(ms, CompressionMode.Decompress))
                    using (var outp = new MemoryStream()) {
                        byte[] buf = new byte[8192];
                        int got;
                        // For example, a directory size of 1000 aborts once the inflated output
                        // passes 2024 bytes.
                        while ((got = inflate.Read(buf, 0, buf.Length)) > 0) {
                            outp.Write(buf, 0, got);
                            // Never more than the directory promised, give or take.
                            if (outp.Length > size + 1024u) return null;
                        }
                        return outp.ToArray();
                    }
                }
                at += 46 + nameLen + extraLen + commentLen;
            }
            return null;
        }

        /// <summary>
        /// Stream.Read may return fewer bytes than asked, so this loops until the count is reached
        /// or the stream ends. Callers treat a short count as failure.
        /// </summary>
        private static int Fill(Stream s, byte[] b, int count) {
            int done = 0, got;
            while (done < count && (got = s.Read(b, done, count - done)) > 0) done += got;
            return done;
        }
    }
}
