using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Timer = System.Windows.Forms.Timer;

namespace IxdeTec
{
    // Tabs shares report windows between reports. One place knows which windows exist, which is showing,
    // and what the list looks like - a window, the Tab key, and a document handed over from another copy
    // all have to agree.
    public static class Tabs
    {
        public static readonly List<WriterWindow> All = new List<WriterWindow>();
        public static readonly List<TabGroup> Groups = new List<TabGroup>();
        // The area comes from which case folder the document is in, which this reads once and
        // remembers for a minute.
        static List<CaseLink.Area> areas;
        static DateTime areasAt = DateTime.MinValue;
        static readonly Dictionary<string, string> COL = new Dictionary<string, string>
        {
            { "orange", "#ff7a1a" }, { "green", "#22b35e" }, { "blue", "#2f86f6" }, { "violet", "#8b5cf6" },
            { "teal", "#12b5c9" }, { "red", "#ef3e4a" }, { "amber", "#f5b400" }, { "pink", "#ec4899" }
        };
        public static WriterWindow Active;
        static int seq;
        static int groupSeq;
        static ApplicationContext ctx;
        static int pipeErrors;
        static Mutex mutex;
        // A report being readied, not yet shown.
        static WriterWindow warming;
        static bool revealWhenReady;
        // While true the list of tabs is not saved - set once windows start closing.
        public static bool Frozen;

        // The list waiting to be written; if another change comes first, the newer one is written instead.
        static object pendingSession;
        static Timer sessionTimer;
        static bool restoring;

        public static void Rebased(string path, string from, string to)
        {
            WriterWindow[] all;
            // Copied under the lock so the windows can be walked while the list changes.
            lock (All) all = All.ToArray();
            foreach (WriterWindow w in all)
            {
                // One window failing does not stop the rest.
                try { w.Rebase(path, from, to); }
                catch { }
            }
        }

        static string PipeName
        {
            // Spaces are replaced so the user name fits in the pipe name. The pipe is per user.
            get { return @"IxdeTec.Tabs." + Environment.UserName.Replace(' ', '_'); }
        }

        // A second copy that finds the first one running hands its document across and stops, so a
        // report lands in the window already open rather than opening a second one. Returns false
        // when nothing else is there, and the caller carries on.
        public static bool HandOff(string path)
        {
            bool first;
            // Whoever creates this mutex first is the copy that listens. Later copies only hand
            // off.
            try { mutex = new Mutex(true, @"Local\IxdeTec.Tabs", out first); }
            catch (Exception ex) { Native.Log("Tabs mutex: " + ex.Message); return false; }
            if (first) return false;
            try
            {
                using (NamedPipeClientStream pipe = new NamedPipeClientStream(".", PipeName, PipeDirection.InOut))
                {
                    // Waits at most 2.5 seconds for the listener. A timeout throws, and this copy
                    // then opens on its own.
                    pipe.Connect(2500);
                    // A newline ends the message, so the listener knows where the path stops. An
                    // empty path just brings the running window forward.
                    byte[] body = Encoding.UTF8.GetBytes((path ?? string.Empty) + "\n");
                    pipe.Write(body, 0, body.Length);
                    pipe.Flush();
                    byte[] back = new byte[8];
                    System.Threading.Tasks.Task<int> got = pipe.ReadAsync(back, 0, back.Length);
                    // The listener replies "ok". No reply within 3 seconds means this copy opens
                    // its own window.
                    if (!got.Wait(3000)) { Native.Log("The open Writer did not answer in 3 s; opening a new window."); return false; }
                    return got.Result > 0;
                }
            }
            catch (Exception ex)
            {
                // If the other copy is not answering, just open this one.
                Native.Log("Tabs hand-off: " + ex.Message);
                return false;
            }
        }

        // Listen for documents handed over afterwards, and keep doing it.
        public static void Run(string path, string problem)
        {
            ctx = new ApplicationContext();
            WriterWindow first = null;
            // A previous session is restored only when nothing went wrong at start-up and the
            // setting allows it.
            if (problem == null && ReopenWanted()) first = Restore(path);
            if (first == null)
            {
                first = New(path, problem, null, null);
                Start(first);
                first.Show();
            }
            Heartbeat.Start(first);
            Listen();
            // Runs for as long as windows are open; Writer closes when the last one does.
            Application.Run(ctx);
        }

        static void Listen()
        {
            Thread t = new Thread(delegate()
            {
                while (true)
                {
                    try
                    {
                        // Only one connection at a time. A new server stream is made for each
                        // hand-off.
                        using (NamedPipeServerStream pipe = new NamedPipeServerStream(PipeName, PipeDirection.InOut, 1))
                        {
                            pipe.WaitForConnection();
                            StringBuilder instr = new StringBuilder();
                            byte[] buf = new byte[4096];
                            int n;
                            // A connection carries just a path or nothing at all, ended by a new line.
                            while ((n = pipe.Read(buf, 0, buf.Length)) > 0)
                            {
                                instr.Append(Encoding.UTF8.GetString(buf, 0, n));
                                if (instr.ToString().IndexOf('\n') >= 0) break;
                            }
                            string path = instr.ToString().Trim();
                            // Anything that is not a .docx path is treated as empty, so it only
                            // raises the window.
                            if (path.Length > 0 && !path.EndsWith(".docx", StringComparison.OrdinalIgnoreCase)) path = string.Empty;
                            byte[] ack = Encoding.ASCII.GetBytes("ok");
                            // The reply goes out before opening, so the sender is not kept waiting
                            // past its 3 seconds.
                            pipe.Write(ack, 0, ack.Length);
                            pipe.Flush();

                            // This runs on the listener thread. The open itself is marshalled to
                            // the target window's thread.
                            WriterWindow target = Active ?? (All.Count > 0 ? All[0] : null);
                            if (target != null && !target.IsDisposed)
                            {
                                string path0 = path;
                                target.BeginInvoke(new Action(delegate
                                {
                                    if (path0.Length > 0) Open(path0, target); else FrontNow(target);
                                }));
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Only the first few failures are logged; after that it waits longer between tries.
                        if (++pipeErrors <= 3) Native.Log("Tabs pipe: " + ex.Message);
                        // After three failures the retry interval goes from 0.5 to 5 seconds.
                        Thread.Sleep(pipeErrors > 3 ? 5000 : 500);
                    }
                }
            });
            t.IsBackground = true;
            t.Name = "Writer tabs";
            t.Start();
        }

        public static WriterWindow New(string path, string problem, string action, WriterWindow from)
        {
            WriterWindow w = new WriterWindow(path, problem);
            w.TabId = ++seq;
            w.TabAction = action;
            w.TabOpened = DateTime.Now;
            if (!string.IsNullOrEmpty(path))
            {
                w.TabPath = path;
                w.TabName = Path.GetFileNameWithoutExtension(path);
                w.TabAtHome = false;
            }
            // Same window group as the tab it came from - a report opened from another stays in
            // that one rather than opening in a second window.
            TabGroup g = from != null && !from.IsDisposed && from.Group != null ? from.Group : NewGroup();
            if (from != null && !from.IsDisposed)
            {
                // The size is known now, so the window starts where it is going.
                w.StartPosition = FormStartPosition.Manual;
                PlaceLike(w, from);
            }
            All.Add(w);
            w.Group = g;
            g.Tabs.Add(w);
            // The first tab of a group becomes its shown tab.
            if (g.Active == null) g.Active = w;
            // Paired with the closed handler, which removes the window again.
            w.Activated += delegate { WindowActivated(w); };
            w.FormClosed += delegate { Closed(w); };
            if (Active == null) Active = w;
            return w;
        }

        // A window brought forward by the user becomes the active tab; for a split window that is
        // the half that last had the focus.
        static void WindowActivated(WriterWindow w)
        {
            TabGroup g = w.Group;
            WriterWindow now = w;
            // When the host window of a split is activated but the guest half was the one in use,
            // the guest stays the active tab. Without this, any click on the window frame would
            // move the focus back to the host.
            if (g != null && g.Paired && w == g.Host && g.Active == g.Guest) now = g.Guest;
            // The tab list is broadcast only on a real change, because activation events fire
            // often.
            if (Active != now || (g != null && g.Active != now))
            {
                Active = now;
                if (g != null) { g.Active = now; g.Used = DateTime.Now; }
                Broadcast();
            }
        }

        // The window on screen for a tab - its split host, if it is the guest half of one.
        static WriterWindow Shell(WriterWindow w)
        {
            if (w == null) return null;
            WriterWindow host = w.SplitHost;
            return host != null && !host.IsDisposed ? host : w;
        }

        static TabGroup NewGroup()
        {
            TabGroup g = new TabGroup();
            g.Id = ++groupSeq;
            Groups.Add(g);
            return g;
        }

        static void Start(WriterWindow w)
        {
            if (w.TabStarted) return;
            w.TabStarted = true;
            if (!string.IsNullOrEmpty(w.TabPath))
            {
                // A tab with a document is marked as loading for up to 10 seconds.
                w.TabLoadingUntil = DateTime.Now.AddSeconds(10);
            }
        }

        // Where a new tab's window goes - over the same place as the one it came from.
        static void PlaceLike(WriterWindow w, WriterWindow cur)
        {
            if (w == null || cur == null || w == cur || cur.IsDisposed) return;
            cur = Shell(cur);
            if (w == cur) return;
            try
            {
                w.MinimumSize = cur.MinimumSize;
                if (cur.WindowState == FormWindowState.Maximized)
                {
                    w.WindowState = FormWindowState.Normal;
                    // Copies the normal bounds before maximizing, so un-maximizing lands where the
                    // source window would.
                    w.Bounds = cur.RestoreBounds;
                    w.WindowState = FormWindowState.Maximized;
                }
                else
                {
                    if (w.WindowState != FormWindowState.Normal) w.WindowState = FormWindowState.Normal;
                    w.Bounds = cur.Bounds;
                }
            }
            catch (Exception ex) { Native.Log("Tab place: " + ex.Message); }
        }

        // The same file, compared by full path and ignoring case.
        static bool Same(string a, string b)
        {
            if (string.IsNullOrEmpty(a) || string.IsNullOrEmpty(b)) return false;
            try { return string.Equals(Path.GetFullPath(a), Path.GetFullPath(b), StringComparison.OrdinalIgnoreCase); }
            catch { return false; }
        }

        public static void Open(string path, WriterWindow from)
        {
            // Already open - show it rather than open it twice in two windows.
            foreach (WriterWindow w in All)
            {
                if (!w.IsDisposed && Same(w.TabPath, path))
                {
                    Switch(w);
                    return;
                }
            }
            // The current tab, if it has nothing in it yet and is ready, takes the document itself.
            WriterWindow cur = from != null ? from : Active;
            // An empty, ready current tab loads the document itself instead of a new tab being
            // made.
            if (cur != null && !cur.IsDisposed && cur.TabAtHome && cur.TabReady)
            {
                Switch(cur);
                cur.OpenInThisTab(path);
                return;
            }
            WriterWindow w2 = New(path, null, null, cur);
            Show(w2, cur);
        }

        // An empty tab that starts with the given action.
        public static void NewTab(string action, WriterWindow from)
        {
            WriterWindow cur = from != null ? from : Active;
            WriterWindow w = New(null, null, action, cur);
            Show(w, cur);
        }

        // The group's empty Home tab, if it has one.
        static WriterWindow HomeTab(TabGroup g)
        {
            if (g == null) return null;
            return g.Tabs.Find(delegate(WriterWindow x) { return !x.IsDisposed && x.TabAtHome && string.IsNullOrEmpty(x.TabPath); });
        }

        // The Home button: the empty tab if there is one, the one being readied once it is ready,
        // otherwise a new one.
        public static void GoHome(WriterWindow from)
        {
            from = from != null ? from : Active;
            if (from == null) return;
            WriterWindow home = HomeTab(from.Group);
            // A Home tab is already being readied in the background. It is shown once it reports
            // ready, rather than a second one being made.
            if (home != null && home == warming) { revealWhenReady = true; return; }
            if (home != null) { Switch(home); return; }
            Warm(from, true);
        }

        // Open before it is asked for, shown only from GoHome - by the time it is needed, ready.
        public static void WarmHome(WriterWindow from)
        {
            // Only one window is warmed at a time. None is warmed while a window is closing, when
            // the group already has a Home tab, or for a tab that is not the one showing in its
            // group.
            if (warming != null || ClosingAny() || from == null || from.IsDisposed || HomeTab(from.Group) != null || from.Group == null || from != from.Group.Active) return;
            // Not while the window is split.
            if (from.Group.Paired) return;
            // The Home tab is warmed only when the user is looking at this window, so a minimized
            // or background window does not start one.
            if (from.WindowState == FormWindowState.Minimized || Form.ActiveForm != from) return;
            Warm(from, false);
        }

        static void Warm(WriterWindow cur, bool reveal)
        {
            // An empty path still counts as no document in New, so the tab begins at Home. Because
            // TabPath stays unset, HomeTab can find it.
            WriterWindow w = New(string.Empty, null, null, cur);
            warming = w;
            revealWhenReady = reveal;
            w.QuietShow = true;
            cur = Shell(cur);
            // Over a maximized window, the hidden tab takes the normal size of the visible
            // window's current bounds.
            if (cur != null && !cur.IsDisposed && cur.WindowState == FormWindowState.Maximized)
            {
                w.WindowState = FormWindowState.Normal;
                w.Bounds = cur.Bounds;
            }
            try
            {
                Start(w);
                w.Show();
                // Beneath rather than in front - the current window stays up covering it.
                if (cur != null && !cur.IsDisposed && cur.Visible) Native.Under(w.Handle, cur.Handle);
            }
            catch (Exception ex) { Native.Log("Home in the background: " + ex.Message); }
            // In case the window never reports itself ready.
            Timer t = new Timer();
            t.Interval = 4000;
            // After 4 seconds the tab is treated as ready. Ready checks warming again, so a real
            // ready signal that came first makes this do nothing.
            t.Tick += delegate
            {
                t.Stop();
                t.Dispose();
                if (warming == w) Ready(w);
            };
            t.Start();
        }

        // Called once the warm window is ready - idempotent, since a timer follows as a
        // fallback for a window that never reports ready.
        public static void Ready(WriterWindow w)
        {
            // warming is cleared before anything else, so a second call, from the timer or from
            // the window, returns here.
            if (w == null || warming != w) return;
            warming = null;
            w.QuietShow = false;
            if (w.IsDisposed) return;
            if (revealWhenReady)
            {
                revealWhenReady = false;
                Switch(w);
            }
            else if (!Shown(w))
            {
                w.Hide();
            }
        }

        // Whether a tab is the one showing in its window - or one of the two halves of a split.
        static bool Shown(WriterWindow w)
        {
            TabGroup g = w == null ? null : w.Group;
            return g == null ? w != null && w == Active : w == g.Active || (g.Paired && (w == g.Host || w == g.Guest));
        }

        static void Show(WriterWindow w, WriterWindow cur)
        {
            TabGroup g = w.Group;
            // Another report asked for from one half of a split - it takes that half's place
            // rather than cutting back to one window.
            if (g != null && g.Paired && cur != null && cur.Group == g && (cur == g.Host || cur == g.Guest) && w != g.Host && w != g.Guest)
            {
                // The new tab keeps the side of the half it replaces. For example, if the left
                // half asked, the new tab goes on the left and the other half stays on the right.
                bool left = cur == g.Left;
                WriterWindow cand = cur == g.Host ? g.Guest : g.Host;
                Arrange(g, left ? w : cand, left ? cand : w, g.Host.SplitFrac, w);
                return;
            }
            Start(w);
            w.Show();
            w.Activate();
            FrontNow(w);
            // The old tab is hidden so only one window shows per group. A window hosting a split
            // guest keeps its split, so it is left alone.
            if (cur != null && cur != w && !cur.IsDisposed && cur.SplitHost == null) cur.Hide();
            Active = w;
            if (g != null) { g.Active = w; g.Used = DateTime.Now; }
            Broadcast();
        }

        public static void Switch(WriterWindow w)
        {
            if (w == null || w.IsDisposed) return;
            TabGroup g = w.Group;
            // Already showing - only brought to the front.
            WriterWindow cur = g != null ? g.Active : Active;
            if (cur != null && cur.IsDisposed) cur = null;
            // Any half of a split is already on screen, so switching to it only changes the focus.
            if (w == cur || (g != null && g.Paired && (w == g.Host || w == g.Guest)))
            {
                Active = w;
                if (g != null) { g.Active = w; g.Used = DateTime.Now; }
                FrontNow(w);
                Broadcast();
                return;
            }
            // The next window opens where the current one is.
            if (cur != null) PlaceLike(w, cur);
            Show(w, cur);
        }

        // Tab cycles through the tabs of whichever window this is; a lone tab has nowhere to go.
        public static void Step(int d)
        {
            if (Active == null || Active.Group == null) return;
            List<WriterWindow> tabs = Active.Group.Tabs;
            if (tabs.Count < 2) return;
            int i = tabs.IndexOf(Active);
            if (i < 0) i = 0;
            // Adding the count before the modulo keeps the index positive when stepping backwards.
            // For example, with 3 tabs, stepping -1 from 0 gives (0 - 1 + 3) % 3 = 2.
            Switch(tabs[(i + d + tabs.Count) % tabs.Count]);
        }

        static void FrontNow(WriterWindow w)
        {
            try
            {
                // What actually gets raised - the shell, split or not.
                WriterWindow s = Shell(w);
                if (!s.Visible) { Start(s); s.Show(); }
                if (s.WindowState == FormWindowState.Minimized) s.WindowState = FormWindowState.Normal;
                s.Activate();
                Native.Front(s.Handle);
                // In a split the half asked for is told about the focus itself.
                if (s != w || s.SplitGuest != null) w.FocusPage();
            }
            catch (Exception ex) { Native.Log("Tab to the front: " + ex.Message); }
        }

        public static void CloseTab(WriterWindow w)
        {
            if (w == null || w.IsDisposed) return;
            w.TabClosing = true;
            // Never shown, so there is nothing to ask about - it is just let go.
            if (!w.TabStarted)
            {
                Forget(w);
                return;
            }
            if (!Shown(w)) Switch(w);
            w.Close();
        }

        static void Forget(WriterWindow w)
        {
            try { Closed(w); }
            catch (Exception ex) { Native.Log("Tab not started, closing: " + ex.Message); }
            try { w.Dispose(); }
            catch { }
        }

        // A window starting to close: closing the whole window, rather than one tab, closes the rest
        // of its tabs after it.
        public static void NoteClosing(WriterWindow w, CloseReason why)
        {
            TabGroup g = w.Group;
            // A window closing for an update always closes every tab of its group, whatever the
            // close reason.
            if (w.UpdateClosing)
            {
                Frozen = true;
                if (g != null && !g.ClosingAll && g.Tabs.Count > 1) g.ClosingAll = true;
                return;
            }
            // A single tab closed through CloseTab neither stops saving nor closes its group.
            if (w.TabClosing) return;
            Frozen = true;
            // Closing a window with the user's close button, when it has more than one tab, closes
            // the whole window. Closed then works through the rest of the tabs one by one.
            if (why == CloseReason.UserClosing && g != null && !g.ClosingAll && g.Tabs.Count > 1) g.ClosingAll = true;
        }

        public static void CloseCancelled(WriterWindow w)
        {
            // A cancelled close ends every group's close-all, and saving starts again.
            foreach (TabGroup g in Groups) g.ClosingAll = false;
            Frozen = false;
        }

        static bool ClosingAny()
        {
            foreach (TabGroup g in Groups) if (g.ClosingAll) return true;
            return false;
        }

        static void Closed(WriterWindow w)
        {
            TabGroup g = w.Group;
            WriterWindow other = null;
            bool wasHost = false;
            // The window that closed was one half of a split. The split is undone first; if it was
            // the host, the surviving guest takes over its place on screen.
            if (g != null && g.Host != null && g.Guest != null && (w == g.Host || w == g.Guest))
            {
                wasHost = w == g.Host;
                other = wasHost ? g.Guest : g.Host;
                Unsplit(g);
                if (wasHost && !other.IsDisposed) PlaceAfter(other, w, g);
            }
            else if (w.SplitGuest != null || w.SplitHost != null)
            {
                try
                {
                    if (w.SplitHost != null) w.SplitHost.SplitRelease();
                    else w.SplitRelease();
                }
                catch (Exception ex) { Native.Log("Split view, closed: " + ex.Message); }
            }
            // The index is read before removal, so the tab before it can be chosen next.
            int at = g != null ? g.Tabs.IndexOf(w) : -1;
            All.Remove(w);
            if (g != null) g.Tabs.Remove(w);
            if (warming == w) warming = null;

            // The last window, or none left that has started: Writer ends.
            if (All.Count == 0 || (!w.TabClosing && !All.Exists(delegate(WriterWindow x) { return x.TabStarted && !x.IsDisposed; })))
            {
                foreach (WriterWindow x in All.ToArray())
                {
                    try { x.Dispose(); }
                    catch { }
                }
                All.Clear();
                // The pending session is written before exit, since its timer would not fire once
                // the message loop stops.
                FlushSession();
                try { ctx.ExitThread(); }
                catch { }
                // Application exit is requested here as well as ending the message loop.
                Exiter.After("after its last window closed", 10);
                return;
            }
            if (g == null)
            {
                Broadcast();
                return;
            }
            if (g.Tabs.Count == 0)
            {
                Groups.Remove(g);
                if (Active == w || Active == null || Active.IsDisposed) Active = LastUsed();
                UnfreezeSoon();
                Broadcast();
                return;
            }
            // The whole window is closing: tabs never shown go at once, the next one is shown and closed.
            if (g.ClosingAll)
            {
                // Unstarted tabs have nothing to confirm, so they are disposed of here without a
                // close event.
                foreach (WriterWindow x in g.Tabs.ToArray())
                {
                    if (x.TabStarted) continue;
                    g.Tabs.Remove(x);
                    All.Remove(x);
                    try { x.Dispose(); }
                    catch { }
                }
                if (g.Tabs.Count == 0)
                {
                    Groups.Remove(g);
                    // No started window is left anywhere, so this runs again to take the
                    // end-of-Writer branch above.
                    if (!All.Exists(delegate(WriterWindow x) { return x.TabStarted && !x.IsDisposed; })) Closed(w);
                    else
                    {
                        Active = LastUsed();
                        UnfreezeSoon();
                        Broadcast();
                    }
                    return;
                }
                // The first remaining tab is shown and then closed after the current message, so
                // every tab goes through its own close one at a time.
                WriterWindow next = g.Tabs[0];
                if (g.Active == w || g.Active == null || g.Active.IsDisposed)
                {
                    g.Active = null;
                    PlaceAfter(next, w, g);
                    Show(next, null);
                }
                else Switch(next);
                // The surviving half of a split that closed is made visible again before it closes
                // in turn.
                if (next == other) next.RevealPage();
                next.BeginInvoke(new Action(delegate
                {
                    if (!next.IsDisposed) next.Close();
                }));
                return;
            }
            // One half of a split closed - the other half carries on alone.
            if (other != null)
            {
                if (!other.IsDisposed)
                {
                    if (wasHost)
                    {
                        Start(other);
                        other.Show();
                        other.RevealPage();
                    }
                    g.Active = other;
                    if (Active == w || Active == null || Active.IsDisposed) Active = other;
                    FrontNow(other);
                }
                Broadcast();
                return;
            }
            // The tab showing closed - the one before it takes its place.
            if (g.Active == w || g.Active == null || g.Active.IsDisposed)
            {
                g.Active = null;
                // The tab to the left of the one that closed takes its place, or the first tab if
                // it was leftmost. For example, closing index 2 shows index 1, and closing index 0
                // shows index 0.
                WriterWindow next = g.Tabs[Math.Max(0, Math.Min(g.Tabs.Count - 1, at - 1))];
                PlaceAfter(next, w, g);
                Show(next, null);
            }
            if (Active == w || Active == null || Active.IsDisposed) Active = g.Active ?? LastUsed();
            Broadcast();
        }

        // The window that follows one closing goes exactly where it was.
        static void PlaceAfter(WriterWindow next, WriterWindow w, TabGroup g)
        {
            next.StartPosition = FormStartPosition.Manual;
            try
            {
                next.MinimumSize = w.MinimumSize;
                // For a maximized window the restored bounds are copied before maximizing, so
                // restoring the new window later returns to the same normal size.
                if (w.WindowState == FormWindowState.Maximized)
                {
                    next.WindowState = FormWindowState.Normal;
                    next.Bounds = w.RestoreBounds;
                    next.WindowState = FormWindowState.Maximized;
                }
                else
                {
                    next.WindowState = FormWindowState.Normal;
                    next.Bounds = w.Bounds;
                }
            }
            catch { }
        }

        // The tab showing in the most recently used window.
        static WriterWindow LastUsed()
        {
            TabGroup last = null;
            foreach (TabGroup g in Groups)
            {
                if (g.Tabs.Count == 0) continue;
                if (last == null || g.Used > last.Used) last = g;
            }
            if (last == null) return All.Count > 0 ? All[0] : null;
            return last.Active ?? last.Tabs[0];
        }

        public static void SideBySide(WriterWindow left, WriterWindow right)
        {
            if (left == null || right == null || left == right || left.IsDisposed || right.IsDisposed) return;
            TabGroup g = left.Group;
            if (g == null || right.Group != g) return;
            if (g.Paired)
            {
                // One of them already a half: the other takes the place of the half it is not.
                WriterWindow stays = left == g.Host || left == g.Guest ? left : right == g.Host || right == g.Guest ? right : g.Active;
                WriterWindow comes = stays == left ? right : left;
                if (stays == null || comes == g.Host || comes == g.Guest)
                {
                    FrontNow(comes);
                    return;
                }
                bool onLeft = stays == g.Left;
                // The current host's divider position is kept.
                Arrange(g, onLeft ? stays : comes, onLeft ? comes : stays, g.Host.SplitFrac, stays);
                return;
            }
            // A new split starts at an even divide.
            Arrange(g, left, right, 0.5, null);
        }

        // The window of a group that is on screen now, if any.
        static WriterWindow OnScreenOf(TabGroup g)
        {
            if (g == null) return null;
            if (g.Paired) return g.Host;
            if (g.Active != null && !g.Active.IsDisposed && g.Active.Visible) return g.Active;
            foreach (WriterWindow w in g.Tabs)
            {
                if (!w.IsDisposed && w.Visible && w.SplitHost == null) return w;
            }
            return null;
        }

        // Two tabs of a group side by side: one window hosts the other as its second half.
        static void Arrange(TabGroup g, WriterWindow left, WriterWindow right, double frac, WriterWindow focus)
        {
            if (g == null || left == null || right == null || left == right || left.IsDisposed || right.IsDisposed) return;
            try
            {
                WriterWindow onScreen = OnScreenOf(g);
                WriterWindow host;
                // An existing host stays the host, so its window and page do not have to move.
                if (g.Paired && (g.Host == left || g.Host == right)) host = g.Host;
                else host = onScreen == left || onScreen == right ? onScreen : left;
                WriterWindow guest = host == left ? right : left;
                if (g.Paired && g.Host == host && g.Guest == guest)
                {
                    host.SplitSet(guest == left, frac);
                }
                else
                {
                    if (g.Paired) Unsplit(g);
                    // The host is a tab other than the one on screen, so it is moved onto the
                    // screen window's place, shown, and that window is hidden.
                    if (onScreen != null && onScreen != host && !onScreen.IsDisposed)
                    {
                        PlaceLike(host, onScreen);
                        Start(host);
                        host.Show();
                        host.RevealPage();
                        if (onScreen.Visible) onScreen.Hide();
                    }
                    else if (!host.Visible)
                    {
                        Start(host);
                        host.Show();
                    }
                    if (guest.Visible) guest.Hide();
                    Start(guest);
                    // If the host cannot take the guest, the group stays unsplit and just the
                    // focused tab is shown.
                    if (!host.SplitWith(guest, guest == left, frac))
                    {
                        Native.Log("Split view: the second report shows on its own instead");
                        g.Host = g.Guest = null;
                        Switch(focus ?? host);
                        return;
                    }
                    // The guest is shown inside the host; as a window of its own it stays hidden.
                    guest.StartHidden();
                    g.Host = host;
                    g.Guest = guest;
                }
                foreach (WriterWindow x in g.Tabs)
                {
                    // Only the host window of the group stays visible.
                    if (x != host && x != guest && !x.IsDisposed && x.Visible) x.Hide();
                }
                WriterWindow now = focus != null && (focus == host || focus == guest) ? focus : host;
                Active = now;
                g.Active = now;
                g.Used = DateTime.Now;
                try { host.Text = now.PageTitle; }
                catch { }
                FrontNow(now);
                Broadcast();
            }
            catch (Exception ex) { Native.Log("Split view: " + ex); }
        }

        static void Unsplit(TabGroup g)
        {
            if (g == null) return;
            WriterWindow host = g.Host;
            // The group is cleared before the host is released, so a failed release still leaves
            // the group unsplit.
            g.Host = g.Guest = null;
            g.Together = false;
            if (host == null) return;
            try { host.SplitRelease(); }
            catch (Exception ex) { Native.Log("Split view, end: " + ex.Message); }
        }

        // Ends the split, keeping the half asked for (or the one in use) on screen.
        public static void EndSide(WriterWindow w)
        {
            if (w == null || w.IsDisposed) return;
            TabGroup g = w.Group;
            if (g == null || !g.Paired) return;
            // A tab that is not a half stands for the half in use.
            if (w != g.Host && w != g.Guest) w = g.Active == g.Guest ? g.Guest : g.Host;
            WriterWindow host = g.Host;
            Unsplit(g);
            // The kept half was the guest, so it becomes a window of its own over the host's
            // place, and the host is hidden.
            if (w != host)
            {
                PlaceLike(w, host);
                Start(w);
                w.Show();
                w.RevealPage();
                if (!host.IsDisposed) host.Hide();
            }
            Active = w;
            g.Active = w;
            g.Used = DateTime.Now;
            FrontNow(w);
            Broadcast();
        }

        public static void Swap(WriterWindow w)
        {
            TabGroup g = w == null ? null : w.Group;
            if (g == null || !g.Paired) return;
            // Swapping flips both the side and the fraction. For example, a guest on the left at
            // 0.3 becomes a guest on the right at 0.7, so each report keeps its width.
            try { g.Host.SplitSet(!g.Host.SplitGuestLeft, 1d - g.Host.SplitFrac); }
            catch (Exception ex) { Native.Log("Split view, swap: " + ex.Message); }
            Broadcast();
        }

        // A click into one half makes it the tab in use, and its title the window's.
        public static void FocusHalf(WriterWindow w)
        {
            TabGroup g = w == null ? null : w.Group;
            if (g == null || !g.Paired || (w != g.Host && w != g.Guest)) return;
            if (g.Active == w && Active == w) return;
            g.Active = w;
            Active = w;
            g.Used = DateTime.Now;
            try { if (!g.Host.IsDisposed) g.Host.Text = w.PageTitle; }
            catch { }
            Broadcast();
        }

        public static void SplitMoved(WriterWindow host)
        {
            SaveSoon();
        }

        // Scrolling the two halves together.
        public static void Together(WriterWindow w, bool on)
        {
            TabGroup g = w == null ? null : w.Group;
            if (g == null || !g.Paired) return;
            g.Together = on;
            Broadcast();
        }

        public static void Scrolled(WriterWindow w, double f)
        {
            TabGroup g = w == null ? null : w.Group;
            // The scroll position is passed on only when scrolling together is on, and only
            // between the two halves.
            if (g == null || !g.Paired || !g.Together || (w != g.Host && w != g.Guest)) return;
            WriterWindow other = w == g.Host ? g.Guest : g.Host;
            if (other != null && !other.IsDisposed) other.PostScroll(f);
        }

        // Takes a tab out of its group, leaving the group's window showing something else.
        static void Leave(WriterWindow w)
        {
            TabGroup g = w.Group;
            if (g == null) return;
            int at = g.Tabs.IndexOf(w);
            // The partner is found before Unsplit clears Host and Guest.
            WriterWindow other = g.Paired && (w == g.Host || w == g.Guest) ? (w == g.Host ? g.Guest : g.Host) : null;
            bool wasHost = other != null && w == g.Host;
            if (other != null) Unsplit(g);
            // This is read before removal, because Shown looks at the group.
            bool shown = Shown(w);
            g.Tabs.Remove(w);
            w.Group = null;
            if (g.Tabs.Count == 0)
            {
                Groups.Remove(g);
                return;
            }
            if (other != null)
            {
                if (wasHost)
                {
                    PlaceAfter(other, w, g);
                    Start(other);
                    other.Show();
                    other.RevealPage();
                }
                g.Active = other;
                return;
            }
            if (shown)
            {
                // Same choice as when a tab closes: the tab to its left, or the first one.
                WriterWindow next = g.Tabs[Math.Max(0, Math.Min(g.Tabs.Count - 1, at - 1))];
                PlaceAfter(next, w, g);
                Start(next);
                next.Show();
                g.Active = next;
            }
            else if (g.Active == w) g.Active = g.Tabs[0];
        }

        // A tab moved out into a window of its own, at the pointer or beside the window it came from.
        public static void ToNewWindow(WriterWindow w, bool atPointer)
        {
            if (w == null || w.IsDisposed || w.Group == null) return;
            if (w.Group.Tabs.Count < 2)
            {
                FrontNow(w);
                return;
            }
            WriterWindow shell = Shell(w);
            WriterWindow shown = Shell(w.Group.Active);
            // The new window's size comes from the window on screen: the tab's own shell if
            // visible, else the shell of the active tab, and otherwise the tab itself. The normal
            // bounds are used when it is maximized.
            Rectangle was = shell.Visible ? (shell.WindowState == FormWindowState.Normal ? shell.Bounds : shell.RestoreBounds)
                : shown != null ? (shown.WindowState == FormWindowState.Normal ? shown.Bounds : shown.RestoreBounds)
                : w.Bounds;
            // Without a pointer, the new window's centre goes 40 pixels right of the old window's
            // centre, and its top 40 pixels below the old top.
            Point at = atPointer ? Cursor.Position : new Point(was.X + 40 + was.Width / 2, was.Y + 40);
            // This is found before Leave undoes the split.
            bool wasSplit = shell != w || w.SplitGuest != null;
            Leave(w);
            TabGroup g = NewGroup();
            g.Tabs.Add(w);
            w.Group = g;
            g.Active = w;
            g.Used = DateTime.Now;
            Rectangle area = Screen.FromPoint(at).WorkingArea;
            float scale = 1f;
            try { scale = Native.ScaleFor(new Rectangle(at, new Size(1, 1))); }
            catch { }
            // The default 1320 by 860 is scaled to the screen and kept 40 pixels smaller than its
            // working area.
            int width = Math.Min((int)(1320f * scale), area.Width - 40);
            int height = Math.Min((int)(860f * scale), area.Height - 40);
            // The window is centred on the point, then clamped inside the working area. Y puts the
            // pointer about 20 scaled pixels below the top.
            int x = Math.Max(area.X, Math.Min(area.Right - width, at.X - width / 2));
            int y = Math.Max(area.Y, Math.Min(area.Bottom - height, at.Y - (int)(20f * scale)));
            try
            {
                w.WindowState = FormWindowState.Normal;
                w.StartPosition = FormStartPosition.Manual;
                w.Bounds = new Rectangle(x, y, width, height);
            }
            catch (Exception ex) { Native.Log("New window place: " + ex.Message); }
            Start(w);
            w.Show();
            if (wasSplit) w.RevealPage();
            Active = w;
            FrontNow(w);
            Broadcast();
        }

        // A tab dropped outside its window: onto another window joins that one, anywhere else
        // becomes a window of its own.
        public static void DragOut(WriterWindow w)
        {
            if (w == null || w.IsDisposed || w.Group == null) return;
            Point at = Cursor.Position;
            foreach (WriterWindow x in All)
            {
                if (x.IsDisposed || !x.Visible || x.WindowState == FormWindowState.Minimized || !x.Bounds.Contains(at)) continue;
                // A drop onto a window of its own group does nothing.
                if (x.Group == w.Group) return;
                if (x.Group != null)
                {
                    MoveTo(w, x);
                    return;
                }
            }
            ToNewWindow(w, true);
        }

        static void MoveTo(WriterWindow w, WriterWindow at)
        {
            TabGroup g = at.Group;
            if (g == null || w.Group == g) return;
            Leave(w);
            w.Group = g;
            g.Tabs.Add(w);
            PlaceLike(w, at);
            Show(w, at);
        }

        // On unless the setting says otherwise.
        static bool ReopenWanted()
        {
            try
            {
                object v = Kv.Get("set.reopenTabs");
                // A missing or non-bool setting counts as on.
                return !(v is bool) || (bool)v;
            }
            catch (Exception ex)
            {
                Native.Log("Reopen setting: " + ex.Message);
                return true;
            }
        }

        // Saving resumes a little after a window has closed, unless another is still closing.
        static void UnfreezeSoon()
        {
            Timer t = new Timer();
            t.Interval = 5000;
            t.Tick += delegate
            {
                t.Stop();
                t.Dispose();
                // Saving stays paused while any other window is still going through a whole-window
                // close.
                if (All.Count == 0 || ClosingAny() || All.Exists(delegate(WriterWindow x) { return !x.IsDisposed && x.CloseStarted && !x.TabClosing; })) return;
                Frozen = false;
                SaveSoon();
            };
            t.Start();
        }

        // Where a document is filed, for its tab's dot: the area's own colour. Which area a document is
        // in is which case folder it is inside, and a colour given by name is turned to the hex recorded
        // above before the dot is drawn.
        public static string AreaOf(string path, out string colour)
        {
            colour = string.Empty;
            if (string.IsNullOrEmpty(path)) return string.Empty;
            try
            {
                // The list of areas is read at most once a minute rather than for each report.
                if (areas == null || (DateTime.Now - areasAt).TotalSeconds > 60)
                {
                    List<CaseLink.Area> a; CaseLink.CasesRoot(out a);
                    areas = a ?? new List<CaseLink.Area>();
                    areasAt = DateTime.Now;
                }
                string p = Path.GetFullPath(path);
                // Several areas may share a colour, so the area is found by its folder.
                foreach (CaseLink.Area a in areas)
                {
                    if (string.IsNullOrEmpty(a.Dir)) continue;
                    // The trailing separator makes this a folder match, not a name-prefix match.
                    // For example, a folder ending in "Case1" does not match a path under
                    // "Case10".
                    string d = Path.GetFullPath(a.Dir).TrimEnd('\\') + "\\";
                    if (!p.StartsWith(d, StringComparison.OrdinalIgnoreCase)) continue;
                    string key = a.Colour ?? string.Empty;
                    // A known colour name maps to its hex, a value starting with # is kept, and
                    // anything else gives no colour.
                    colour = COL.ContainsKey(key) ? COL[key] : key.StartsWith("#") ? key : string.Empty;
                    return a.Name ?? string.Empty;
                }
                // Not under any folder in the list read above - the area is judged from the path alone.
                CaseLink.Area near = CaseLink.AreaOf(Path.GetDirectoryName(p));
                if (near != null) { colour = CaseLink.ColourHex(near.Colour); return near.Name ?? string.Empty; }
            }
            catch (Exception ex) { Native.Log("Tabs area: " + ex.Message); }
            return string.Empty;
        }

        public static void Broadcast() { try { BroadcastNow(); } catch (Exception ex) { Native.Log("Tabs list: " + ex.Message); } SaveSoon(); }

        static void BroadcastNow()
        {
            int windows = 0;
            // Each group with tabs counts as one window, and the count is sent with the list.
            foreach (TabGroup gx in Groups) if (gx.Tabs.Count > 0) windows++;
            foreach (TabGroup g in Groups.ToArray())
            {
                List<object> items = new List<object>();
                foreach (WriterWindow w in g.Tabs)
                {
                    if (w.IsDisposed) continue;
                    items.Add(Msg.Of("tab",
                        "id", w.TabId,
                        "name", w.TabName ?? String.Empty,
                        "path", w.TabPath ?? String.Empty,
                        "colour", w.TabColour ?? String.Empty,
                        "la", w.TabLa ?? String.Empty,
                        "unsaved", w.TabUnsaved,
                        "home", w.TabAtHome,
                        "opened", Native.Iso(w.TabOpened),
                        "active", w == g.Active,
                        "initials", w.TabInitials ?? String.Empty,
                        "side", g.Paired && w == g.Left ? "left" : g.Paired && w == g.Right ? "right" : String.Empty));
                }
                bool together = g.Paired && g.Together;
                // Same list to both halves, so which of them a drag lands in is the same either way.
                foreach (WriterWindow w in g.Tabs.ToArray())
                {
                    if (w.IsDisposed || !w.IsHandleCreated) continue;
                    WriterWindow t = w;
                    string side = g.Paired && w == g.Left ? "left" : g.Paired && w == g.Right ? "right" : String.Empty;
                    // This is true only for the half of a split that is in use.
                    bool inUse = side.Length > 0 && w == g.Active;
                    // Posted on each window's own thread, because Broadcast can be reached from
                    // other threads.
                    try { t.BeginInvoke(new Action(delegate { t.PostTabs(items, together, windows, side, inUse); })); }
                    catch { }
                }
            }
        }

        // Changes that come close together are recorded once, a moment after the last of them.
        static void SaveSoon()
        {
            // Nothing is recorded while a window is closing or a session is being restored, so a
            // half-closed state does not replace the saved one.
            if (Frozen || restoring || ClosingAny()) return;
            object list; try { list = Snapshot(); } catch (Exception ex) { Native.Log("Tabs not noted: " + ex.Message); return; }
            if (list == null) return;
            pendingSession = list;
            if (sessionTimer == null)
            {
                sessionTimer = new Timer();
                sessionTimer.Interval = 1500;
                sessionTimer.Tick += delegate { sessionTimer.Stop(); FlushSession(); };
            }
            // Restarting the timer on every change means only the last change in a 1.5 second
            // quiet spell is written.
            sessionTimer.Stop();
            sessionTimer.Start();
        }

        static void FlushSession()
        {
            object list = pendingSession;
            pendingSession = null;
            if (sessionTimer != null) sessionTimer.Stop();
            if (list == null) return;
            try { Settings.Set("tabSession", list); }
            catch (Exception ex) { Native.Log("Tabs not kept: " + ex.Message); }
        }

        static string Rect(Rectangle r)
        {
            return r.X + "," + r.Y + "," + r.Width + "," + r.Height;
        }

        // The reports open in each window, which of them is showing and where the window is.
        static object Snapshot()
        {
            List<object> groups = new List<object>();
            int front = -1;
            WriterWindow cur = Active;
            foreach (TabGroup g in Groups)
            {
                List<object> tabs = new List<object>();
                int active = -1, left = -1, right = -1;
                foreach (WriterWindow w in g.Tabs)
                {
                    // Home tabs and unsaved empty tabs are not recorded. A window holding only
                    // those is left out entirely.
                    if (w.IsDisposed || w.TabAtHome || string.IsNullOrEmpty(w.TabPath)) continue;
                    if (w == g.Active) active = tabs.Count;
                    if (w == g.Left) left = tabs.Count;
                    if (w == g.Right) right = tabs.Count;
                    tabs.Add(w.TabPath);
                }
                if (tabs.Count == 0) continue;
                // The bounds come from the window that is on screen: the host when split,
                // otherwise the shell of the active tab.
                WriterWindow shell = g.Paired ? g.Host : g.Active != null && !g.Active.IsDisposed ? Shell(g.Active) : g.Tabs[0];
                bool max = shell.WindowState == FormWindowState.Maximized;
                // The normal bounds are stored even when the window is maximized, and max is kept
                // separately.
                Rectangle bounds = shell.WindowState == FormWindowState.Normal ? shell.Bounds : shell.RestoreBounds;
                if (cur != null && cur.Group == g) front = groups.Count;
                Dictionary<string, object> d = new Dictionary<string, object>();
                d["tabs"] = tabs;
                d["active"] = active;
                d["left"] = left;
                d["right"] = right;
                d["bounds"] = Rect(bounds);
                d["max"] = max;
                d["together"] = g.Together && g.Paired;
                // The fraction is rounded to four places. An unsplit window records 0.5.
                d["split"] = g.Paired ? Math.Round(g.Host.SplitFrac, 4) : 0.5;
                groups.Add(d);
            }
            return new Dictionary<string, object> { { "groups", groups }, { "front", front }, { "at", Native.Iso(DateTime.Now) } };
        }

        static int Int(object o, int fallback)
        {
            try { return o == null ? fallback : Convert.ToInt32(o, CultureInfo.InvariantCulture); }
            catch { return fallback; }
        }

        // What counts as on screen - a usable size that some screen's working area still covers.
        static bool OnScreen(Rectangle r)
        {
            // Anything smaller than 300 by 200 counts as off screen.
            if (r.Width < 300 || r.Height < 200) return false;
            foreach (Screen s in Screen.AllScreens)
            {
                if (s.WorkingArea.IntersectsWith(r)) return true;
            }
            return false;
        }

        // Reopens the reports of the last session, each window as it was; a document asked for is
        // shown too, in the window that already holds it or the frontmost one.
        static WriterWindow Restore(string path)
        {
            List<Dictionary<string, object>> groups = new List<Dictionary<string, object>>();
            int front = -1;
            try
            {
                object o;
                Dictionary<string, object> s = Settings.Load();
                Dictionary<string, object> tabs = s.TryGetValue("tabSession", out o) ? o as Dictionary<string, object> : null;
                if (tabs == null) return null;
                front = Int(Msg.O(tabs, "front"), -1);
                IEnumerable gs = Msg.O(tabs, "groups") as IEnumerable;
                if (gs != null) foreach (object g0 in gs) { Dictionary<string, object> g1 = g0 as Dictionary<string, object>; if (g1 != null) groups.Add(g1); }
            }
            catch (Exception ex) { Native.Log("Reports from last time not read: " + ex.Message); return null; }

            // Which tabs a window holds and which is showing in it.
            List<List<string>> files = new List<List<string>>();
            List<int[]> where = new List<int[]>();
            List<Rectangle> bounds = new List<Rectangle>();
            List<double> fracs = new List<double>();
            int frontG = -1;
            for (int i = 0; i < groups.Count; i++)
            {
                Dictionary<string, object> g = groups[i];
                List<string> fs = new List<string>();
                int active = Int(Msg.O(g, "active"), -1), left = Int(Msg.O(g, "left"), -1), right = Int(Msg.O(g, "right"), -1);
                int nActive = -1, nLeft = -1, nRight = -1, k = 0;
                IEnumerable ts = Msg.O(g, "tabs") as IEnumerable;
                if (ts != null && !(ts is string)) foreach (object o in ts)
                {
                    string path2 = o as string;
                    // The position is counted before any entry is skipped, because the saved
                    // active, left and right indexes refer to the list as it was written. For
                    // example, if entry 0 no longer exists and entry 1 was active, nActive becomes
                    // 0 in the filtered list.
                    int at = k++;
                    try
                    {
                        // Only existing .docx files come back. Anything that fails the check is
                        // skipped.
                        if (string.IsNullOrEmpty(path2) || !path2.EndsWith(".docx", StringComparison.OrdinalIgnoreCase) || !File.Exists(path2)) continue;
                        bool dup = false;
                        // A file is opened only once across all restored windows; a later
                        // duplicate is dropped, so the first window listing it keeps it.
                        foreach (List<string> og in files) foreach (string f in og) if (Same(f, path2)) dup = true;
                        foreach (string f in fs) if (Same(f, path2)) dup = true;
                        if (dup) continue;
                    }
                    catch { continue; }
                    if (at == active) nActive = fs.Count;
                    if (at == left) nLeft = fs.Count;
                    if (at == right) nRight = fs.Count;
                    fs.Add(path2);
                }
                if (fs.Count == 0) continue;
                // front refers to the saved list. frontG is its position after empty windows were
                // dropped.
                if (i == front) frontG = files.Count;
                Rectangle b = Rectangle.Empty;
                string bs = Msg.S(g, "bounds");
                string[] bp = bs.Split(',');
                int bx, by, bw, bh;
                // Bounds that do not parse stay empty, which fails the on-screen test later.
                if (bp.Length == 4 && int.TryParse(bp[0], out bx) && int.TryParse(bp[1], out by) && int.TryParse(bp[2], out bw) && int.TryParse(bp[3], out bh)) b = new Rectangle(bx, by, bw, bh);
                files.Add(fs);
                where.Add(new int[] { nActive < 0 ? 0 : nActive, nLeft, nRight, Msg.B(g, "max") ? 1 : 0, Msg.B(g, "together") ? 1 : 0 });
                bounds.Add(b);
                double fr = 0.5;
                try { object fo = Msg.O(g, "split"); if (fo != null) fr = Convert.ToDouble(fo, CultureInfo.InvariantCulture); }
                catch { fr = 0.5; }
                // A split fraction outside 0.1 to 0.9, or not a number, falls back to an even
                // split, so a damaged value cannot leave one half nearly invisible.
                fracs.Add(double.IsNaN(fr) || fr < 0.1 || fr > 0.9 ? 0.5 : fr);
            }
            if (files.Count == 0) return null;
            // No frontmost window was recorded, or it had no files left, so the last restored
            // window is taken as the front one.
            if (frontG < 0) frontG = files.Count - 1;
            if (!string.IsNullOrEmpty(path))
            {
                bool found = false;
                for (int g0 = 0; g0 < files.Count && !found; g0++) for (int k = 0; k < files[g0].Count; k++)
                {
                    // The asked-for document already has a tab here, so this window comes to the
                    // front and shows it. The split is kept only when that tab is one of the two
                    // halves; otherwise both side indexes are cleared and the window opens with
                    // that tab alone.
                    if (Same(files[g0][k], path)) { found = true; frontG = g0; where[g0][0] = k; if (k != where[g0][1] && k != where[g0][2]) { where[g0][1] = -1; where[g0][2] = -1; } break; }
                }
                // The asked-for document has no tab in the last session, so it joins the frontmost
                // window as its last tab and becomes the tab shown there. For example, with three
                // restored files it lands at index 3. Any split for that window is dropped so the
                // new tab is not hidden behind a pair.
                if (!found) { files[frontG].Add(path); where[frontG][0] = files[frontG].Count - 1; where[frontG][1] = -1; where[frontG][2] = -1; }
            }

            // While restoring is true, SaveSoon does nothing, so the half-built list is never
            // written over the saved session.
            restoring = true;
            WriterWindow shown = null;
            try
            {
                // The frontmost window is opened last, so it ends up the active one.
                List<int> order = new List<int>();
                for (int i = 0; i < files.Count; i++) if (i != frontG) order.Add(i);
                order.Add(frontG);
                foreach (int gi in order)
                {
                    TabGroup nG = NewGroup();
                    List<WriterWindow> made = new List<WriterWindow>();
                    foreach (string file in files[gi])
                    {
                        WriterWindow w = new WriterWindow(file, null);
                        w.TabId = ++seq;
                        w.TabOpened = DateTime.Now;
                        w.TabPath = file;
                        w.TabName = System.IO.Path.GetFileNameWithoutExtension(file);
                        w.TabAtHome = false;
                        All.Add(w);
                        w.Group = nG;
                        nG.Tabs.Add(w);
                        WriterWindow held = w;
                        w.Activated += delegate { WindowActivated(held); };
                        w.FormClosed += delegate { Closed(held); };
                        // Saved bounds are used only if a screen still shows a usable part of
                        // them. Otherwise the window keeps the default placement, which helps
                        // after a monitor has been removed.
                        if (OnScreen(bounds[gi]))
                        {
                            w.StartPosition = FormStartPosition.Manual;
                            // The normal bounds first, so a maximized window restores to where it was.
                            w.WindowState = FormWindowState.Normal;
                            w.Bounds = bounds[gi];
                        }
                        // Maximizing comes after the normal bounds are set, so restoring the
                        // window returns it to the saved rectangle.
                        if (where[gi][3] == 1) w.WindowState = FormWindowState.Maximized;
                        made.Add(w);
                    }
                    int[] wh = where[gi];
                    WriterWindow front0 = made[Math.Max(0, Math.Min(made.Count - 1, wh[0]))];
                    // The pair is rebuilt only when both halves survived the filtering and are two
                    // different tabs. Otherwise the window opens with a single tab.
                    bool pairedNow = wh[1] >= 0 && wh[2] >= 0 && wh[1] < made.Count && wh[2] < made.Count && wh[1] != wh[2];
                    // For a pair, the left tab is shown first and becomes the host. Arrange then
                    // attaches the right tab to it, and the focus goes to whichever half was
                    // active.
                    WriterWindow shell = pairedNow ? made[wh[1]] : front0;
                    nG.Active = shell;
                    nG.Used = DateTime.Now;
                    Active = shell;
                    // The shell goes in first, at its own recorded position - the pair when it was paired.
                    Start(shell);
                    shell.Show();
                    if (pairedNow)
                    {
                        // The shell has already been shown, so Arrange treats it as the window on
                        // screen and keeps it as the host.
                        Arrange(nG, shell, made[wh[2]], fracs[gi], front0 == made[wh[2]] ? front0 : shell);
                        // Scrolling together is restored only if the split actually formed;
                        // Arrange can fall back to a single window.
                        nG.Together = nG.Paired && wh[4] == 1;
                    }
                    // Groups are made with the frontmost last, so after the loop this holds that
                    // group's active tab.
                    shown = nG.Active;
                }
            }
            catch (Exception ex) { Native.Log("Reports from last time not opened: " + ex); }
            finally { restoring = false; }
            // Nothing could be opened, so the caller starts one new window instead.
            if (shown == null) return null;
            Active = shown;
            FrontNow(shown);
            Broadcast();
            return shown;
        }
    }
}
