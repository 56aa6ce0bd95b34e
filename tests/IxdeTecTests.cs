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

        static readonly Dictionary<Control, CoreWebView2> cores = new Dictionary<Control, CoreWebView2>();

        // The window's own page view: the first WebView2 in it (remembered, as a split moves it).
        public static CoreWebView2 Core(Control c)
        {
            lock (cores) if (cores.ContainsKey(c)) return cores[c];
            foreach (Control x in c.Controls)
            {
                CoreWebView2 k = x is WebView2 ? ((WebView2)x).CoreWebView2 : Core(x);
                if (k != null) { lock (cores) cores[c] = k; return k; }
            }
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

        // A new tab of the first window, as the page's New tab asks for, with its page ready.
        public static WriterWindow NewTab()
        {
            int n = Tabs.All.Count;
            Send(Win, new { type = "tabNew" }, null);
            Until(() => Tabs.All.Count > n);
            return Page(Tabs.All[Tabs.All.Count - 1]);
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
    
        [Fact]
        public void OpenOpenPathReloadAndAChangeOutsideSendTheFile()
        {
            WriterWindow w = Ixde.NewTab();
            string a = Ixde.Docx("Open A.docx", "A"), b = Ixde.Docx("Open B.docx", "B");
            Dictionary<string, object> f = Ixde.Send(w, new { type = "open" }, "file", null, () => Ixde.Dialog(w, a));
            Assert.Equal(a, f["path"]);
            Assert.Equal(Convert.ToBase64String(File.ReadAllBytes(a)), f["b64"]);
            f = Ixde.Send(w, new { type = "openPath", path = b }, "file");
            Assert.Equal(Guard.Hash(File.ReadAllBytes(b)), f["hash"]);
            // a reload of another path reads the file on screen
            Assert.Equal(b, Ixde.Send(w, new { type = "reloadFile", path = a }, "file")["path"]);
            File.WriteAllBytes(b, File.ReadAllBytes(a));
            Dictionary<string, object> c = Ixde.Send(w, new { type = "log", text = "edited" }, "changedOutside");
            Assert.Equal(Guard.Hash(File.ReadAllBytes(a)), c["hash"]);
            Assert.Equal(b, c["path"]);
        }

        [Fact]
        public void SaveWritesThroughTheTemporaryFileKeepsASafetyCopyAndRefusesAConflict()
        {
            WriterWindow w = Ixde.NewTab();
            string p = Ixde.Docx("Save.docx", "One");
            byte[] one = File.ReadAllBytes(p), two = File.ReadAllBytes(Ixde.Docx("Save two.docx", "Two"));
            string h1 = (string)Ixde.Send(w, new { type = "openPath", path = p }, "file")["hash"];
            Dictionary<string, object> s = Ixde.Send(w, new { type = "save", id = 1, path = p, b64 = Convert.ToBase64String(two), @base = h1, label = "Sent" }, "saved");
            Assert.Equal(Guard.Hash(two), s["hash"]);
            Assert.Equal(two, File.ReadAllBytes(p));
            Assert.False(File.Exists(p + ".writer-tmp"));
            Assert.Equal("Sent", ((Dictionary<string, object>)s["version"])["label"]);
            // the first save of the session kept the file as it was, locked, and listed it
            byte[] index = File.ReadAllBytes(Path.Combine(Ixde.Data, "safety", "index.json"));
            Assert.True(Vault.IsLocked(index));
            Dictionary<string, object> v = Ixde.Send(w, new { type = "versions", path = p }, "versions");
            System.Collections.IList items = (System.Collections.IList)v["items"];
            Assert.Equal(2, items.Count);
            string oldId = (string)((Dictionary<string, object>)items[1])["id"];
            Assert.Equal(Convert.ToBase64String(one), Ixde.Send(w, new { type = "versionRead", id = oldId }, "versionFile")["b64"]);
            // the page started from h1, but the disk now holds the second version
            Dictionary<string, object> e = Ixde.Send(w, new { type = "save", id = 2, path = p, b64 = Convert.ToBase64String(one), @base = h1 }, "error");
            Assert.Equal(true, e["conflict"]);
            Assert.Equal(two, File.ReadAllBytes(p));
            Ixde.Send(w, new { type = "versionRestore", id = oldId, path = p }, "versionRestored");
            Assert.Equal(one, File.ReadAllBytes(p));
            Assert.Equal(7, Ixde.Send(w, new { type = "versionsKeep", id = 3, n = 7 }, "ok")["n"]);
        }
    
        [Fact]
        public void SaveAsSaveTextAndTheScrambledCopyGoWhereTheDialogSays()
        {
            WriterWindow w = Ixde.NewTab();
            string b64 = Convert.ToBase64String(File.ReadAllBytes(Ixde.Docx("As.docx", "As"))), dir = Ixde.Root;
            Dictionary<string, object> s = Ixde.Send(w, new { type = "saveAs", id = 1, name = "Copy", b64 }, "saved", null, () => Ixde.Dialog(w, Path.Combine(dir, "Saved as.docx")));
            Assert.Equal("Saved as.docx", s["name"]);
            Assert.Equal(b64, Convert.ToBase64String(File.ReadAllBytes(Path.Combine(dir, "Saved as.docx"))));
            Ixde.Send(w, new { type = "saveText", id = 2, name = "Notes.docx", text = "Line one", kind = "txt" }, "savedText", null, () => Ixde.Dialog(w, Path.Combine(dir, "Notes.txt")));
            Assert.Equal("Line one", File.ReadAllText(Path.Combine(dir, "Notes.txt")));
            Ixde.Send(w, new { type = "saveScrambled", id = 3, name = "Scrambled", b64 }, "scrambledSaved", null, () => Ixde.Dialog(w, Path.Combine(dir, "Scrambled.docx")));
            Assert.Equal(b64, Convert.ToBase64String(File.ReadAllBytes(Path.Combine(dir, "Scrambled.docx"))));
            // a cancelled dialog is said so
            Assert.Equal("saveAs", Ixde.Send(w, new { type = "saveAs", id = 4, name = "X", b64 }, "cancelled", null, () => Ixde.Dialog(w, null))["of"]);
        }

        [Fact]
        public void RecentsTemplatesAndANewDocumentFromATemplate()
        {
            WriterWindow w = Ixde.NewTab();
            string t = Ixde.Docx("Letter template.docx", "Dear");
            Dictionary<string, object> l = Ixde.Send(w, new { type = "addTemplate" }, "templates", null, () => Ixde.Dialog(w, t));
            string kept = Path.Combine(Ixde.Data, "templates", "Letter template.docx");
            Assert.Contains(((System.Collections.IList)l["items"]).Cast<Dictionary<string, object>>(), i => (string)i["path"] == kept);
            string made = Path.Combine(Ixde.Root, "From template.docx");
            Dictionary<string, object> f = Ixde.Send(w, new { type = "useTemplate", path = kept, suggestedName = "New" }, "file", null, () => Ixde.Dialog(w, made));
            Assert.Equal(made, f["path"]);
            Assert.Equal(File.ReadAllBytes(t), File.ReadAllBytes(made));
            Func<Dictionary<string, object>, bool> listed = m => ((System.Collections.IList)m["items"]).Cast<Dictionary<string, object>>().Any(i => (string)i["path"] == made);
            Assert.True(listed(Ixde.Send(w, new { type = "recents" }, "recents")));
            Assert.False(listed(Ixde.Send(w, new { type = "forget", path = made }, "recents")));
        }

        [Fact]
        public void APdfIsPrintedWhereThePdfDialogSays()
        {
            WriterWindow w = Ixde.NewTab();
            string pdf = Path.Combine(Ixde.Root, "Advice.pdf");
            Dictionary<string, object> p = Ixde.Send(w, new { type = "pdfPath", id = 1, name = "Advice.pdf" }, "pdfPath", null, () => Ixde.Dialog(w, pdf));
            Assert.Equal(pdf, p["path"]);
            Assert.Equal("printPdf", Ixde.Send(w, new { type = "printPdf", id = 1, path = pdf, w = 595.3, h = 841.9 }, "saved")["of"]);
            string text = File.ReadAllText(pdf);
            Assert.StartsWith("%PDF-", text);
            Assert.Contains("/MediaBox [0 0 595.3 841.9]", text);
        }

        [Fact]
        public void UnsavedWorkIsKeptListedOpenedAndDiscarded()
        {
            WriterWindow w = Ixde.NewTab();
            byte[] doc = File.ReadAllBytes(Ixde.Docx("Unsaved.docx", "Unsaved"));
            string a = "key-" + Guid.NewGuid().ToString("N"), b = "key-" + Guid.NewGuid().ToString("N");
            Ixde.Send(w, new { type = "recoveryKeep", key = a, name = "Unsaved.docx", path = "", words = 1, b64 = Convert.ToBase64String(doc) }, null);
            Func<Dictionary<string, object>, bool> hasA = m => ((System.Collections.IList)m["list"]).Cast<Dictionary<string, object>>().Any(i => (string)i["key"] == a);
            // the window holding a piece keeps it off the list; once it holds another, a is offered
            Assert.False(hasA(Ixde.Send(w, new { type = "recoveryList", id = 1 }, "recoveryList")));
            Ixde.Send(w, new { type = "recoveryKeep", key = b, name = "Other.docx", path = "", words = 1, b64 = Convert.ToBase64String(doc) }, null);
            Assert.True(hasA(Ixde.Send(w, new { type = "recoveryList", id = 2 }, "recoveryList")));
            Dictionary<string, object> o = Ixde.Send(w, new { type = "recoveryOpen", id = 3, key = a }, "openBytes");
            Assert.Equal(Convert.ToBase64String(doc), o["b64"]);
            Assert.Equal(true, o["recovered"]);
            Ixde.Until(() => Ixde.Core(w).Posted.Any(x => x.Contains("\"recoveryOpened\"")));
            Assert.False(hasA(Ixde.Send(w, new { type = "recoveryList", id = 4 }, "recoveryList")));
            Ixde.Send(w, new { type = "recoveryDiscard", key = b }, null);
            Ixde.Send(w, new { type = "recoveryDrop", key = b }, null);
            Ixde.Until(() => !File.Exists(Path.Combine(Ixde.Data, "recovery", b + ".docx")));
        }

        [Fact]
        public void KeptValuesThemeTitleAppInfoAndTheLog()
        {
            WriterWindow w = Ixde.NewTab();
            Ixde.Send(w, new { type = "kvSet", id = 1, key = "set.zoom", value = 1.25 }, "ok");
            Assert.Equal(1.25m, Convert.ToDecimal(Ixde.Send(w, new { type = "kvGet", id = 2, key = "set.zoom" }, "kvValue")["value"]));
            Assert.Equal("kvGet", Ixde.Send(w, new { type = "kvGet", id = 3, key = "../x" }, "error")["of"]);
            Ixde.Send(w, new { type = "theme", dark = true }, null);
            Ixde.Send(w, new { type = "title", text = "Advice for Kim" }, null);
            Ixde.Until(() => (string)w.Invoke(new Func<string>(() => w.Text)) == "Advice for Kim");
            Assert.Equal(System.Drawing.Color.FromArgb(20, 26, 36).ToArgb(), ((System.Drawing.Color)w.Invoke(new Func<System.Drawing.Color>(() => w.BackColor))).ToArgb());
            Dictionary<string, object> i = Ixde.Send(w, new { type = "appInfo", id = 4 }, "appInfo", m => m.ContainsKey("id"));
            Assert.Equal("0.6.0", i["version"]);
            Ixde.Send(w, new { type = "log", text = "line\none" }, null);
            Assert.Contains("Page: line one", (string)Ixde.Send(w, new { type = "logTail" }, "logTail")["text"]);
        }

        [Fact]
        public void AClosingTabAsksThePageAndWaitsForItsAnswer()
        {
            WriterWindow w = Ixde.NewTab();
            Func<bool> gone = () => w.IsDisposed;
            Ixde.Send(w, new { type = "tabClose", id = w.TabId }, "closing");
            Ixde.Send(w, new { type = "closeWait" }, null);
            Ixde.Send(w, new { type = "closeCancel" }, null);
            Thread.Sleep(3500);
            Assert.False(gone());
            Ixde.Send(w, new { type = "tabClose", id = w.TabId }, "closing");
            Ixde.Send(w, new { type = "closeWait" }, null);
            Ixde.Send(w, new { type = "closeNow" }, null);
            Ixde.Until(gone);
            WriterWindow v = Ixde.NewTab();
            Ixde.Send(v, new { type = "tabClose", id = v.TabId }, "closing");
            Ixde.Send(v, new { type = "closeReady" }, null);
            Ixde.Until(() => v.IsDisposed);
        }
    
        [Fact]
        public void TabsSwitchStepSplitMoveOutAndAreKeptForTheNextStart()
        {
            WriterWindow a = Ixde.NewTab(), b = Ixde.NewTab();
            string doc = Ixde.Docx("Tab A.docx", "A");
            Ixde.Send(a, new { type = "openPath", path = doc }, "file");
            Dictionary<string, object> t = Ixde.Send(a, new { type = "tabInfo", home = false, path = doc, name = "Tab A", unsaved = true }, "tabs");
            Dictionary<string, object> mine = ((System.Collections.IList)t["items"]).Cast<Dictionary<string, object>>().First(i => (int)i["id"] == a.TabId);
            Assert.Equal(new object[] { "Tab A", true, false }, new[] { mine["name"], mine["unsaved"], mine["home"] });
            Assert.Equal(b.TabId, Ixde.Send(b, new { type = "tabsWanted" }, "tabs")["me"]);
            Ixde.Send(b, new { type = "tabSwitch", id = a.TabId }, "tabs");
            Assert.Same(a, Tabs.Active);
            Ixde.Send(a, new { type = "tabStep", d = 1 }, "tabs");
            Assert.NotSame(a, Tabs.Active);
            Ixde.Send(b, new { type = "tabHome" }, "tabs");
            Assert.True(Tabs.Active.TabAtHome);
            // side by side: a on the left, then swapped, then back to one
            TabGroup g = a.Group;
            Ixde.Send(b, new { type = "tabSideBySide", id = a.TabId, side = "left" }, "tabs");
            Assert.True(g.Paired);
            Assert.Same(a, g.Left);
            Ixde.Send(b, new { type = "splitSwap" }, "tabs");
            Assert.Same(b, g.Left);
            Ixde.Send(b, new { type = "splitClose" }, "tabs");
            Assert.False(g.Paired);
            Ixde.Send(b, new { type = "tabSideBySide", id = a.TabId, side = "right" }, "tabs");
            Ixde.Send(a, new { type = "tabSideEnd" }, "tabs");
            Assert.False(g.Paired);
            Ixde.Send(b, new { type = "tabNewWindow", id = b.TabId }, "tabs");
            Assert.NotSame(g, b.Group);
            Assert.Single(b.Group.Tabs);
            // the reports open in each window are kept, and the next start opens them again
            Ixde.Until(() => Settings.Load().ContainsKey("tabSession") && Ixde.Json.Serialize(Settings.Load()["tabSession"]).Contains("Tab A.docx"));
            int n = Tabs.All.Count;
            object shown = a.Invoke(new Func<object>(() => typeof(Tabs).GetMethod("Restore", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { null })));
            Assert.NotNull(shown);
            Assert.Contains(Tabs.All.Skip(n), x => x.TabPath == doc);
        }
    }
}
