using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace IxdeTec
{
    // Writer's own files (settings, the desk, safety copies and their index) kept in a locked form
    // only this Windows user can read: the marker, then the bytes protected for this user. Plain
    // files from before are still read, and are locked in place soon after start.
    public static class Vault
    {
        public static readonly byte[] Magic = Encoding.ASCII.GetBytes("IXV1");
        public static IProtector Protector = new UserProtector();

        sealed class UserProtector : IProtector
        {
            static readonly byte[] Entropy = Encoding.UTF8.GetBytes("IxdeTec by Valtatra");
            public byte[] Protect(byte[] plain) { return ProtectedData.Protect(plain, Entropy, DataProtectionScope.CurrentUser); }
            public byte[] Unprotect(byte[] locked) { return ProtectedData.Unprotect(locked, Entropy, DataProtectionScope.CurrentUser); }
        }

        public static bool IsLocked(byte[] data)
        {
            if (data == null || data.Length < Magic.Length) return false;
            for (int i = 0; i < Magic.Length; i++) if (data[i] != Magic[i]) return false;
            return true;
        }

        public static byte[] Lock(byte[] plain)
        {
            byte[] body = Protector.Protect(plain);
            byte[] o = new byte[Magic.Length + body.Length];
            Buffer.BlockCopy(Magic, 0, o, 0, Magic.Length);
            Buffer.BlockCopy(body, 0, o, Magic.Length, body.Length);
            return o;
        }

        // Locked bytes opened; plain bytes come back as they are.
        public static byte[] Unlock(byte[] data)
        {
            if (!IsLocked(data)) return data;
            byte[] body = new byte[data.Length - Magic.Length];
            Buffer.BlockCopy(data, Magic.Length, body, 0, body.Length);
            return Protector.Unprotect(body);
        }

        public static byte[] TextBytes(string text) { return Lock(new UTF8Encoding(false).GetBytes(text)); }

        public static string ReadText(string path)
        {
            string s = Encoding.UTF8.GetString(Unlock(Files.ReadAll(path)));
            return s.Length > 0 && s[0] == '\uFEFF' ? s.Substring(1) : s;
        }

        // A plain file rewritten in the locked form, through a temporary file; true when it was.
        public static bool LockFile(string path)
        {
            try
            {
                if (!File.Exists(path)) return false;
                byte[] data = Files.ReadAll(path);
                if (IsLocked(data)) return false;
                string tmp = path + ".vault-tmp";
                File.WriteAllBytes(tmp, Lock(data));
                File.Replace(tmp, path, null);
                return true;
            }
            catch (Exception e) { Native.Log("Not locked: " + Path.GetFileName(path) + " " + e.Message); return false; }
        }

        static int migrating;

        // Once a run, a little after the page is up: whatever is still plain is locked.
        public static void MigrateSoon()
        {
            if (Interlocked.Exchange(ref migrating, 1) == 1) return;
            Thread t = new Thread(delegate()
            {
                Thread.Sleep(5000);
                int n = (Settings.LockIfPlain() ? 1 : 0) + Versions.LockPlainFiles();
                // The desk goes through its own store, under its lock and mutex.
                string desk = Path.Combine(Native.DataDir, "desk.json");
                try { if (File.Exists(desk) && !IsLocked(Files.ReadAll(desk))) { DeskStore.Load(); DeskStore.ReloadMarks(); DeskStore.Save(); n++; } }
                catch (Exception e) { Native.Log("Not locked: desk.json " + e.Message); }
                if (n > 0) Native.Log("Locked " + n + " plain file(s)");
            });
            t.IsBackground = true;
            t.Name = "Writer lock files";
            t.Start();
        }
    }
}
