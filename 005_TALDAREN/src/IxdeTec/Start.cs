using System;

namespace IxdeTec
{
    // The program's entry: everything else starts in App.Run.
    static class Start
    {
        [STAThread]
        static void Main(string[] args) { App.Run(args); }
    }
}
