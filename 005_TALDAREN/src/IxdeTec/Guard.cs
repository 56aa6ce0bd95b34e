using System;
using System.IO;
using System.Security.Cryptography;

namespace IxdeTec
{
    // What a document's bytes are (a SHA-256), and a save that never writes over a version of the
    // file the page did not start from.
    public static class Guard
    {
        public class Result
        {
            public string Hash, DiskHash, Problem;
            public bool Conflict, Same;
            public DateTime DiskTime;
        }

        public static string Hash(byte[] data)
        {
            using (SHA256 h = SHA256.Create()) return Kv.Hex(h.ComputeHash(data));
        }

        // The file's hash as it is on disk now, or null when it cannot be read.
        public static string DiskHash(string path)
        {
            try { return File.Exists(path) ? Hash(Files.ReadAll(path)) : null; }
            catch { return null; }
        }

        public static string Short(string hash) { return string.IsNullOrEmpty(hash) ? "-" : hash.Substring(0, Math.Min(8, hash.Length)); }

        public static void LogWrite(string what, string path, string why, int length, string from, string to)
        {
            Native.Log("File " + what + ": " + Path.GetFileName(path) + " | " + why + " | " + length + " bytes | " + Short(from) + " -> " + Short(to));
        }

        // baseHash is the version the page started from. When the disk holds another one that is
        // not these very bytes, nothing is written unless forced; bytes the disk already holds are
        // not written again.
        public static Result Save(string path, byte[] data, string baseHash, bool force, bool withName, bool named, string why)
        {
            Result r = new Result { Hash = Hash(data) };
            string disk = DiskHash(path);
            if (disk != null)
            {
                if (disk == r.Hash) { r.Same = true; return r; }
                if (!force && !string.IsNullOrEmpty(baseHash) && disk != baseHash)
                {
                    r.Conflict = true;
                    r.DiskHash = disk;
                    try { r.DiskTime = File.GetLastWriteTime(path); } catch { r.DiskTime = DateTime.Now; }
                    LogWrite("not written (changed outside)", path, why, data.Length, baseHash, disk);
                    return r;
                }
            }
            r.Problem = Files.Write(path, data, withName && disk != null);
            if (r.Problem == null) LogWrite(named ? "written (named)" : "written", path, string.IsNullOrEmpty(why) ? "save" : why, data.Length, disk, r.Hash);
            return r;
        }
    }
}
