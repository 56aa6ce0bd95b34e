using System;
using System.Threading;

namespace IxdeTec
{
    // Watches that the windows' thread keeps answering: a thread asks it every five seconds and
    // logs when it has not answered for fifteen, and again when it answers after all.
    public static class Heartbeat
    {
        static long last = DateTime.UtcNow.Ticks;
        static Thread watch;

        public static void Start(WriterWindow first)
        {
            if (watch != null) return;
            watch = new Thread(delegate()
            {
                bool stuck = false;
                while (true)
                {
                    Thread.Sleep(5000);
                    WriterWindow w = Tabs.Active ?? first;
                    try { if (w != null && !w.IsDisposed && w.IsHandleCreated) w.BeginInvoke(new Action(delegate { Interlocked.Exchange(ref last, DateTime.UtcNow.Ticks); })); }
                    catch { continue; }
                    double quiet = (DateTime.UtcNow - new DateTime(Interlocked.Read(ref last))).TotalSeconds;
                    if (quiet > 15 && !stuck) { stuck = true; Native.Log("The window has not answered for " + (int)quiet + " s"); }
                    else if (quiet <= 15 && stuck) { stuck = false; Native.Log("The window answers again"); }
                }
            });
            watch.IsBackground = true;
            watch.Name = "Writer heartbeat";
            watch.Start();
        }
    }
}
