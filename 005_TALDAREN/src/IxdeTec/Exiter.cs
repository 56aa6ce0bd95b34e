using System;
using System.Threading;

namespace IxdeTec
{
    // Makes sure the process ends once it is meant to, even when something still holds it open.
    public static class Exiter
    {
        public static void After(string why, int seconds)
        {
            Native.Log("Writer is ending " + why);
            Thread t = new Thread(delegate()
            {
                Thread.Sleep(seconds * 1000);
                Native.Log("Writer ended " + why + " (still running after " + seconds + " s)");
                Environment.Exit(0);
            });
            t.IsBackground = true;
            t.Name = "Writer exit";
            t.Start();
        }
    }
}
