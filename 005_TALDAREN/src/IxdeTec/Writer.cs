using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;

namespace IxdeTec {
  public static class Native {
    [DllImport("user32.dll")]
    public static extern bool SetProcessDpiAwarenessContext(IntPtr value);
    [DllImport("user32.dll")]
    public static extern IntPtr SetThreadDpiAwarenessContext(IntPtr value);
    [DllImport("user32.dll")]
    public static extern bool SetForegroundWindow(IntPtr hWnd);
    [DllImport("user32.dll")]
    private static extern bool SetWindowPos(IntPtr h, IntPtr after, int x, int y, int cx, int cy, uint flags);
    [DllImport("kernel32", CharSet = CharSet.Unicode, SetLastError = true)]
    public static extern IntPtr LoadLibrary(string path);
    public static void Under(IntPtr w, IntPtr above) {
      // Flags 1, 2 and 0x10 keep the size and position and do not activate the window: only its
      // place in the stacking order changes.
      try { SetWindowPos(w, above, 0, 0, 0, 0, 0x0001 | 0x0002 | 0x0010); } catch { }
    }
    public static void Front(IntPtr h) { try { SetForegroundWindow(h); } catch { } }
    public static void EnableDpi() {
      // Per monitor v2, then thread scope as fallback on older Windows.
      IntPtr pmv2 = new IntPtr(-4);
      try { if (!SetProcessDpiAwarenessContext(pmv2)) SetThreadDpiAwarenessContext(pmv2); }
      catch { }
    }
    [DllImport("dwmapi.dll")]
    public static extern int DwmSetWindowAttribute(IntPtr hwnd, int attr, ref int value, int size);
    [DllImport("user32.dll")]
    public static extern IntPtr MonitorFromPoint(POINT pt, uint flags);
    [DllImport("shcore.dll")]
    public static extern int GetDpiForMonitor(IntPtr hMon, int type, out uint dpiX, out uint dpiY);
    public struct POINT { public int X; public int Y; }

    public static float ScaleFor(Rectangle bounds) {
      try {
        // The monitor is the one under the centre of the window. Flag 2 picks the nearest monitor
        // when the point lies off every screen.
        IntPtr mon = MonitorFromPoint(new POINT { X = bounds.X + bounds.Width / 2, Y = bounds.Y + bounds.Height / 2 }, 2);
        uint dx, dy;
        // 96 DPI is 100%, so 144 DPI gives 1.5.
        if (GetDpiForMonitor(mon, 0, out dx, out dy) == 0 && dx > 0) return dx / 96f;
      } catch { }
      return 1f;
    }
    public static void DarkTitle(IntPtr h, bool dark) {
      try {
        int v = dark ? 1 : 0;
        // Attribute 20 sets a dark title bar and 33 the corner preference. Failures are ignored,
        // so older Windows simply keeps its defaults.
        DwmSetWindowAttribute(h, 20, ref v, 4);
        int rounded = 2; // round corners
        DwmSetWindowAttribute(h, 33, ref rounded, 4);
      } catch { }
    }
    // Windows' app mode, which follows the app theme setting: the colours the
    // Settings app uses, used here when the app is told to follow the system.
    public static bool AppsDark() {
      try {
        using (Microsoft.Win32.RegistryKey k = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Themes\Personalize")) {
          object v = k == null ? null : k.GetValue("AppsUseLightTheme");
          // A value of 0 means apps use the dark theme. A missing key or a value of another type
          // counts as light.
          if (v is int) return ((int) v) == 0;
        }
      } catch { }
      return false;
    }

    // The signed in person's name: Windows' full name for them, falling back to
    // the account name.
    [DllImport("secur32.dll", CharSet = CharSet.Unicode)]
    private static extern bool GetUserNameEx(int format, StringBuilder name, ref uint size);
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct USER_INFO_10 { public string name; public string comment; public string usrComment; public string fullName; }
    [DllImport("netapi32.dll", CharSet = CharSet.Unicode)]
    private static extern int NetUserGetInfo(string server, string user, int level, out IntPtr buf);
    [DllImport("netapi32.dll")]
    private static extern int NetApiBufferFree(IntPtr buf);
    public static string UserName() {
      try {
        StringBuilder b = new StringBuilder(256);
        // The buffer size is passed in characters. NameDisplay can come back empty for a local
        // account, and then the account's full name is tried.
        uint n = (uint) b.Capacity;
        if (GetUserNameEx(3 /* NameDisplay */, b, ref n) && b.ToString().Trim().Length > 0)
          return b.ToString().Trim();
      } catch { }
      try {
        IntPtr p;
        if (NetUserGetInfo(null, Environment.UserName, 10, out p) == 0 && p != IntPtr.Zero) {
          try {
            USER_INFO_10 u = (USER_INFO_10) Marshal.PtrToStructure(p, typeof(USER_INFO_10));
            if (!string.IsNullOrEmpty(u.fullName) && u.fullName.Trim().Length > 0)
              return u.fullName.Trim();
          } finally { NetApiBufferFree(p); }
        }
      } catch { }
      // Falls back to the account name, and never returns null.
      return Environment.UserName ?? string.Empty;
    }

    // One place for everything the app keeps on the computer.
    public static string DataDir {
      get {
        string d = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "IxdeTec");
        try { Directory.CreateDirectory(d); } catch { }
        return d;
      }
    }
    public static string SubDir(string name) {
      string d = Path.Combine(DataDir, name);
      try { Directory.CreateDirectory(d); } catch { }
      return d;
    }
    // Appends to the log are serialised: two writers at one file lose whole lines.
    private static readonly object logLock = new object();
    public static void Log(string msg) {
      try {
        // The lock only covers threads in this process.
        lock (logLock)
          File.AppendAllText(Path.Combine(DataDir, "log.txt"),
            DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "  " + LogScrub.Clean(msg) + Environment.NewLine);
      } catch { }
    }
    // A failure to start what was asked for is logged and never reaches the caller.
    public static void Open(string target) {
      try { Process.Start(target); }
      catch (Exception ex) { Log("Open link: " + ex.Message); }
    }
    public static void ShowInFolder(string file) {
      try { Process.Start("explorer.exe", "/select,\"" + file + "\""); }
      catch (Exception ex) { Log("Show in folder: " + ex.Message); }
    }
    public static string Iso(DateTime d) { return d.ToString("yyyy-MM-dd'T'HH:mm:ss", CultureInfo.InvariantCulture); }
  }

  // Nothing an error put in the log (a drive path or an address) is kept there
  // as it was. Scrubbing happens on append, which covers every caller.
  public static class LogScrub {
    /// <summary>
    /// Drive paths are replaced before UNC paths, and both before e-mail addresses, because a path
    /// can itself contain an @.
    /// </summary>
    private static readonly Regex DrivePath = new Regex(@"[A-Za-z]:\\[^""'<>|\r\n]*", RegexOptions.Compiled);
    private static readonly Regex UncPath = new Regex(@"\\\\[^\\\s""']+\\[^""'<>|\r\n]*", RegexOptions.Compiled);
    private static readonly Regex Email = new Regex(@"[\w.+-]+@[\w-]+\.[\w.-]+", RegexOptions.Compiled);
    public static string Clean(string msg) {
      if (string.IsNullOrEmpty(msg)) return msg;
      string s = DrivePath.Replace(msg, PathWord);
      s = UncPath.Replace(s, PathWord);
      s = Email.Replace(s, "[email]");
      return s;
    }
    private static string PathWord(Match m) {
      string ext = string.Empty;
      // Trailing spaces, dots, commas and brackets are stripped first, because the pattern may
      // take in the punctuation of the sentence around the path.
      try { ext = Path.GetExtension(m.Value.TrimEnd(' ', '.', ',', ')')); } catch { }
      // An extension of up to six characters is kept as a hint. For example "C:\a\b.docx" becomes
      // "[a docx file path]".
      return "[a " + (ext.Length > 0 && ext.Length <= 6 ? ext.TrimStart('.') + " " : string.Empty) + "file path]";
    }
  }

  public static class Settings {
    public const int MaxRecents = 12;
    private static JavaScriptSerializer NewSerializer() {
      return new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
    }
    private static string FilePath { get { return Path.Combine(Native.DataDir, "settings.json"); } }
    public static Dictionary<string, object> Load() {
      // An IOException, such as a file briefly held by another writer, is tried again, three times
      // in all. Any other error gives empty settings at once.
      readFailed = false;
      for (int attempt = 0; attempt < 3; attempt++) {
        try {
          if (!File.Exists(FilePath)) return new Dictionary<string, object>();
          string text = Vault.ReadText(FilePath);
          Dictionary<string, object> d = json.Deserialize<Dictionary<string, object>>(text);
          return d ?? new Dictionary<string, object>();
        } catch (IOException) {
          Thread.Sleep(60);
        } catch (Exception ex) {
          Native.Log("Settings not read: " + ex.Message);
          return new Dictionary<string, object>();
        }
      }
      readFailed = true;
      return new Dictionary<string, object>();
    }
    private static void Write(Dictionary<string, object> d) {
      string tmp = FilePath + ".tmp";
      for (int attempt = 0; attempt < 3; attempt++) {
        try {
          File.WriteAllBytes(tmp, Vault.TextBytes(json.Serialize(d)));
          // File.Replace swaps the finished temporary file in whole, so a reader never sees a
          // half-written settings file.
          if (File.Exists(FilePath)) File.Replace(tmp, FilePath, null);
          else File.Move(tmp, FilePath);
          return;
        } catch (IOException) {
          Thread.Sleep(80);
        } catch (Exception ex) {
          Native.Log("Settings not saved: " + ex.Message);
          return;
        }
      }
      // Reached only after all three tries fail with an IOException. A success or any other
      // failure has already returned.
      try { File.Delete(tmp); } catch { }
    }
    // A change is applied under a lock shared with the other Writer windows,
    // against a fresh read of the file, so two windows can never write the
    // file out from a stale copy and undo what the other changed.
    public delegate void Change(Dictionary<string, object> d);
    public static void Update(Change change) {
      // A named mutex in the Local namespace is shared by every process in the same session.
      using (Mutex gate = new Mutex(false, @"Local\IxdeTec.Settings")) {
        bool held = false;
        // After two seconds the change goes ahead anyway, without the lock. An abandoned mutex is
        // still held by this thread, so it must be released too.
        try { held = gate.WaitOne(2000); }
        catch (AbandonedMutexException) { held = true; }
        try {
          Dictionary<string, object> d = Load();
          if (readFailed) { Native.Log("Settings change not applied: the file could not be read"); return; }
          change(d);
          Write(d);
        } catch (Exception ex) {
          Native.Log("Settings change: " + ex.Message);
        } finally {
          if (held) {
            try { gate.ReleaseMutex(); } catch { }
          }
        }
      }
    }
    // Rewrite a plain settings file in the locked form; a locked file is left alone.
    public static bool LockIfPlain() {
      try {
        if (!File.Exists(FilePath)) return false;
        byte[] head = new byte[Vault.Magic.Length];
        using (FileStream fs = new FileStream(FilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete)) {
          // A file shorter than the marker cannot be checked and is left as it is.
          if (fs.Read(head, 0, head.Length) < head.Length) return false;
        }
        if (Vault.IsLocked(head)) return false;
        // An empty change still reads the file and writes it back, and that write is what stores
        // it in the locked form.
        Update(delegate(Dictionary<string, object> d) { });
        return true;
      } catch (Exception ex) {
        Native.Log("Settings not locked: " + ex.Message);
        return false;
      }
    }
    public static string Str(string key, string fallback) {
      Dictionary<string, object> d = Load();
      object v;
      return d.TryGetValue(key, out v) && v is string ? (string) v : fallback;
    }
    public static void Set(string key, object value) {
      Update(delegate(Dictionary<string, object> d) { d[key] = value; });
    }
    // A recovered piece's noted path is used only when it is a path or nothing; false when refused.
    public static bool Validate(object value, Action then) {
      if (value == null || value is string) { then(); return true; }
      Native.Log("Recovered path refused: " + value.GetType().Name);
      return false;
    }
    public static string LastFolder() {
      string f = Str("lastFolder", string.Empty);
      if (f.Length > 0 && Directory.Exists(f)) return f;
      return Environment.GetFolderPath(Environment.SpecialFolder.Personal);
    }
    public static void RememberFolderOf(string file) {
      try { string dir = Path.GetDirectoryName(file); if (!string.IsNullOrEmpty(dir)) Set("lastFolder", dir); } catch { }
    }
    private static List<string> RecentPaths(Dictionary<string, object> d) {
      List<string> list = new List<string>();
      object v;
      if (d.TryGetValue("recents", out v) && v is System.Collections.IEnumerable && !(v is string))
        foreach (object o in (System.Collections.IEnumerable) v) {
          string p = o as string;
          if (p != null && p.Length > 0) list.Add(p);
        }
      return list;
    }
    public static void AddRecent(string path) {
      Update(delegate(Dictionary<string, object> d) {
        List<string> list = RecentPaths(d);
        // Paths are compared ignoring case, as Windows does, so one file never takes two rows. The
        // newest goes first and the list is cut at MaxRecents.
        list.RemoveAll(p => string.Equals(p, path, StringComparison.OrdinalIgnoreCase));
        list.Insert(0, path);
        if (list.Count > MaxRecents) list.RemoveRange(MaxRecents, list.Count - MaxRecents);
        d["recents"] = list;
        Dictionary<string, object> opened = new Dictionary<string, object>();
        object ov;
        // The opened times are kept only for paths still on the list, so they cannot pile up past
        // MaxRecents.
        if (d.TryGetValue("recentOpened", out ov) && ov is Dictionary<string, object>)
          foreach (KeyValuePair<string, object> kv in (Dictionary<string, object>) ov)
            if (list.Exists(x => string.Equals(x, kv.Key, StringComparison.OrdinalIgnoreCase)))
              opened[kv.Key] = kv.Value;
        // Any key for this path in another letter case is dropped first, so the entry under the
        // new spelling is the only one.
        foreach (string k in new List<string>(opened.Keys))
          if (string.Equals(k, path, StringComparison.OrdinalIgnoreCase)) opened.Remove(k);
        opened[path] = Native.Iso(DateTime.Now);
        d["recentOpened"] = opened;
      });
    }
    public static string RecentOpened(string path) {
      object ov;
      Dictionary<string, object> d = Load();
      if (d.TryGetValue("recentOpened", out ov) && ov is Dictionary<string, object>)
        foreach (KeyValuePair<string, object> kv in (Dictionary<string, object>) ov)
          if (string.Equals(kv.Key, path, StringComparison.OrdinalIgnoreCase))
            return Convert.ToString(kv.Value);
      return string.Empty;
    }
    public static void ForgetRecent(string path) {
      Update(delegate(Dictionary<string, object> d) {
        List<string> list = RecentPaths(d);
        list.RemoveAll(p => string.Equals(p, path, StringComparison.OrdinalIgnoreCase));
        d["recents"] = list;
      });
    }
    public static List<string> Recents() { return RecentPaths(Load()); }
    public static Rectangle Bounds(out bool maximised) {
      Dictionary<string, object> d = Load();
      object v;
      maximised = d.TryGetValue("maximised", out v) && v is bool && (bool) v;
      Rectangle r = Rectangle.Empty;
      if (d.TryGetValue("bounds", out v) && v is string) {
        string[] p = ((string) v).Split(',');
        int x, y, w, h;
        if (p.Length == 4 && int.TryParse(p[0], out x) && int.TryParse(p[1], out y) && int.TryParse(p[2], out w) && int.TryParse(p[3], out h))
          r = new Rectangle(x, y, w, h);
      }
      return r;
    }
    public static void SaveBounds(Rectangle r, bool maximised) {
      string s = r.X + "," + r.Y + "," + r.Width + "," + r.Height;
      Update(delegate(Dictionary<string, object> d) {
        d["bounds"] = s;
        d["maximised"] = maximised;
      });
    }
    private static readonly JavaScriptSerializer json = NewSerializer();
    // Set when the last Load on this thread gave up on a file still held after its retries.
    [ThreadStatic] private static bool readFailed;
  }

  public static class Files {
    public const string DocxFilter = "Word documents (*.docx)|*.docx";
    public const string LockedMessage = "The file is open in another program, so it was not saved. Writer will try again.";
    public static string TemplatesDir { get { return Native.SubDir("templates"); } }
    public static string SafetyDir { get { return Native.SubDir("safety"); } }
    // Removes a leftover temporary file, but only while the document itself is
    // there and not empty.
    public static void TidyTmp(string path) {
      try {
        string tmp = path + ".writer-tmp";
        // A missing or zero-length document may mean the temporary file is the only good copy
        // left, so it is kept.
        if (!File.Exists(tmp) || !File.Exists(path) || new FileInfo(path).Length == 0) return;
        if (TryDeleteTmp(tmp)) return;
        // Still held at that moment: keep trying in the background for a while.
        Thread t = new Thread(delegate() {
          // Fifteen tries two seconds apart give about thirty seconds before it gives up and logs.
          for (int i = 0; i < 15; i++) {
            Thread.Sleep(2000);
            lock (writeLock) {
              try {
                // The checks are made again under the write lock, because a save may have started,
                // replaced or removed the file since the last try.
                if (!File.Exists(tmp) || !File.Exists(path) || new FileInfo(path).Length == 0) return;
              } catch { return; }
              if (TryDeleteTmp(tmp)) return;
            }
          }
          Native.Log("Could not remove " + Path.GetFileName(tmp) + " (held by another program)");
        });
        t.IsBackground = true;
        t.Start();
      } catch { }
    }
    private static bool TryDeleteTmp(string tmp) {
      try {
        File.SetAttributes(tmp, FileAttributes.Normal);
        File.Delete(tmp);
        return !File.Exists(tmp);
      } catch { return false; }
    }
    // Reads a file in one go, sharing it with anything already writing to it.
    // .docx paths have their leftover temporary file tidied first, and a read
    // that comes up short is reported instead of returned.
    public static byte[] ReadAll(string path) {
      if (path.EndsWith(".docx", StringComparison.OrdinalIgnoreCase)) TidyTmp(path);
      using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete)) {
        byte[] data = new byte[fs.Length];
        int read = 0;
        while (read < data.Length) {
          int n = fs.Read(data, read, data.Length - read);
          if (n <= 0) break;
          read += n;
        }
        // A file that grows or shrinks while it is being read is reported, not handed back cut
        // off.
        if (read != data.Length) throw new IOException("The file changed while it was being read.");
        return data;
      }
    }
    public static Dictionary<string, object> FileMessage(string path) {
      string full = Path.GetFullPath(path);
      byte[] bytes = ReadAll(full);
      Dictionary<string, object> m = Msg.Of("file");
      m["path"] = full;
      m["name"] = Path.GetFileName(full);
      m["b64"] = Convert.ToBase64String(bytes);
      m["modified"] = Native.Iso(File.GetLastWriteTime(full));
      m["hash"] = Guard.Hash(bytes);
      // The hash goes with the record of the open, so it needs no second read.
      Guard.LogWrite("opened", full, "open", bytes.Length, null, (string) m["hash"]);
      Settings.AddRecent(full);
      return m;
    }
    // What a person is told when a chosen file cannot be opened: a missing file
    // gets the message for the thing that actually happened, not a general one.
    public static string OpenProblem(string path, Exception ex) {
      // A file that no longer exists gets the not-found message, whatever exception came up.
      if (ex is FileNotFoundException || ex is DirectoryNotFoundException || (path != null && !File.Exists(path)))
        return "That file could not be found. It may have been moved, renamed or deleted.";
      if (ex is UnauthorizedAccessException)
        return "Windows did not allow Writer to open that file.";
      return "That file could not be opened.";
    }
    public static string Write(string path, byte[] data) { return Write(path, data, false); }
    // A copy under its own name, written once through the same checked temporary file, with no
    // safety version of what it replaces; a failure throws.
    public static void WriteOnce(string path, byte[] data) {
      string wrong = Problem(path, data);
      if (wrong != null) throw new InvalidDataException(wrong);
      lock (writeLock) {
        string tmp = path + ".writer-tmp";
        try {
          WriteDurable(tmp, data);
          if (File.Exists(path)) File.Replace(tmp, path, null); else File.Move(tmp, path);
        } finally { try { if (File.Exists(tmp)) File.Delete(tmp); } catch { } }
      }
    }
    // A system message fit to show: no paths, one line.
    public static string Plain(string message) {
      return LogScrub.Clean((message ?? string.Empty).Replace("\r", " ").Replace("\n", " ").Trim());
    }
    // Another program holds the file, either by refusing to share it (a sharing
    // violation) or by holding it locked (a lock violation).
    private static bool IsLocked(Exception ex) {
      if (ex is UnauthorizedAccessException) return false;
      IOException io = ex as IOException;
      if (io == null) return false;
      // The low 16 bits of the HResult carry the Win32 error: 32 is a sharing violation, 33 a lock
      // violation, 1175 a refused replace. For example 0x80070020 gives 32.
      int code = io.HResult & 0xFFFF;
      return code == 32 || code == 33 || code == 1175;
    }
    public static string Write(string path, byte[] data, bool forceVersion) {
      // Pending counts saves started but not finished, including ones waiting for the lock. The
      // decrement sits in the outer finally, so an early return or a throw still lowers it.
      Interlocked.Increment(ref pending);
      try {
        // One save at a time across every window thread. The background tidy takes the same lock,
        // so it can never delete the temporary file while a save is using it.
        lock (writeLock) {
          // A guard first: nothing that is not a finished document with its
          // main part intact ever goes down, whoever sent it.
          string wrong = Problem(path, data);
          if (wrong != null) { Native.Log("Save stopped: " + wrong); return "Writer found a problem in what it was about to save (" + wrong + "), so the file was not changed. Your words are still in Writer: use Save a copy to keep them in another file."; }
          Versions.BeforeSave(path, forceVersion);
          string tmp = path + ".writer-tmp";
          Exception last = null;
          // Up to four tries, half a second apart after the first, so a file held briefly by
          // another program can still be saved. Only a lock leads to another try; every other
          // failure ends the loop at once.
          for (int attempt = 0; attempt < 4; attempt++) {
            if (attempt > 0) Thread.Sleep(500);
            try {
              WriteDurable(tmp, data);
              if (File.Exists(path)) {
                // A refusal caused by a lock is thrown on to the retry loop, so it is tried again
                // instead of being copied over a file another program holds.
                try { File.Replace(tmp, path, null); }
                catch (IOException orig) {
                  // A Replace that is refused for a reason other than a lock
                  // falls back to copying over the file.
                  if (IsLocked(orig)) throw;
                  Native.Log("Replace refused, copying instead: " + orig.Message);
                  File.Copy(tmp, path, true);
                  // The copy is checked by size before the temporary file goes, so a short copy
                  // keeps the verified bytes in the temporary file until the cleanup below.
                  if (new FileInfo(path).Length != data.Length) throw new IOException("The copy over the file came out a different size.");
                  File.Delete(tmp);
                }
              } else {
                File.Move(tmp, path);
              }
              TidyTmp(path);
              Native.Log("File write: " + Path.GetFileName(path) + " | " + data.Length + " bytes | " + Guard.Short(Guard.Hash(data)));
              return null;
            } catch (Exception ex) {
              last = ex;
              // If the document is gone but the written copy is still there,
              // the copy takes its place.
              try { if (!File.Exists(path) && File.Exists(tmp)) { File.Move(tmp, path); return null; } } catch { }
              try { if (File.Exists(tmp)) File.Delete(tmp); } catch { }
              if (!IsLocked(ex)) break;
            }
          }
          Native.Log("Save failed: " + (last == null ? string.Empty : last.GetType().Name + " " + last.Message));
          if (last != null && IsLocked(last))
            return LockedMessage;
          // Each cause that can be told apart gets its own message.
          try {
            if (File.Exists(path) && (File.GetAttributes(path) & FileAttributes.ReadOnly) != 0)
              return "This file is marked read-only, so it was not saved. Your words are still in Writer: use Save a copy to save them in another file.";
          } catch { }
          if (last is UnauthorizedAccessException)
            return "Windows did not allow Writer to save into that folder, so it was not saved. Your words are still in Writer: use Save a copy to save them somewhere else.";
          int err = last == null ? 0 : last.HResult & 0xFFFF;
          // 112 and 39 are the Win32 codes for a full disk.
          if (err == 112 || err == 39)
            return "The drive is full, so the file was not saved. Your words are still in Writer. Free some space and Writer saves again, or use Save a copy to save them on another drive.";
          if (last is DirectoryNotFoundException || last is DriveNotFoundException || err == 3 || err == 21 || err == 53 || err == 64 || err == 67 || err == 1231)
            return "The drive or folder for this file cannot be reached just now (a USB stick taken out, or the network or OneDrive offline), so it was not saved. Your words are still in Writer, and Writer tries again; Save a copy saves them somewhere else.";
          return "The file could not be saved" + (last != null ? ": " + last.Message : ".");
        }
      } finally {
        Interlocked.Decrement(ref pending);
      }
    }
    // The bytes are read back after they reach the disk: a save that writes
    // short (a drive filling up, a network copy cut off) is caught here and
    // reported, instead of quietly replacing the file with a damaged one.
    private static void WriteDurable(string tmp, byte[] data) {
      // WriteThrough together with Flush(true) makes the bytes reach the disk before the file is
      // read back, not just the cache.
      using (FileStream fs = new FileStream(tmp, FileMode.Create, FileAccess.Write, FileShare.None, 65536, FileOptions.WriteThrough)) {
        fs.Write(data, 0, data.Length);
        fs.Flush(true);
      }
      // The read back goes through ReadAll, so a read that comes up short throws here too.
      byte[] back = ReadAll(tmp);
      if (back.Length != data.Length) throw new IOException("The file written to the drive came out a different size.");
      for (int i = 0; i < back.Length; i++)
        if (back[i] != data[i]) throw new IOException("The file written to the drive did not read back the same.");
    }
    // Only a finished Word document with its main part present gets past this:
    // the reason it may not be written, or null when it may.
    public static string Problem(string path, byte[] data) {
      // Only .docx paths are checked; any other path, or a null one, is always allowed through.
      if (path == null || !path.EndsWith(".docx", StringComparison.OrdinalIgnoreCase)) return null;
      // Every zip file starts with the bytes P and K. Anything under 100 bytes is too small to be
      // a complete document.
      if (data == null || data.Length < 100 || data[0] != 0x50 || data[1] != 0x4B) return "it is not a Word file";
      byte[] doc;
      try {
        // The main part is read with a cap of 256 MiB (256 << 20 = 268435456 bytes).
        using (MemoryStream ms = new MemoryStream(data)) doc = DocxStatus.ReadEntry(ms, "word/document.xml", 256u << 20);
      } catch (Exception ex) { return "its main part could not be read: " + ex.Message; }
      if (doc == null) return "its main part is missing";
      try {
        // DTDs are refused and no outside resolver is used, so parsing can reach nothing beyond
        // these bytes. The empty loop just walks every node to prove the XML is well formed.
        XmlReaderSettings s = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null, CheckCharacters = true };
        using (MemoryStream ms = new MemoryStream(doc)) using (XmlReader r = XmlReader.Create(ms, s)) while (r.Read()) { }
      } catch (Exception ex) { return "its main part is not well formed: " + ex.Message; }
      return null;
    }
    // -- Templates: a copy the app's folder keeps, so deleting or replacing the
    // original outside the app never takes a template away.
    public static string AddTemplate(string source) {
      string dest = Unique(TemplatesDir, Path.GetFileName(source));
      // The copy refuses to overwrite, although Unique has already picked a free name.
      File.Copy(source, dest, false);
      return dest;
    }
    public static List<object> Templates() {
      List<object> list = new List<object>();
      try {
        string[] files = Directory.GetFiles(TemplatesDir, "*.docx");
        Array.Sort(files, StringComparer.CurrentCultureIgnoreCase);
        foreach (string f in files) {
          string name = Path.GetFileName(f);
          // Names starting with "~$" are Word's owner files, not templates.
          if (name.StartsWith("~$")) continue;
          Dictionary<string, object> m = new Dictionary<string, object>();
          m["path"] = f; m["name"] = name;
          list.Add(m);
        }
      } catch (Exception ex) { Native.Log("Templates: " + ex.Message); }
      return list;
    }
    // A recent that has gone missing still gets a row, so it can be taken off
    // the list.
    public static List<object> Recents() {
      List<object> list = new List<object>();
      foreach (string path in Settings.Recents()) {
        Dictionary<string, object> m = new Dictionary<string, object>();
        bool exists = false; string modified = string.Empty; string folder = string.Empty;
        try {
          exists = File.Exists(path);
          if (exists) modified = Native.Iso(File.GetLastWriteTime(path));
          string dir = Path.GetDirectoryName(path);
          folder = string.IsNullOrEmpty(dir) ? string.Empty : Path.GetFileName(dir.TrimEnd('\\', '/'));
          if (folder.Length == 0 && !string.IsNullOrEmpty(dir)) folder = dir; // a drive root has no folder name
        } catch { }
        string name = path; // a path that .NET won't take still gets a row, with the whole path as its name
        try { name = Path.GetFileName(path); } catch { }
        m["path"] = path; m["name"] = name; m["folder"] = folder;
        m["modified"] = modified; m["opened"] = Settings.RecentOpened(path);
        m["exists"] = exists;
        m["status"] = exists ? DocxStatus.Of(path) : string.Empty;
        list.Add(m);
      }
      return list;
    }
    public static string Unique(string dir, string name) {
      string candidate = Path.Combine(dir, name);
      if (!File.Exists(candidate)) return candidate;
      string stem = Path.GetFileNameWithoutExtension(name), ext = Path.GetExtension(name);
      // From " (2)" up to " (999)"; after that a random six-character suffix ends the search.
      for (int i = 2; i < 1000; i++) {
        candidate = Path.Combine(dir, stem + " (" + i + ")" + ext);
        if (!File.Exists(candidate)) return candidate;
      }
      return Path.Combine(dir, stem + " " + Guid.NewGuid().ToString("N").Substring(0, 6) + ext);
    }
    public static string CleanName(string name) {
      if (string.IsNullOrEmpty(name)) name = "Document";
      try { name = Path.GetFileName(name); } catch { }
      foreach (char c in Path.GetInvalidFileNameChars()) name = name.Replace(c, ' ');
      // Windows does not allow trailing dots or spaces in a file name. A name that ends up empty
      // falls back to "Document".
      name = name.Trim().TrimEnd('.');
      if (name.Length == 0) name = "Document";
      if (!name.EndsWith(".docx", StringComparison.OrdinalIgnoreCase)) name += ".docx";
      return name;
    }
    private static readonly object writeLock = new object();
    private static int pending;
    public static int Pending { get { return Interlocked.CompareExchange(ref pending, 0, 0); } }
  }
}
