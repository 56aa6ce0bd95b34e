using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using IxdeTec;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using Xunit;

namespace TALDAREN.Tests
{
    // One IxdeTec run for every IxdeTec test, as the program starts it (App.Run with a document on
    // its command line), on its own window thread and with a data folder of its own. The page is
    // played by the WebView2 stand-in: RaiseWebMessage is what the page posts, Posted what it got.
    [CollectionDefinition("IxdeTec")]
    public class IxdeRun : ICollectionFixture<IxdeRun>, IDisposable
    {
        public IxdeRun() { Ixde.Win.GetType(); }

        // The run's window thread leaves its loop as at the program's end, before the test domain goes.
        public void Dispose()
        {
            ApplicationContext ctx = (ApplicationContext)typeof(Tabs).GetField("ctx", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            Ixde.Win.Invoke(new Action(ctx.ExitThread));
            Ixde.Thread.Join(5000);
        }
    }

    public static class Ixde
    {
        public static Thread Thread;
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "ixdetec-tests-" + Guid.NewGuid().ToString("N").Substring(0, 8));
        public static readonly string Data = Path.Combine(Root, "data", "IxdeTec");
        public static readonly JavaScriptSerializer Json = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
        public static readonly string First;
        static readonly object gate = new object();

        static Ixde()
        {
            Directory.CreateDirectory(Data);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Root, "data"));
            File.WriteAllText(Path.Combine(Data, "settings.json"), "{\"autoUpdate\":false}");
            // Anything the updater asks of the network meets a closed port on this machine instead.
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:9");
            string first = First = Docx("First.docx", "Advice for Sam");
            Thread t = Thread = new Thread(delegate() { App.Run(new[] { "--quiet", first }); }) { IsBackground = true, Name = "IxdeTec" };
            t.SetApartmentState(ApartmentState.STA);
            t.Start();
            Until(() => Tabs.All.Count > 0, 20000);
            Page(Tabs.All[0]);
        }

        static readonly HashSet<WriterWindow> loaded = new HashSet<WriterWindow>();

        // The window's page loaded and said ready, as the page does once it has loaded.
        public static WriterWindow Page(WriterWindow w)
        {
            Until(() => Core(w) != null && Core(w).Source.StartsWith("https://writer.app/"));
            lock (loaded) if (loaded.Add(w)) Send(w, new { type = "ready" }, "hello");
            return w;
        }

        public static void Until(Func<bool> ok, int ms = 10000)
        {
            for (DateTime end = DateTime.Now.AddMilliseconds(ms); !ok(); Thread.Sleep(50))
                if (DateTime.Now > end) throw new TimeoutException("IxdeTec did not get there in time");
        }

        // A Word document with one paragraph, in the test folder.
        public static string Docx(string name, string text)
        {
            string p = Path.Combine(Root, name);
            using (ZipArchive z = new ZipArchive(File.Create(p), ZipArchiveMode.Create))
            {
                Put(z, "[Content_Types].xml", "<?xml version=\"1.0\"?><Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\"><Default Extension=\"xml\" ContentType=\"application/xml\"/></Types>");
                Put(z, "word/document.xml", "<?xml version=\"1.0\"?><w:document xmlns:w=\"http://schemas.openxmlformats.org/wordprocessingml/2006/main\"><w:body><w:p><w:r><w:t>" + text + "</w:t></w:r></w:p></w:body></w:document>");
            }
            return p;
        }

        static void Put(ZipArchive z, string name, string text)
        {
            using (StreamWriter w = new StreamWriter(z.CreateEntry(name).Open())) w.Write(text);
        }

        // The window's own page view: the first WebView2 in it.
        public static CoreWebView2 Core(Control c)
        {
            foreach (Control x in c.Controls) { CoreWebView2 k = x is WebView2 ? ((WebView2)x).CoreWebView2 : Core(x); if (k != null) return k; }
            return null;
        }

        public static WriterWindow Win { get { return Tabs.All[0]; } }

        // The page posts msg to window w; the host's answers of the given type that come after it,
        // waited for until one matches (or only counted when none is wanted).
        public static Dictionary<string, object> Send(WriterWindow w, object msg, string reply, Func<Dictionary<string, object>, bool> match = null, Action then = null)
        {
            lock (gate)
            {
                CoreWebView2 core = Core(w);
                int from = core.Posted.Length;
                core.RaiseWebMessage(Json.Serialize(msg));
                if (then != null) then();
                Dictionary<string, object> got = null;
                if (reply != null) Until(() => (got = After(core, from).FirstOrDefault(m => (string)m["type"] == reply && (match == null || match(m)))) != null);
                return got;
            }
        }

        public static List<Dictionary<string, object>> After(CoreWebView2 core, int from)
        {
            return core.Posted.Skip(from).Select(s => Json.Deserialize<Dictionary<string, object>>(s)).ToList();
        }

        // Answers the file dialog the window shows as a person would: a name typed and the button
        // pressed, or Cancel when file is null.
        public static void Dialog(WriterWindow w, string file)
        {
            Until(() => (bool)w.Invoke(new Func<bool>(delegate
            {
                foreach (Form f in Application.OpenForms)
                {
                    FileDialog d = f.GetType().GetField("owner", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(f) as FileDialog;
                    if (d == null || !f.Visible) continue;
                    if (file != null) ((ComboBox)typeof(FileDialog).GetField("fileNameComboBox", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(d)).Text = file;
                    typeof(FileDialog).GetMethod(file == null ? "OnClickCancelButton" : "OnClickOpenSaveButton", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(d, new object[] { null, EventArgs.Empty });
                    return true;
                }
                return false;
            })));
        }
    }

    [Collection("IxdeTec")]
    public class IxdeTecTests
    {
        [Fact]
        public void AMissingDocumentHandedOverByASecondStartIsReportedInItsTab()
        {
            string missing = Path.Combine(Ixde.Root, "Gone.docx");
            Thread t = new Thread(delegate() { App.Run(new[] { missing }); });
            t.SetApartmentState(ApartmentState.STA);
            t.Start();
            Assert.True(t.Join(10000));
            WriterWindow w = null;
            Ixde.Until(() => (w = Tabs.All.Find(x => x.TabPath == missing)) != null);
            Ixde.Until(() => Ixde.Core(w) != null && Ixde.Core(w).Source.StartsWith("https://writer.app/"));
            Dictionary<string, object> e = Ixde.Send(w, new { type = "ready" }, "error");
            Assert.Equal("openPath", e["of"]);
            Assert.Equal("That file could not be found. It may have been moved, renamed or deleted.", e["message"]);
        }

        [Fact]
        public void ReadyIsAnsweredWithHelloAppInfoAndTheCommandLineDocument()
        {
            WriterWindow w = Ixde.Win;
            Dictionary<string, object> hello = Ixde.Send(w, new { type = "ready" }, "hello");
            Assert.Equal("0.6.0", hello["version"]);
            CoreWebView2 core = Ixde.Core(w);
            Ixde.Until(() => core.Posted.Any(s => s.Contains("\"type\":\"file\"")));
            List<Dictionary<string, object>> all = Ixde.After(core, 0);
            Assert.Contains(all, m => (string)m["type"] == "appInfo" && (bool)m["autoUpdate"] == false);
            Dictionary<string, object> file = all.First(m => (string)m["type"] == "file");
            Assert.Equal(Ixde.First, file["path"]);
            byte[] bytes = File.ReadAllBytes(Ixde.First);
            Assert.Equal(Convert.ToBase64String(bytes), file["b64"]);
            Assert.Equal(Guard.Hash(bytes), file["hash"]);
        }
    }
}
