using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Web.WebView2.Core;

namespace IxdeTec
{
    // The fonts Office has downloaded for this user (its cloud fonts), served to the page so a
    // report set in one of them shows in it.
    public static class CloudFonts
    {
        const string Host = "fonts.writer.app";

        static string Dir
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Path.Combine("Microsoft", Path.Combine("FontCache", Path.Combine("4", "CloudFonts")))); }
        }

        public static void Map(CoreWebView2 core)
        {
            try { if (Directory.Exists(Dir)) core.SetVirtualHostNameToFolderMapping(Host, Dir, CoreWebView2HostResourceAccessKind.Allow); }
            catch (Exception e) { Native.Log("Cloud fonts not mapped: " + e.Message); }
        }

        // Each font file as its family (its folder's name) and the address the page loads it from.
        public static List<object> List()
        {
            List<object> list = new List<object>();
            if (!Directory.Exists(Dir)) return list;
            foreach (string fam in Directory.GetDirectories(Dir))
                foreach (string f in Directory.GetFiles(fam))
                {
                    string ext = Path.GetExtension(f).ToLowerInvariant();
                    if (ext != ".ttf" && ext != ".otf") continue;
                    list.Add(Msg.Of("font", "family", Path.GetFileName(fam), "url", "https://" + Host + "/" + Uri.EscapeDataString(Path.GetFileName(fam)) + "/" + Uri.EscapeDataString(Path.GetFileName(f))));
                }
            return list;
        }
    }
}
