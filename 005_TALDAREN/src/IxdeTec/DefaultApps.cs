using System;
using System.Diagnostics;
using Microsoft.Win32;

namespace IxdeTec
{
    // Writer as an app for Word documents: registered for this user (a ProgId, .docx's open-with
    // list, and the registered applications), and whether Windows has it as the default.
    public static class DefaultApps
    {
        const string ProgId = "IxdeTec.docx";
        const string Caps = @"Software\Valtatra\IxdeTec\Capabilities";

        static string Command { get { return "\"" + typeof(App).Assembly.Location + "\" \"%1\""; } }

        public static void Register()
        {
            using (RegistryKey k = Registry.CurrentUser.CreateSubKey(@"Software\Classes\" + ProgId))
            {
                k.SetValue(null, "Word document (IxdeTec)");
                using (RegistryKey c = k.CreateSubKey(@"shell\open\command")) c.SetValue(null, Command);
            }
            using (RegistryKey k = Registry.CurrentUser.CreateSubKey(@"Software\Classes\.docx\OpenWithProgids")) k.SetValue(ProgId, string.Empty);
            using (RegistryKey k = Registry.CurrentUser.CreateSubKey(Caps))
            {
                k.SetValue("ApplicationName", App.Name);
                k.SetValue("ApplicationDescription", "Writes and edits advice letters.");
                using (RegistryKey a = k.CreateSubKey("FileAssociations")) a.SetValue(".docx", ProgId);
            }
            using (RegistryKey k = Registry.CurrentUser.CreateSubKey(@"Software\RegisteredApplications")) k.SetValue(App.Name, Caps);
        }

        // Windows' Default apps page for Writer; what was opened, or null when it could not be.
        public static string OpenSettings()
        {
            try { Process.Start("ms-settings:defaultapps?registeredAppUser=" + App.Name); return "ms-settings"; }
            catch (Exception e) { Native.Log("Default apps settings: " + e.Message); return null; }
        }

        public static bool IsRegistered()
        {
            using (RegistryKey k = Registry.CurrentUser.OpenSubKey(@"Software\Classes\" + ProgId + @"\shell\open\command"))
                return k != null && string.Equals(k.GetValue(null) as string, Command, StringComparison.OrdinalIgnoreCase);
        }

        public static bool IsDefault()
        {
            using (RegistryKey k = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Explorer\FileExts\.docx\UserChoice"))
                return k != null && string.Equals(k.GetValue("ProgId") as string, ProgId, StringComparison.OrdinalIgnoreCase);
        }
    }
}
