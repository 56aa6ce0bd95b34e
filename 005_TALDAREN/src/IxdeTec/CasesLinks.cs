/*
 * Builds the three launch links for one case and checks whether Windows has a handler for a URL
 * scheme. For percent-encodes the case's query once and shares it between links: the web link
 * carries only the folder's last segment, the desktop link the whole trimmed path, and the browser
 * link wraps the web link. SchemeRegistered tries several registry locations in turn and returns
 * on the first hit, then asks the shell itself as a last resort.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32;

namespace IxdeTec
{
    // One case's links. Three carry the same parameters:
    //
    //   web+valtatra : the web protocol link.
    //   valtatra-cases: the desktop app's own scheme.
    //   the web app : https://valtatra.com/app/#open=<the escaped web link>.
    public class CasesLinks
    {
        public string Web;       // web+valtatra:open?ref=…&folder=…&name=…
        public string Desktop;   // valtatra-cases:open?ref=…&folder=…&name=…
        public string Browser;   // https://valtatra.com/app/#open=<escaped Web>

        public const string Site = "https://valtatra.com/app/";

        [DllImport("shlwapi.dll", CharSet = CharSet.Unicode)]
        private static extern int AssocQueryString(int flags, int str, string assoc, string extra, StringBuilder outBuf, ref int outLen);
        private const int ASSOCF_INIT_IGNOREUNKNOWN = 0x0400;
        private const int ASSOCF_IS_PROTOCOL = 0x1000;
        private const int ASSOCSTR_COMMAND = 1;

        /// <summary>
        /// Example: folder "C:\Cases\Smith\" trims to "C:\Cases\Smith", so Web gets folder=Smith
        /// and Desktop gets folder=C%3A%5CCases%5CSmith. A name is sent only when the case has no
        /// ref, and "full" is preferred over "name"; a null case gives neither.
        /// </summary>
        public static CasesLinks For(string folder, Dictionary<string, object> c)
        {
            string f = (folder ?? string.Empty).TrimEnd('\\', '/');
            string disp = f;
            // If GetFileName throws or returns empty, disp stays the whole path, and the split on
            // the last slash or backslash below still reduces it to the final segment.
            try { disp = System.IO.Path.GetFileName(f.Replace('/', '\\')); if (string.IsNullOrEmpty(disp)) disp = f; }
            catch { }
            int slash = disp.LastIndexOfAny(new char[] { '\\', '/' });
            if (slash >= 0) disp = disp.Substring(slash + 1);
            string reference = c != null ? Msg.S(c, "ref").Trim() : string.Empty;
            string name = string.Empty;
            if (c != null && reference.Length == 0)
            {
                name = Msg.S(c, "full").Trim();
                if (name.Length == 0) name = Msg.S(c, "name").Trim();
            }
            var x = new CasesLinks();
            x.Web = "web+valtatra:open?" + Query(reference, disp, name);
            x.Desktop = "valtatra-cases:open?" + Query(reference, f, name);
            // The whole Web link is escaped again, so its colon, ? and & are encoded and its
            // existing %xx sequences become %25xx; the fragment then holds it as one value.
            x.Browser = Site + "#open=" + Uri.EscapeDataString(x.Web);
            return x;
        }

        /// <summary>
        /// Parts are added in the fixed order ref, folder, name, and empty values are left out.
        /// With all three empty the result is "", so the link ends at "open?".
        /// </summary>
        private static string Query(string reff, string folder, string name)
        {
            var parts = new List<string>();
            if (!string.IsNullOrEmpty(reff)) parts.Add("ref=" + Uri.EscapeDataString(reff));
            if (!string.IsNullOrEmpty(folder)) parts.Add("folder=" + Uri.EscapeDataString(folder));
            if (!string.IsNullOrEmpty(name)) parts.Add("name=" + Uri.EscapeDataString(name));
            return string.Join("&", parts.ToArray());
        }

        // The places Windows records a protocol handler in the registry and, as a
        // last resort, the shell's own question: what command owns this scheme.
        public static bool SchemeRegistered(string scheme)
        {
            // Checks run in this order: the user's own classes, the merged classes root, the
            // user's UserChoice ProgId, then each registered application's URLAssociations. A key
            // with no open command does not count as registered.
            try
            {
                using (RegistryKey k = Registry.CurrentUser.OpenSubKey("Software\\Classes\\" + scheme))
                    if (k != null && Opens(k)) return true;
                using (RegistryKey k = Registry.ClassesRoot.OpenSubKey(scheme))
                    if (k != null && Opens(k)) return true;
                using (RegistryKey v = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\Shell\\Associations\\UrlAssociations\\" + scheme + "\\UserChoice"))
                    if (v != null && !string.IsNullOrEmpty(v.GetValue("ProgId") as string)) return true;
                using (RegistryKey apps = Registry.CurrentUser.OpenSubKey("Software\\RegisteredApplications"))
                {
                    if (apps != null)
                    {
                        foreach (string value in apps.GetValueNames())
                        {
                            string caps = apps.GetValue(value) as string;
                            if (string.IsNullOrEmpty(caps)) continue;
                            // Each RegisteredApplications value is read as a path under the
                            // current user's hive. Trimming a trailing backslash avoids a doubled
                            // separator before URLAssociations.
                            using (RegistryKey k = Registry.CurrentUser.OpenSubKey(caps.TrimEnd('\\') + "\\URLAssociations"))
                                if (k != null && !string.IsNullOrEmpty(k.GetValue(scheme) as string)) return true;
                        }
                    }
                }
            }
            catch (Exception e) { Native.Log("Link check " + scheme + ": " + e.Message); }
            // An exception anywhere above is logged and skips the remaining registry checks, but
            // the shell query still runs.
            try
            {
                var cmd = new StringBuilder(2048);
                int len = cmd.Capacity;
                // Zero means success. A non-empty command means the shell resolves an open command
                // for the scheme. Any failure, or an exception from the native call, ends in
                // false.
                int rc = AssocQueryString(ASSOCF_INIT_IGNOREUNKNOWN | ASSOCF_IS_PROTOCOL, ASSOCSTR_COMMAND, scheme, "open", cmd, ref len);
                if (rc == 0 && cmd.Length > 0) return true;
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Only a non-empty default value under shell\open\command makes a scheme key count.
        /// </summary>
        private static bool Opens(RegistryKey k)
        {
            using (RegistryKey c = k.OpenSubKey("shell\\open\\command"))
                if (c != null && !string.IsNullOrEmpty(c.GetValue(string.Empty) as string)) return true;
            return false;
        }
    }
}
