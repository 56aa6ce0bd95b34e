/*
 * Starts the desktop program by finding the install folder, noting this version in settings, and
 * choosing one document to open. That document comes from the command line, from an ixdetec: link,
 * or else from the reopen list. The code then installs error logging, checks that the editor page,
 * the WebView2 loader and the runtime are present, and finally hands the document to a running
 * copy or opens the tabbed window. Dir must be set first, because LoadIcon and CheckWebView build
 * every path from it. A failed link carries its problem text through to Tabs.Run and skips both
 * the reopen list and the handoff.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;

namespace IxdeTec
{
    public static class App
    {
        public const string Name = "IxdeTec";
        public const string Version = "0.6.0";
        public const string Ver = Version;

        /// <summary>
        /// Set once by Run from the assembly's folder; if that fails it stays empty, and paths
        /// combined with it become relative to the current directory.
        /// </summary>
        public static string Dir = string.Empty;

        /// <summary>
        /// Cached by LoadIcon; while the file is missing it stays null, so every call looks again.
        /// </summary>
        private static Icon icon;

        // From settings (App.NoteStart): whether Writer has opened before, and which version it opened last.
        public static bool UsedBefore;
        public static string LastVersion = string.Empty;

        // Links with this scheme (ixdetec:open?path=…) open a document.
        public const string Scheme = "ixdetec";

        /// <summary>
        /// UsedBefore is true when any of the three keys exists. LastVersion keeps the value from
        /// the previous run, and the setting is written only when it differs. If this fails, the
        /// failure is logged and the fields keep their defaults.
        /// </summary>
        private static void NoteStart()
        {
            try
            {
                Dictionary<string, object> s = Settings.Load();
                LastVersion = Msg.S(s, "lastVersion");
                UsedBefore = s.ContainsKey("recents") || s.ContainsKey("bounds") || s.ContainsKey("lastFolder");
                if (LastVersion != Version) Settings.Set("lastVersion", Version);
            }
            catch (Exception e) { Native.Log("Start not noted: " + e.Message); }
        }

        public static Icon LoadIcon()
        {
            if (icon != null) return icon;
            try
            {
                string ico = Path.Combine(Dir, "Writer.ico");
                // Asks for the 32 by 32 image from the .ico file.
                if (File.Exists(ico)) icon = new Icon(ico, 32, 32);
            }
            catch (Exception e) { Native.Log("Icon: " + e.Message); }
            return icon;
        }

        public static void Run(string[] args)
        {
            try
            {
                // Use Assembly.Location rather than AppDomain.BaseDirectory: the .NET host doesn't always start in the exe's folder.
                if (string.IsNullOrEmpty(Dir))
                {
                    try { Dir = Path.GetDirectoryName(typeof(App).Assembly.Location) ?? string.Empty; }
                    catch { Dir = string.Empty; }
                }

                // Give the windows their own taskbar grouping; before any window.
                AppId.Apply();

                // Remember the app version before anything else this run.
                NoteStart();

                // A document name on the command line (a file association) or a link with this scheme.
                string open = null;
                // Set only by FromLink; non-null means a link was given but could not be followed.
                string problem = null;
                if (args != null)
                    foreach (string raw in args)
                    {
                        if (string.IsNullOrEmpty(raw)) continue;
                        // Outer quotes and spaces go, so ` "C:\a.docx" ` becomes C:\a.docx.
                        string a = raw.Trim().Trim('"');
                        if (a.Length == 0 || a.StartsWith("-")) continue;  // switches, not document names
                        if (a.StartsWith(Scheme + ":", StringComparison.OrdinalIgnoreCase))
                        {
                            open = FromLink(a, out problem);
                        }
                        else open = a;
                        // Only the first argument that is not a switch counts: for -x a.docx
                        // b.docx, open is a.docx.
                        break;
                    }
                if (open != null)
                {
                    // Resolves a relative name against the current directory; if that throws, the
                    // raw text is kept.
                    try { open = Path.GetFullPath(open); } catch { }
                }
                // Nothing given: take what was left to reopen. The first opens in this window, the
                // others each in a window of their own.
                else if (problem == null)
                {
                    // Reached only with no document and no failed link, so a bad link never pulls
                    // in old documents.
                    List<string> again = Reopen.Take();
                    if (again.Count > 0) open = again[0];
                    for (int i = 1; i < again.Count; i++) Reopen.StartWindow(again[i]);
                }

                // With CatchException, errors on the window thread go to ThreadException, which
                // only logs them, so the window keeps running; other threads reach the domain
                // handler below.
                try { Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException); } catch { }
                Application.ThreadException += delegate(object s, ThreadExceptionEventArgs e)
                    { Native.Log("Window error: " + e.Exception); };
                AppDomain.CurrentDomain.UnhandledException += delegate(object s, UnhandledExceptionEventArgs e)
                    { Native.Log("Error: " + e.ExceptionObject); };

                // Both happen before any window exists, since visual styles must be enabled before
                // the first form is made.
                Native.EnableDpi();
                try { Application.EnableVisualStyles(); } catch { }

                // Null means every check passed; otherwise the text is a reason that fits into the
                // sentence shown.
                string need = CheckWebView();
                if (need != null)
                {
                    Native.Log("Writer cannot start: " + need);
                    MessageBox.Show(
                        "IxdeTec could not start: " + need + ".\r\n\r\n" +
                        "Writer uses the Microsoft Edge WebView2 Runtime, which Windows 11 normally includes. Reinstalling Writer may help.\r\n\r\n" +
                        "Details are in " + Path.Combine(Native.DataDir, "log.txt"),
                        Name, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }

                // Already running: hand the document to that window and leave. A failed link opens its own window to say why.
                if (problem == null && Tabs.HandOff(open)) return;

                Tabs.Run(open, problem);
            }
            catch (Exception e)
            {
                Native.Log("Writer stopped: " + e);
                try
                {
                    MessageBox.Show("IxdeTec stopped because of a problem:\r\n\r\n" + e.Message +
                        "\r\n\r\nDetails are in " + Path.Combine(Native.DataDir, "log.txt"),
                        Name, MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                catch { }
            }
        }

        // ixdetec:open?path=C%3a%5c…  ->  the document's path, or null with the problem to show.
        public static string FromLink(string link, out string problem)
        {
            // Starts with the general message. Each early null return keeps it unless a more
            // specific one replaces it, and only success clears it.
            problem = "Writer could not follow that link, so it opened on your advices.";
            try
            {
                string rest = link.Substring(Scheme.Length + 1).TrimStart('/');
                int q = rest.IndexOf('?');
                string verb = (q < 0 ? rest : rest.Substring(0, q)).TrimEnd('/');
                // A link with no query, or any verb other than open, is rejected.
                if (!string.Equals(verb, "open", StringComparison.OrdinalIgnoreCase) || q < 0) return null;

                string given = null;
                foreach (string part in rest.Substring(q + 1).Split('&'))
                {
                    int eq = part.IndexOf('=');
                    // Parts with no name before = are skipped; if path appears twice, the last one
                    // wins.
                    if (eq <= 0 || !string.Equals(part.Substring(0, eq), "path", StringComparison.OrdinalIgnoreCase)) continue;
                    // Plus signs turn into spaces before unescaping, so C%3A%5Cmy+notes.docx gives
                    // C:\my notes.docx, while %2B still gives a literal plus.
                    given = Uri.UnescapeDataString(part.Substring(eq + 1).Replace('+', ' '));
                }
                if (string.IsNullOrEmpty(given)) return null;

                given = given.Trim();
                if (given.EndsWith("/") && !given.EndsWith(".docx", StringComparison.OrdinalIgnoreCase)) given = given.TrimEnd('/');
                // Only a drive-letter path such as C:\x or C:/x passes; UNC paths, relative names
                // and a bare C:\ are rejected.
                if (given.Length < 4 || !char.IsLetter(given[0]) || given[1] != ':' || (given[2] != '\\' && given[2] != '/')) return null;

                // Normalises forward slashes and .. segments before the extension and existence
                // checks.
                given = Path.GetFullPath(given);
                if (!given.EndsWith(".docx", StringComparison.OrdinalIgnoreCase))
                {
                    problem = "Writer opens Word documents (.docx), so it opened on your advices.";
                    return null;
                }
                if (!File.Exists(given))
                {
                    problem = "The advice in that link could not be found. It may have been moved, renamed or deleted.";
                    return null;
                }
                problem = null;
                return given;
            }
            catch (Exception e) { Native.Log("Link not followed: " + e.Message); return null; }
        }

        /// <summary>
        /// Runs the checks in order and returns the first failure as text, or null when all pass.
        /// </summary>
        private static string CheckWebView()
        {
            try
            {
                if (!File.Exists(Path.Combine(Dir, Path.Combine("ui", "index.html")))) return "its editor page (ui\\index.html) is missing";
                string arch = (Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE") ?? string.Empty).ToUpperInvariant();
                // An ARM64 machine takes the arm64 folder; otherwise the pointer size picks x64
                // for 8 bytes and x86 for 4.
                string rid = arch == "ARM64" ? "win-arm64" : (IntPtr.Size == 8 ? "win-x64" : "win-x86");
                string loader = Path.Combine(Dir, Path.Combine("runtimes", Path.Combine(rid, Path.Combine("native", "WebView2Loader.dll"))));
                if (!File.Exists(loader)) return "WebView2Loader.dll for " + rid + " is missing";
                // Loads the loader from its full path before any WebView2 call; the Win32 error
                // number goes into the message.
                if (Native.LoadLibrary(loader) == IntPtr.Zero) return "WebView2Loader.dll did not load (" + Marshal.GetLastWin32Error() + ")";
                string ver = RuntimeVersion();
                if (string.IsNullOrEmpty(ver)) return "the WebView2 Runtime is not installed";
                return null;
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        private static string RuntimeVersion()
        {
            // Passing null for both arguments asks about the installed runtime; an exception here
            // is caught by CheckWebView and its message is shown.
            return CoreWebView2Environment.GetAvailableBrowserVersionString(null, null);
        }
    }

    public interface IProtector
    {
        byte[] Protect(byte[] plain);
        byte[] Unprotect(byte[] locked);
    }
}
