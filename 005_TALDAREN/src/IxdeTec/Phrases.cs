/*
 * Builds a "phrases" message from another application's snippet file under local app data. Message
 * reads the whole file, strips a four-byte marker and unprotects the rest for the current user
 * when the marker is present, and drops a leading BOM. Each line is then split into tab-separated
 * base64 columns, which U decodes. Any exception is logged and reported under "problem", and the
 * items parsed before it are kept.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace IxdeTec {
    // The items pinned in TextSnap on this computer, handed to the page as phrases.
    public static class Phrases {
        private static readonly byte[] Magic = Encoding.ASCII.GetBytes("TSV1");
        /// <summary>
        /// Unprotect succeeds only with the same entropy bytes that were used when protecting;
        /// otherwise it throws into the catch.
        /// </summary>
        private static readonly byte[] Entropy = Encoding.UTF8.GetBytes("TextSnap by Valtatra");

        private static string FilePath {
            get {
                return Path.Combine(Path.Combine(Environment.GetFolderPath(
                    Environment.SpecialFolder.LocalApplicationData), "TextSnap"), "snippets.dat");
            }
        }

        public static Dictionary<string, object> Message() {
            var msg = Msg.Of("phrases");
            var items = new List<object>();
            msg["items"] = items;
            string path = FilePath;
            // "found" false means there is no file, while true with no items means the file exists
            // but holds nothing usable.
            if (!File.Exists(path)) { msg["found"] = false; return msg; }
            msg["found"] = true;
            try {
                byte[] data = Files.ReadAll(path);
                // A locked file is the marker followed by this user's protected bytes.
                if (IsLocked(data)) {
                    // The protected body is everything after the marker.
                    byte[] body = new byte[data.Length - Magic.Length];
                    Buffer.BlockCopy(data, Magic.Length, body, 0, body.Length);
                    data = ProtectedData.Unprotect(body, Entropy, DataProtectionScope.CurrentUser);
                }
                string text = Encoding.UTF8.GetString(data);
                if (text.Length > 0 && text[0] == '\uFEFF') text = text.Substring(1);
                // One item a line: name, key, group, text and html, each in base64.
                foreach (string line in text.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries)) {
                    // Trimming '\r' handles files with CRLF line ends.
                    string[] cols = line.TrimEnd('\r').Split('\t');
                    // Lines with fewer than five columns are skipped, and extra columns are
                    // ignored.
                    if (cols.Length < 5) continue;
                    var item = new Dictionary<string, object>();
                    item["name"] = U(cols[0]);
                    item["key"] = U(cols[1]);
                    item["group"] = U(cols[2]);
                    item["text"] = U(cols[3]);
                    item["html"] = U(cols[4]);
                    // An item is dropped only when both its text and its name decode to empty.
                    if (((string)item["text"]).Length == 0 && ((string)item["name"]).Length == 0) continue;
                    items.Add(item);
                }
            } catch (Exception e) {
                Native.Log("TextSnap's pinned items not read: " + e.GetType().Name + " " + e.Message);
                msg["problem"] = "TextSnap's pinned items could not be read on this computer.";
            }
            return msg;
        }

        private static bool IsLocked(byte[] data) {
            if (data == null || data.Length < Magic.Length) return false;
            for (int i = 0; i < Magic.Length; i++)
                if (data[i] != Magic[i]) return false;
            return true;
        }

        // Decoded, with direction-override marks taken out.
        private static string U(string s) {
            try {
                string text = Encoding.UTF8.GetString(Convert.FromBase64String(s ?? string.Empty));
                // Removes the LRM and RLM marks, embeddings and overrides U+202A–U+202E, and
                // isolates U+2066–U+2069. Invalid base64 yields an empty string.
                return Regex.Replace(text, "[\u200E\u200F\u202A-\u202E\u2066-\u2069]", string.Empty);
            } catch { return string.Empty; }
        }
    }
}
