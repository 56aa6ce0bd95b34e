using System;

namespace IxdeTec
{
    // Writer's own taskbar group, apart from other programs run the same way (PowerShell).
    public static class AppId
    {
        [System.Runtime.InteropServices.DllImport("shell32.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        static extern int SetCurrentProcessExplicitAppUserModelID(string id);

        public static void Apply()
        {
            try { SetCurrentProcessExplicitAppUserModelID("Valtatra.IxdeTec"); }
            catch (Exception e) { Native.Log("Taskbar group not set: " + e.GetType().Name); }
        }
    }
}
