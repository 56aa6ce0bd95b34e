/*
 * Drives one running instance of the writer app from xUnit tests by posting page messages into a
 * window's WebView2 core and reading back the JSON answers the host posts to it. Ixde's static
 * constructor starts the app once on an STA window thread, with a private data folder under a temp
 * root, and every test in the collection shares that run, its window list and its data. Send
 * handles each exchange under one lock: it notes how many posts already exist, raises the message,
 * then waits only among later posts for the wanted answer. Most tests open a fresh tab with NewTab
 * and answer file dialogs through Dialog while Send waits. The fixture's Dispose ends the window
 * thread's loop, restores the environment variable and the synchronization control, and deletes
 * the temp root.
 */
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
        /// <summary>
        /// Reading Ixde.Win runs Ixde's static constructor, which starts the app and waits for its
        /// first window; GetType only makes the expression a statement.
        /// </summary>
        public IxdeRun() { Ixde.Win.GetType(); }

        // The run's window thread leaves its loop as at the program's end, before the test domain goes.
        public void Dispose()
        {
            // The private static ApplicationContext held by Tabs is read by reflection so that its
            // loop can be ended from this thread.
            ApplicationContext ctx = (ApplicationContext)typeof(Tabs).GetField("ctx", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            // Mono's X11 driver posts the quit to the context's main form, else to a window of the
            // first WinForms thread (which may be another test's).
            Ixde.Win.Invoke(new Action(delegate { ctx.MainForm = Ixde.Win; ctx.ExitThread(); }));
            // Waits at most five seconds; the Join result is not checked, so cleanup goes on
            // either way.
            Ixde.Thread.Join(5000);
            // Puts back the value captured before the static constructor changed it; a captured
            // null removes the variable again.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Ixde.DataHomeBefore);
            // A failure to delete, such as a file still held open, is swallowed so disposal
            // finishes.
            try { Directory.Delete(Ixde.Root, true); } catch { }
            // Restores the control that the synchronization context used before this run replaced
            // it on its window thread.
            Ixde.ContextControl.SetValue(null, Ixde.OtherContext);
        }
    }

    /// <summary>
    /// Static field initialisers run in order before the static constructor body, so DataHomeBefore
    /// and OtherContext hold the values from before the constructor changes them.
    /// </summary>
    public static class Ixde
    {
        /// <summary>
        /// Set in the static constructor and joined by the fixture's Dispose.
        /// </summary>
        public static Thread Thread;
        public static readonly string DataHomeBefore = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
        /// <summary>
        /// One reflected handle, used both to install this run's control and to put the earlier one
        /// back.
        /// </summary>
        public static readonly FieldInfo ContextControl = typeof(WindowsFormsSynchronizationContext).GetField("invoke_control", BindingFlags.Static | BindingFlags.NonPublic);
        public static readonly object OtherContext = ContextControl.GetValue(null);
        /// <summary>
        /// Unique per test process: the first eight hex characters of a new Guid are appended to
        /// the folder name.
        /// </summary>
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "ixdetec-tests-" + Guid.NewGuid().ToString("N").Substring(0, 8));
        /// <summary>
        /// The app's folder under the XDG data home set below; the tests read settings, the log,
        /// safety copies, templates and recovery files from here.
        /// </summary>
        public static readonly string Data = Path.Combine(Root, "data", "IxdeTec");
        /// <summary>
        /// File answers carry whole documents as base64, and the serializer's default length limit
        /// is far smaller than int.MaxValue.
        /// </summary>
        public static readonly JavaScriptSerializer Json = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
        /// <summary>
        /// Path of the document on the app's command line, set once in the static constructor.
        /// </summary>
        public static readonly string First;
        /// <summary>
        /// Held for the whole of each Send, so no two exchanges interleave between counting posts
        /// and matching answers.
        /// </summary>
        static readonly object gate = new object();

        static Ixde()
        {
            // Creates Root, data and IxdeTec in one call.
            Directory.CreateDirectory(Data);
            // Must be set before App.Run starts, so the app's data folder resolves to Data.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Root, "data"));
            // autoUpdate false is what the ready test later finds in appInfo.
            File.WriteAllText(Path.Combine(Data, "settings.json"), "{\"autoUpdate\":false}");
            // Anything the updater asks of the network meets a closed port on this machine instead.
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:9");
            // The local copy is what the thread delegate captures.
            string first = First = Docx("First.docx", "Advice for Sam");
            FieldInfo cc = ContextControl;
            Thread t = Thread = new Thread(delegate()
            {
                // Mono posts every WinForms SynchronizationContext through one control made on the
                // first thread that used one (another test's); for this run it is made here, on the
                // window thread, as it is in the program.
                Control c = new Control();
                // CreateControl makes the handle on this thread, so work posted through the
                // control runs here.
                c.CreateControl();
                cc.SetValue(null, c);
                // The thread stays in this call until Dispose ends the context's loop and joins
                // it.
                App.Run(new[] { "--quiet", first });
            }) { IsBackground = true, Name = "IxdeTec" };
            // WinForms and WebView2 need an STA thread, and the apartment must be set before
            // Start.
            t.SetApartmentState(ApartmentState.STA);
            t.Start();
            // Waits up to 20 seconds for the first window to appear in Tabs.All, twice Until's
            // default.
            Until(() => Tabs.All.Count > 0, 20000);
            // Then waits for that window's page and sends its single ready.
            Page(Tabs.All[0]);
        }

        /// <summary>
        /// Windows already sent ready, so Page sends it at most once per window even when called
        /// again.
        /// </summary>
        static readonly HashSet<WriterWindow> loaded = new HashSet<WriterWindow>();

        // The window's page loaded and said ready, as the page does once it has loaded.
        public static WriterWindow Page(WriterWindow w)
        {
            // The page counts as loaded once the view exists and its Source is on the app's page
            // origin.
            Until(() => Core(w) != null && Core(w).Source.StartsWith("https://writer.app/"));
            // HashSet.Add is false for a window already in the set, which skips a second ready;
            // otherwise Send waits for the hello it answers with.
            lock (loaded) if (loaded.Add(w)) Send(w, new { type = "ready" }, "hello");
            return w;
        }

        /// <summary>
        /// Polls every 50 ms, checking ok before each sleep, so a condition already true returns at
        /// once; the 10000 ms default allows about 200 polls before TimeoutException.
        /// </summary>
        public static void Until(Func<bool> ok, int ms = 10000)
        {
            for (DateTime end = DateTime.Now.AddMilliseconds(ms); !ok(); Thread.Sleep(50))
                if (DateTime.Now > end) throw new TimeoutException("IxdeTec did not get there in time");
        }

        // A Word document with one paragraph, in the test folder.
        public static string Docx(string name, string text)
        {
            // Written directly under Root; File.Create overwrites a document of the same name.
            string p = Path.Combine(Root, name);
            // Disposing the archive writes its central directory and closes the file stream.
            using (ZipArchive z = new ZipArchive(File.Create(p), ZipArchiveMode.Create))
            {
                Put(z, "[Content_Types].xml", "<?xml version=\"1.0\"?><Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\"><Default Extension=\"xml\" ContentType=\"application/xml\"/></Types>");
                // The given text becomes the single run of the single paragraph.
                Put(z, "word/document.xml", "<?xml version=\"1.0\"?><w:document xmlns:w=\"http://schemas.openxmlformats.org/wordprocessingml/2006/main\"><w:body><w:p><w:r><w:t>" + text + "</w:t></w:r></w:p></w:body></w:document>");
            }
            return p;
        }

        static void Put(ZipArchive z, string name, string text)
        {
            // Each entry's writer is disposed before the next entry is created; in Create mode a
            // ZipArchive allows one open entry at a time.
            using (StreamWriter w = new StreamWriter(z.CreateEntry(name).Open())) w.Write(text);
        }

        /// <summary>
        /// Once found, a window keeps returning the same core even after a split moves its
        /// controls.
        /// </summary>
        static readonly Dictionary<Control, CoreWebView2> cores = new Dictionary<Control, CoreWebView2>();

        // The window's own page view: the first WebView2 in it (remembered, as a split moves it).
        public static CoreWebView2 Core(Control c)
        {
            // A cache hit returns before any search.
            lock (cores) if (cores.ContainsKey(c)) return cores[c];
            // Depth-first over children in Controls order; the first WebView2 with a non-null core
            // wins, and a WebView2 whose core is still null is passed over.
            foreach (Control x in c.Controls)
            {
                CoreWebView2 k = x is WebView2 ? ((WebView2)x).CoreWebView2 : Core(x);
                // Only a found core is cached, so a null result is searched again on the next
                // call, which lets Until poll until the view is ready.
                if (k != null) { lock (cores) cores[c] = k; return k; }
            }
            return null;
        }

        /// <summary>
        /// The first registered window, the one the run opened with the command-line document.
        /// </summary>
        public static WriterWindow Win { get { return Tabs.All[0]; } }

        // The page posts msg to window w; the host's answers of the given type that come after it,
        // waited for until one matches (or only counted when none is wanted).
        public static Dictionary<string, object> Send(WriterWindow w, object msg, string reply, Func<Dictionary<string, object>, bool> match = null, Action then = null)
        {
            // The lock covers the wait too, so another exchange cannot post in between.
            lock (gate)
            {
                CoreWebView2 core = Core(w);
                // With 12 posts already made, only posts from index 12 on are searched for the
                // answer.
                int from = core.Posted.Length;
                // Delivers the JSON to the host as if the page had posted it.
                core.RaiseWebMessage(Json.Serialize(msg));
                // Runs after the message is raised, so a dialog the host opens for it is answered
                // before the wait; Dialog itself polls until the dialog shows.
                if (then != null) then();
                Dictionary<string, object> got = null;
                // Each poll re-reads every later post and takes the first match in post order;
                // with reply null nothing is awaited and null is returned.
                if (reply != null) Until(() => (got = After(core, from).FirstOrDefault(m => (string)m["type"] == reply && (match == null || match(m)))) != null);
                return got;
            }
        }

        // A new tab of the first window, as the page's New tab asks for, with its page ready.
        public static WriterWindow NewTab()
        {
            // The new tab is taken to be the last entry once Tabs.All grows past n.
            int n = Tabs.All.Count;
            // Always asked through the first window, with no answer awaited.
            Send(Win, new { type = "tabNew" }, null);
            Until(() => Tabs.All.Count > n);
            return Page(Tabs.All[Tabs.All.Count - 1]);
        }

        public static List<Dictionary<string, object>> After(CoreWebView2 core, int from)
        {
            // Each post is parsed as a JSON object; nested objects come back as dictionaries and
            // arrays as lists, which the tests cast to IList.
            return core.Posted.Skip(from).Select(s => Json.Deserialize<Dictionary<string, object>>(s)).ToList();
        }

        // Answers the file dialog the window shows as a person would: a name typed and the button
        // pressed, or Cancel when file is null.
        public static void Dialog(WriterWindow w, string file)
        {
            // The search runs on w's thread through Invoke, since forms must be touched there, and
            // Until repeats it until a dialog has been answered.
            Until(() => (bool)w.Invoke(new Func<bool>(delegate
            {
                foreach (Form f in Application.OpenForms)
                {
                    // A dialog's form is recognised by a private owner field holding a FileDialog;
                    // forms without that field give null through ?. and are skipped.
                    FileDialog d = f.GetType().GetField("owner", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(f) as FileDialog;
                    // A dialog not yet visible is left for the next poll.
                    if (d == null || !f.Visible) continue;
                    // The name is typed into the dialog's private file name box; for Cancel
                    // nothing is typed.
                    if (file != null) ((ComboBox)typeof(FileDialog).GetField("fileNameComboBox", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(d)).Text = file;
                    // The private button handler is called directly, with a null sender, as a
                    // click would call it.
                    typeof(FileDialog).GetMethod(file == null ? "OnClickCancelButton" : "OnClickOpenSaveButton", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(d, new object[] { null, EventArgs.Empty });
                    // Only the first visible dialog is answered per call.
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
        public void AMissingDocumentHandedOverByASecondStartIsReportedInItsTabAndDocumentsLeftByAnUpdateReopen()
        {
            string missing = Path.Combine(Ixde.Root, "Gone.docx");
            // A second start, on its own STA thread, as a second launch of the program would be.
            Thread t = new Thread(delegate() { App.Run(new[] { missing }); });
            t.SetApartmentState(ApartmentState.STA);
            t.Start();
            // The second start returns within ten seconds, handing the path to the running run
            // instead of staying open.
            Assert.True(t.Join(10000));
            WriterWindow w = null;
            Ixde.Until(() => (w = Tabs.All.Find(x => x.TabPath == missing)) != null);
            // Page is not used here: it would wait for hello, and the answer wanted is the error.
            Ixde.Until(() => Ixde.Core(w) != null && Ixde.Core(w).Source.StartsWith("https://writer.app/"));
            // The error names openPath as the request that failed.
            Dictionary<string, object> e = Ixde.Send(w, new { type = "ready" }, "error");
            Assert.Equal("openPath", e["of"]);
            Assert.Equal("That file could not be found. It may have been moved, renamed or deleted.", e["message"]);
            // Left to reopen by an update: a start with no document opens the first, the second goes to a window of its own.
            string one = Ixde.Docx("Reopen one.docx", "One"), two = Ixde.Docx("Reopen two.docx", "Two");
            // Listed to reopen at the next start.
            Reopen.Add(one);
            Reopen.Add(two);
            // A start with no arguments.
            t = new Thread(delegate() { App.Run(new string[0]); });
            t.SetApartmentState(ApartmentState.STA);
            t.Start();
            Assert.True(t.Join(10000));
            Ixde.Until(() => Tabs.All.Exists(x => x.TabPath == one));
            // The log under Data records the reopen.
            Assert.Contains("Reopen after update: ", File.ReadAllText(Path.Combine(Ixde.Data, "log.txt")));
        }

        [Fact]
        public void ReadyIsAnsweredWithHelloAppInfoAndTheCommandLineDocument()
        {
            WriterWindow w = Ixde.Win;
            // A second ready to the first window, after Page's; only posts after it count, so this
            // hello is a new answer.
            Dictionary<string, object> hello = Ixde.Send(w, new { type = "ready" }, "hello");
            Assert.Equal("0.6.0", hello["version"]);
            CoreWebView2 core = Ixde.Core(w);
            // The file message may come after hello, so it is polled for separately.
            Ixde.Until(() => core.Posted.Any(s => s.Contains("\"type\":\"file\"")));
            // From 0: every post since the page started, including the answers to the first ready.
            List<Dictionary<string, object>> all = Ixde.After(core, 0);
            Assert.Contains(all, m => (string)m["type"] == "appInfo" && (bool)m["autoUpdate"] == false);
            Dictionary<string, object> file = all.First(m => (string)m["type"] == "file");
            Assert.Equal(Ixde.First, file["path"]);
            byte[] bytes = File.ReadAllBytes(Ixde.First);
            Assert.Equal(Convert.ToBase64String(bytes), file["b64"]);
            // The same Guard.Hash value that later saves send back as their base.
            Assert.Equal(Guard.Hash(bytes), file["hash"]);
        }
    
        [Fact]
        public void OpenOpenPathReloadAndAChangeOutsideSendTheFile()
        {
            WriterWindow w = Ixde.NewTab();
            string a = Ixde.Docx("Open A.docx", "A"), b = Ixde.Docx("Open B.docx", "B");
            // open shows a dialog, answered with a through the then callback.
            Dictionary<string, object> f = Ixde.Send(w, new { type = "open" }, "file", null, () => Ixde.Dialog(w, a));
            Assert.Equal(a, f["path"]);
            Assert.Equal(Convert.ToBase64String(File.ReadAllBytes(a)), f["b64"]);
            f = Ixde.Send(w, new { type = "openPath", path = b }, "file");
            Assert.Equal(Guard.Hash(File.ReadAllBytes(b)), f["hash"]);
            // a reload of another path reads the file on screen
            Assert.Equal(b, Ixde.Send(w, new { type = "reloadFile", path = a }, "file")["path"]);
            // b changes on disk behind the page's back.
            File.WriteAllBytes(b, File.ReadAllBytes(a));
            // Any message serves; what is awaited is a changedOutside posted after it, naming b
            // with the hash of its new contents.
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
            // The base is h1, the hash the page loaded, which still matches the disk; the label
            // becomes the new version's label.
            Dictionary<string, object> s = Ixde.Send(w, new { type = "save", id = 1, path = p, b64 = Convert.ToBase64String(two), @base = h1, label = "Sent" }, "saved");
            Assert.Equal(Guard.Hash(two), s["hash"]);
            Assert.Equal(two, File.ReadAllBytes(p));
            // No file is left at the path with .writer-tmp appended.
            Assert.False(File.Exists(p + ".writer-tmp"));
            Assert.Equal("Sent", ((Dictionary<string, object>)s["version"])["label"]);
            // the first save of the session kept the file as it was, locked, and listed it
            byte[] index = File.ReadAllBytes(Path.Combine(Ixde.Data, "safety", "index.json"));
            // Vault.IsLocked is checked on the raw bytes of the safety index.
            Assert.True(Vault.IsLocked(index));
            Dictionary<string, object> v = Ixde.Send(w, new { type = "versions", path = p }, "versions");
            System.Collections.IList items = (System.Collections.IList)v["items"];
            // Two versions: the second item holds the original contents.
            Assert.Equal(2, items.Count);
            string oldId = (string)((Dictionary<string, object>)items[1])["id"];
            Assert.Equal(Convert.ToBase64String(one), Ixde.Send(w, new { type = "versionRead", id = oldId }, "versionFile")["b64"]);
            // the page started from h1, but the disk now holds the second version
            Dictionary<string, object> e = Ixde.Send(w, new { type = "save", id = 2, path = p, b64 = Convert.ToBase64String(one), @base = h1 }, "error");
            // The disk hash no longer equals h1, so the save is refused as a conflict and the file
            // keeps the second contents.
            Assert.Equal(true, e["conflict"]);
            Assert.Equal(two, File.ReadAllBytes(p));
            // Restoring the old version writes the original bytes back.
            Ixde.Send(w, new { type = "versionRestore", id = oldId, path = p }, "versionRestored");
            Assert.Equal(one, File.ReadAllBytes(p));
            // versionsKeep answers ok with the count it was given.
            Assert.Equal(7, Ixde.Send(w, new { type = "versionsKeep", id = 3, n = 7 }, "ok")["n"]);
        }
    
        [Fact]
        public void SaveAsSaveTextAndTheScrambledCopyGoWhereTheDialogSays()
        {
            WriterWindow w = Ixde.NewTab();
            string b64 = Convert.ToBase64String(File.ReadAllBytes(Ixde.Docx("As.docx", "As"))), dir = Ixde.Root;
            // The answer names only the file; its folder comes from the dialog.
            Dictionary<string, object> s = Ixde.Send(w, new { type = "saveAs", id = 1, name = "Copy", b64 }, "saved", null, () => Ixde.Dialog(w, Path.Combine(dir, "Saved as.docx")));
            Assert.Equal("Saved as.docx", s["name"]);
            Assert.Equal(b64, Convert.ToBase64String(File.ReadAllBytes(Path.Combine(dir, "Saved as.docx"))));
            // kind txt writes plain text at the dialog's path even though the suggested name ends
            // in .docx.
            Ixde.Send(w, new { type = "saveText", id = 2, name = "Notes.docx", text = "Line one", kind = "txt" }, "savedText", null, () => Ixde.Dialog(w, Path.Combine(dir, "Notes.txt")));
            Assert.Equal("Line one", File.ReadAllText(Path.Combine(dir, "Notes.txt")));
            // The file written is asserted byte-for-byte equal to what was sent.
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
            // The chosen file is copied into Data/templates under its own name, and the answer
            // lists the templates.
            Dictionary<string, object> l = Ixde.Send(w, new { type = "addTemplate" }, "templates", null, () => Ixde.Dialog(w, t));
            string kept = Path.Combine(Ixde.Data, "templates", "Letter template.docx");
            Assert.Contains(((System.Collections.IList)l["items"]).Cast<Dictionary<string, object>>(), i => (string)i["path"] == kept);
            string made = Path.Combine(Ixde.Root, "From template.docx");
            // useTemplate asks where to create the document; the file made there is a byte copy of
            // the template.
            Dictionary<string, object> f = Ixde.Send(w, new { type = "useTemplate", path = kept, suggestedName = "New" }, "file", null, () => Ixde.Dialog(w, made));
            Assert.Equal(made, f["path"]);
            Assert.Equal(File.ReadAllBytes(t), File.ReadAllBytes(made));
            // True when the answer's items include the made document.
            Func<Dictionary<string, object>, bool> listed = m => ((System.Collections.IList)m["items"]).Cast<Dictionary<string, object>>().Any(i => (string)i["path"] == made);
            Assert.True(listed(Ixde.Send(w, new { type = "recents" }, "recents")));
            // forget answers with the recents list, which no longer holds it.
            Assert.False(listed(Ixde.Send(w, new { type = "forget", path = made }, "recents")));
        }

        [Fact]
        public void APdfIsPrintedWhereThePdfDialogSays()
        {
            WriterWindow w = Ixde.NewTab();
            string pdf = Path.Combine(Ixde.Root, "Advice.pdf");
            // pdfPath answers with the path the dialog gave.
            Dictionary<string, object> p = Ixde.Send(w, new { type = "pdfPath", id = 1, name = "Advice.pdf" }, "pdfPath", null, () => Ixde.Dialog(w, pdf));
            Assert.Equal(pdf, p["path"]);
            // The page size is given in PDF points, 595.3 by 841.9 for A4, and is written into the
            // MediaBox as sent.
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
            // Random keys, so pieces left by other runs never match.
            string a = "key-" + Guid.NewGuid().ToString("N"), b = "key-" + Guid.NewGuid().ToString("N");
            // recoveryKeep gets no answer, so none is awaited.
            Ixde.Send(w, new { type = "recoveryKeep", key = a, name = "Unsaved.docx", path = "", words = 1, b64 = Convert.ToBase64String(doc) }, null);
            Func<Dictionary<string, object>, bool> hasA = m => ((System.Collections.IList)m["list"]).Cast<Dictionary<string, object>>().Any(i => (string)i["key"] == a);
            // the window holding a piece keeps it off the list; once it holds another, a is offered
            Assert.False(hasA(Ixde.Send(w, new { type = "recoveryList", id = 1 }, "recoveryList")));
            Ixde.Send(w, new { type = "recoveryKeep", key = b, name = "Other.docx", path = "", words = 1, b64 = Convert.ToBase64String(doc) }, null);
            Assert.True(hasA(Ixde.Send(w, new { type = "recoveryList", id = 2 }, "recoveryList")));
            // Opening a piece answers openBytes with its bytes and recovered true.
            Dictionary<string, object> o = Ixde.Send(w, new { type = "recoveryOpen", id = 3, key = a }, "openBytes");
            Assert.Equal(Convert.ToBase64String(doc), o["b64"]);
            Assert.Equal(true, o["recovered"]);
            // After recoveryOpened, a is no longer offered.
            Ixde.Until(() => Ixde.Core(w).Posted.Any(x => x.Contains("\"recoveryOpened\"")));
            Assert.False(hasA(Ixde.Send(w, new { type = "recoveryList", id = 4 }, "recoveryList")));
            // Discarded, then dropped; the piece's file under Data/recovery then goes away.
            Ixde.Send(w, new { type = "recoveryDiscard", key = b }, null);
            Ixde.Send(w, new { type = "recoveryDrop", key = b }, null);
            Ixde.Until(() => !File.Exists(Path.Combine(Ixde.Data, "recovery", b + ".docx")));
            // a piece whose noted path is not a path is refused, and the page is told
            File.WriteAllBytes(Path.Combine(Ixde.Data, "recovery", b + ".docx"), doc);
            // The noted path is the number 5, not a string.
            File.WriteAllText(Path.Combine(Ixde.Data, "recovery", b + ".json"), "{\"key\":\"" + b + "\",\"path\":5}");
            Assert.Equal("recoveryOpen", Ixde.Send(w, new { type = "recoveryOpen", id = 5, key = b }, "error")["of"]);
        }

        [Fact]
        public void KeptValuesThemeTitleAppInfoAndTheLog()
        {
            WriterWindow w = Ixde.NewTab();
            Ixde.Send(w, new { type = "kvSet", id = 1, key = "set.zoom", value = 1.25 }, "ok");
            // The serializer returns a non-integer number as decimal, so 1.25 is compared as a
            // decimal.
            Assert.Equal(1.25m, Convert.ToDecimal(Ixde.Send(w, new { type = "kvGet", id = 2, key = "set.zoom" }, "kvValue")["value"]));
            // A key reaching outside with ../ is refused.
            Assert.Equal("kvGet", Ixde.Send(w, new { type = "kvGet", id = 3, key = "../x" }, "error")["of"]);
            Ixde.Send(w, new { type = "theme", dark = true }, null);
            Ixde.Send(w, new { type = "title", text = "Advice for Kim" }, null);
            // The title becomes the window's Text, read on its own thread.
            Ixde.Until(() => (string)w.Invoke(new Func<string>(() => w.Text)) == "Advice for Kim");
            // The dark theme's back colour, compared as ARGB integers.
            Assert.Equal(System.Drawing.Color.FromArgb(20, 26, 36).ToArgb(), ((System.Drawing.Color)w.Invoke(new Func<System.Drawing.Color>(() => w.BackColor))).ToArgb());
            // Matching on id skips the appInfo sent earlier without one in answer to ready.
            Dictionary<string, object> i = Ixde.Send(w, new { type = "appInfo", id = 4 }, "appInfo", m => m.ContainsKey("id"));
            Assert.Equal("0.6.0", i["version"]);
            Ixde.Send(w, new { type = "log", text = "line\none" }, null);
            // The newline in the logged text comes back as a space, after a "Page: " prefix.
            Assert.Contains("Page: line one", (string)Ixde.Send(w, new { type = "logTail" }, "logTail")["text"]);
        }

        [Fact]
        public void AClosingTabAsksThePageAndWaitsForItsAnswer()
        {
            WriterWindow w = Ixde.NewTab();
            Func<bool> gone = () => w.IsDisposed;
            // tabClose is answered with closing, and the tab then waits for the page's decision.
            Ixde.Send(w, new { type = "tabClose", id = w.TabId }, "closing");
            Ixde.Send(w, new { type = "closeWait" }, null);
            Ixde.Send(w, new { type = "closeCancel" }, null);
            // 3.5 seconds with the close cancelled, and the tab is still there.
            Thread.Sleep(3500);
            Assert.False(gone());
            Ixde.Send(w, new { type = "tabClose", id = w.TabId }, "closing");
            Ixde.Send(w, new { type = "closeWait" }, null);
            // closeNow lets the pending close finish.
            Ixde.Send(w, new { type = "closeNow" }, null);
            Ixde.Until(gone);
            WriterWindow v = Ixde.NewTab();
            Ixde.Send(v, new { type = "tabClose", id = v.TabId }, "closing");
            // closeReady, sent without closeWait, also closes.
            Ixde.Send(v, new { type = "closeReady" }, null);
            Ixde.Until(() => v.IsDisposed);
        }
    
        [Fact]
        public void TabsSwitchStepSplitMoveOutAndAreKeptForTheNextStart()
        {
            WriterWindow a = Ixde.NewTab(), b = Ixde.NewTab();
            string doc = Ixde.Docx("Tab A.docx", "A");
            Ixde.Send(a, new { type = "openPath", path = doc }, "file");
            // The page reports its state for tab a; the answer is the tabs list.
            Dictionary<string, object> t = Ixde.Send(a, new { type = "tabInfo", home = false, path = doc, name = "Tab A", unsaved = true }, "tabs");
            Dictionary<string, object> mine = ((System.Collections.IList)t["items"]).Cast<Dictionary<string, object>>().First(i => (int)i["id"] == a.TabId);
            Assert.Equal(new object[] { "Tab A", true, false }, new[] { mine["name"], mine["unsaved"], mine["home"] });
            // me is the tab that asked.
            Assert.Equal(b.TabId, Ixde.Send(b, new { type = "tabsWanted" }, "tabs")["me"]);
            Ixde.Send(b, new { type = "tabSwitch", id = a.TabId }, "tabs");
            // A switch asked from b makes a active.
            Assert.Same(a, Tabs.Active);
            // A step of 1 moves the active tab off a.
            Ixde.Send(a, new { type = "tabStep", d = 1 }, "tabs");
            Assert.NotSame(a, Tabs.Active);
            Ixde.Send(b, new { type = "tabHome" }, "tabs");
            Assert.True(Tabs.Active.TabAtHome);
            // side by side: a on the left, then swapped, then back to one
            TabGroup g = a.Group;
            // Sent from b, it puts a on the left of a pair in a's group.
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
            // b moves to a new window, alone in its own group.
            Ixde.Send(b, new { type = "tabNewWindow", id = b.TabId }, "tabs");
            Assert.NotSame(g, b.Group);
            Assert.Single(b.Group.Tabs);
            // the reports open in each window are kept, and the next start opens them again
            Ixde.Until(() => Settings.Load().ContainsKey("tabSession") && Ixde.Json.Serialize(Settings.Load()["tabSession"]).Contains("Tab A.docx"));
            int n = Tabs.All.Count;
            // Restore is reached by reflection and run on a's thread, given null; new windows past
            // index n must include the document.
            object shown = a.Invoke(new Func<object>(() => typeof(Tabs).GetMethod("Restore", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { null })));
            Assert.NotNull(shown);
            Assert.Contains(Tabs.All.Skip(n), x => x.TabPath == doc);
        }
    
        /// <summary>
        /// The list under key, its entries cast to dictionaries.
        /// </summary>
        static System.Collections.Generic.IEnumerable<Dictionary<string, object>> Items(Dictionary<string, object> m, string key = "items")
        {
            return ((System.Collections.IList)m[key]).Cast<Dictionary<string, object>>();
        }

        [Fact]
        public void TheDeskListsMarksStampsAndCopiesReports()
        {
            WriterWindow w = Ixde.NewTab();
            string p = Ixde.Docx("Desk report.docx", "Report");
            Ixde.Send(w, new { type = "openPath", path = p }, "file");
            // Matching on of, since ok answers many requests; an unmarked report has a null mark.
            Assert.Null(Ixde.Send(w, new { type = "deskMarkGet", id = 0, path = p }, "ok", m => (string)m["of"] == "deskMarkGet")["mark"]);
            Ixde.Send(w, new { type = "deskMark", id = 1, path = p, set = new { kind = "mine", colour = "green" } }, "ok");
            Dictionary<string, object> mark = (Dictionary<string, object>)Ixde.Send(w, new { type = "deskMarkGet", id = 2, path = p }, "ok")["mark"];
            Assert.Equal(new object[] { "green", p }, new[] { mark["colour"], mark["path"] });
            // Matching fromRecord false picks one of the desk answers.
            Dictionary<string, object> desk = Ixde.Send(w, new { type = "desk", id = 3, me = "Kim" }, "desk", m => (bool)m["fromRecord"] == false);
            Assert.Contains(Items(desk), i => (string)i["path"] == p && i.ContainsKey("facts") && i.ContainsKey("marks"));
            // Of the two properties, only the first is written into the document.
            Ixde.Send(w, new { type = "deskStamp", id = 4, path = p, props = new { ValtatraStage = "sent", Other = "x" } }, "ok");
            List<int> hashes;
            Dictionary<string, object> props = (Dictionary<string, object>)DocFacts.Read(File.ReadAllBytes(p), out hashes)["props"];
            Assert.Equal("sent", props["ValtatraStage"]);
            Assert.False(props.ContainsKey("Other"));
            Dictionary<string, object> c = Ixde.Send(w, new { type = "deskSaveCopy", id = 5, from = p, name = "Desk report", b64 = Convert.ToBase64String(File.ReadAllBytes(p)) }, "ok");
            // Root already holds Desk report.docx, so the copy gets " (2)".
            Assert.Equal(Path.Combine(Ixde.Root, "Desk report (2).docx"), c["path"]);
        }

        [Fact]
        public void ACaseFolderIsAllowedItsFormulationReadAndWrittenAndItsNotesListed()
        {
            WriterWindow w = Ixde.NewTab();
            string dir = Path.Combine(Ixde.Root, "Cases", "Sam");
            Directory.CreateDirectory(Path.Combine(dir, "Notes"));
            File.WriteAllText(Path.Combine(dir, "case.json"), "{\n  \"name\": \"Sam\",\n  \"focus\": \"Reading\",\n  \"report\": \"Report.docx\"\n}");
            File.WriteAllText(Path.Combine(dir, "Notes", "Meeting transcript.txt"), "We met.");
            string report = Path.Combine(dir, "Report.docx");
            File.Copy(Ixde.Docx("Case report.docx", "Report"), report);
            // caseInfo finds the case folder from the report inside it.
            Assert.Equal(dir, Ixde.Send(w, new { type = "caseInfo", id = 1, path = report }, "ok")["caseFolder"]);
            // Before caseAllow, reading the formulation is not allowed.
            Assert.False((bool)Ixde.Send(w, new { type = "formRead", id = 2, path = report, noWatch = true }, "form")["allowed"]);
            Ixde.Send(w, new { type = "caseAllow", id = 3, folder = dir }, "ok");
            Assert.Equal("Sam", ((Dictionary<string, object>)Ixde.Send(w, new { type = "caseInfo", id = 4, path = report }, "ok")["case"])["name"]);
            Assert.Equal("Reading", Ixde.Send(w, new { type = "formRead", id = 5, path = report, noWatch = true }, "form")["text"]);
            // The base equals the current focus, so the write goes into case.json.
            Ixde.Send(w, new { type = "formWrite", id = 6, path = report, text = "Reading and spelling", html = "", @base = "Reading" }, "formSaved");
            Assert.Contains("\"focus\": \"Reading and spelling\"", File.ReadAllText(Path.Combine(dir, "case.json")));
            // The same stale base now differs from the disk, so the write is refused and the
            // current text returned.
            Assert.Equal("Reading and spelling", Ixde.Send(w, new { type = "formWrite", id = 7, path = report, text = "Other", html = "", @base = "Reading" }, "formConflict")["text"]);
            Dictionary<string, object> note = Items(Ixde.Send(w, new { type = "notesList", id = 8, path = report }, "notesList")).Single();
            Assert.Equal(true, note["transcript"]);
            Assert.Equal("We met.", Ixde.Send(w, new { type = "notesRead", id = 9, path = report, file = note["file"] }, "notesText")["text"]);
            // A file outside the case folder is refused.
            Assert.Equal("notesRead", Ixde.Send(w, new { type = "notesRead", id = 10, path = report, file = Ixde.First }, "error")["of"]);
            // Cases is opened by links made from the folder and its case.json (not opened here: they leave this machine)
            Assert.Equal("web+valtatra:open?folder=Sam&name=Sam", CasesLinks.For(dir, CaseLink.ReadCaseJson(dir)).Web);
            // An empty path is not in any case folder.
            Assert.Equal("That report is not in a case folder.", Ixde.Send(w, new { type = "openInCases", id = 11, path = "" }, "error")["message"]);
            // a case folder asked for itself, its name holding a dot
            string dotted = Directory.CreateDirectory(Path.Combine(Ixde.Root, "Cases", "J. Smith")).FullName;
            File.WriteAllText(Path.Combine(dotted, "case.json"), "{ \"name\": \"J. Smith\" }");
            // Given the folder itself, caseInfo returns it even with a dot in its name.
            Assert.Equal(dotted, Ixde.Send(w, new { type = "caseInfo", id = 12, path = dotted }, "ok")["caseFolder"]);
        }

        [Fact]
        public void PhrasesSpellingAndAFileChosenToRead()
        {
            WriterWindow w = Ixde.NewTab();
            // The TextSnap folder sits beside the app's own folder under Root/data.
            string snap = Path.Combine(Ixde.Root, "data", "TextSnap");
            Directory.CreateDirectory(snap);
            Func<string, string> b = x => Convert.ToBase64String(Encoding.UTF8.GetBytes(x));
            // One line of five tab-separated base64 fields; the phrase text asserted below is the
            // fourth.
            File.WriteAllText(Path.Combine(snap, "snippets.dat"), string.Join("\t", b("Greeting"), b("g"), b("Letters"), b("Dear parent,"), b("")) + "\n");
            Assert.Equal("Dear parent,", Items(Ixde.Send(w, new { type = "phrases" }, "phrases")).Single()["text"]);
            // Only the languages recognised come back, and now is false.
            Dictionary<string, object> l = Ixde.Send(w, new { type = "spellLangs", id = 1, langs = new[] { "pt-PT", "xx" } }, "spellLangs");
            Assert.Equal(new[] { "pt-PT" }, ((System.Collections.IList)l["langs"]).Cast<string>());
            Assert.False((bool)l["now"]);
            string sp = Path.Combine(Ixde.Data, "spelling");
            Directory.CreateDirectory(sp);
            File.WriteAllText(Path.Combine(sp, "en_GB.aff"), "SET UTF-8\nTRY esianrtolcdugmphbyfvkwz\n");
            // The dictionary's first line is its word count, 3; advise is not among the words.
            File.WriteAllText(Path.Combine(sp, "en_GB.dic"), "3\nadvice\nreading\nschool\n");
            Dictionary<string, object> s = Ixde.Send(w, new { type = "spell", id = 2, word = "advise", lang = "en-GB" }, "spell");
            Assert.True((bool)s["wrong"]);
            Assert.Contains("advice", ((System.Collections.IList)s["sugg"]).Cast<string>());
            // Added to the dictionary, the word is no longer wrong.
            Assert.True((bool)Ixde.Send(w, new { type = "spellAdd", word = "Valtatra", lang = "en-GB" }, "spellAdded")["ok"]);
            Assert.False((bool)Ixde.Send(w, new { type = "spell", id = 3, word = "Valtatra", lang = "en-GB" }, "spell")["wrong"]);
            string doc = Ixde.Docx("Chosen.docx", "Chosen");
            // readFile refuses a file until the user has picked it; after pickFile the same path
            // is read.
            Assert.Equal("readFile", Ixde.Send(w, new { type = "readFile", id = 4, path = doc }, "error")["of"]);
            Assert.Equal(doc, Ixde.Send(w, new { type = "pickFile", id = 5 }, "picked", null, () => Ixde.Dialog(w, doc))["path"]);
            Assert.Equal(Convert.ToBase64String(File.ReadAllBytes(doc)), Ixde.Send(w, new { type = "readFile", id = 6, path = doc }, "fileBytes")["b64"]);
            // A path that does not exist is refused.
            Assert.Equal("reveal", Ixde.Send(w, new { type = "reveal", path = Path.Combine(Ixde.Root, "none.docx") }, "error")["of"]);
        }

        [Fact]
        public void TextSnapIsAskedOnItsLoopbackPort()
        {
            WriterWindow w = Ixde.NewTab();
            // A path reaching outside with ../ is refused.
            Assert.Equal("snap", Ixde.Send(w, new { type = "snap", id = 1, path = "../x" }, "error")["of"]);
            // Next's upper bound is exclusive, so the port is 20000 to 39999.
            int port = new Random().Next(20000, 40000);
            using (HttpListener h = new HttpListener())
            {
                h.Prefixes.Add("http://127.0.0.1:" + port + "/");
                h.Start();
                Directory.CreateDirectory(Path.Combine(Ixde.Root, "data", "TextSnap"));
                // port.txt tells the host which port to ask.
                File.WriteAllText(Path.Combine(Ixde.Root, "data", "TextSnap", "port.txt"), port.ToString());
                string body = null;
                // One request is served: its path, query and body are recorded, and it is answered
                // with ok true.
                h.BeginGetContext(r => { HttpListenerContext c = h.EndGetContext(r); body = c.Request.Url.PathAndQuery + " " + new StreamReader(c.Request.InputStream).ReadToEnd(); byte[] o = Encoding.UTF8.GetBytes("{\"ok\":true}"); c.Response.OutputStream.Write(o, 0, o.Length); c.Response.Close(); }, null);
                Assert.Equal("{\"ok\":true}", Ixde.Send(w, new { type = "snapAdd", id = 2, body = "A note" }, "snap")["text"]);
                // The answer has arrived, so the handler has already recorded the note posted to
                // /note/add.
                Assert.Equal("/note/add A note", body);
            }
        }

        [Fact]
        public void ASelfTestRunsWithItsDevToolsAndIsSaved()
        {
            WriterWindow w = Ixde.NewTab();
            // selftestStarted gives the path the result is saved to.
            string at = (string)Ixde.Send(w, new { type = "selftestStart", id = 2 }, "selftestStarted")["path"];
            // Browser.getVersion is allowed and returns a string result; Page.reload is refused.
            Assert.IsType<string>(Ixde.Send(w, new { type = "cdp", id = 3, method = "Browser.getVersion" }, "cdp", m => (int)m["id"] == 3)["result"]);
            Assert.Equal("cdp", Ixde.Send(w, new { type = "cdp", id = 4, method = "Page.reload" }, "error")["of"]);
            try
            {
                Assert.True((bool)Ixde.Send(w, new { type = "selftestDone", text = "{\"passed\":3}", ok = "1" }, "selftestSaved")["ok"]);
                Assert.Equal("{\"passed\":3}", File.ReadAllText(at));
            }
            finally { File.Delete(at); }
        }

        [Fact]
        public void AnUpdateCheckThatCannotReachTheSiteSaysSoAndManifestsAreChecked()
        {
            WriterWindow w = Ixde.NewTab();
            // The update check meets the closed proxy port and reports error, matched on id.
            Dictionary<string, object> u = Ixde.Send(w, new { type = "checkUpdate", id = 1 }, "updateState", m => m.ContainsKey("id"));
            Assert.Equal("error", u["state"]);
            Assert.Equal("Writer could not reach valtatra.com. Check the internet connection and try again.", u["message"]);
            // Installing before any update is ready is refused.
            Assert.Equal("The update is not ready yet.", Ixde.Send(w, new { type = "installUpdate", id = 2 }, "error", m => (string)m["of"] == "installUpdate")["message"]);
            Assert.Equal("error", Updater.State);
            string sha = new string('a', 64);
            // Parse returns null on success and a message otherwise; of the two releases, Notes
            // counts one, the release above the running 0.6.0.
            Assert.Null(Updater.Parse("{\"version\":\"0.6.1\",\"url\":\"https://valtatra.com/d/IxdeTec-Setup-0.6.1.exe\",\"sha256\":\"" + sha + "\",\"releases\":[{\"version\":\"0.6.1\"},{\"version\":\"0.5.0\"}]}"));
            Assert.Equal(new object[] { "0.6.1", 1 }, new object[] { Updater.Latest, Updater.Notes.Count });
            // A host that only begins with the site's name is refused.
            Assert.Equal("The download address is not on valtatra.com.", Updater.Parse("{\"version\":\"0.7\",\"url\":\"https://valtatra.com.example/x.exe\",\"sha256\":\"" + sha + "\"}"));
            // A manifest without sha256 is refused.
            Assert.Equal("The update has no checksum, so Writer will not install it.", Updater.Parse("{\"version\":\"0.7\",\"url\":\"https://valtatra.com/x.exe\"}"));
            // An older version parses without error.
            Assert.Null(Updater.Parse("{\"version\":\"0.5.9\"}"));
        }

        [Fact]
        public void WriterIsRegisteredForWordDocuments()
        {
            WriterWindow w = Ixde.NewTab();
            try
            {
                Dictionary<string, object> d = Ixde.Send(w, new { type = "makeDefault", id = "1" }, "defaultApp");
                // Registered, but not made the default.
                Assert.Equal(new object[] { true, false }, new[] { d["registered"], d["isDefault"] });
                Assert.Equal(true, Ixde.Send(w, new { type = "defaultApp", id = "2" }, "defaultApp")["registered"]);
            }
            finally
            {
                // The current user's registry entries made by the registration are removed
                // whatever happened.
                Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree(@"Software\Classes\IxdeTec.docx", false);
                Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree(@"Software\Valtatra", false);
                using (Microsoft.Win32.RegistryKey k = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\RegisteredApplications", true)) k.DeleteValue("IxdeTec", false);
                using (Microsoft.Win32.RegistryKey k = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Classes\.docx\OpenWithProgids", true)) k.DeleteValue("IxdeTec.docx", false);
            }
        }

        [Fact]
        public void LumipediaAndAskPanesOpenInTheirOwnViews()
        {
            WriterWindow w = Ixde.NewTab();
            // The reference pane answers when loading ends, with its start address.
            Assert.Equal("https://wikihost.example/lumipedia", Ixde.Send(w, new { type = "lumi", show = true, x = 10, y = 10, w = 300, h = 400, dpr = 1 }, "lumiState", m => (bool)m["loading"] == false)["url"]);
            Ixde.Send(w, new { type = "lumiGo", url = "https://wikihost.example/lumipedia/Reading" }, "lumiState", m => (string)m["url"] == "https://wikihost.example/lumipedia/Reading");
            // The ask pane names its default assistant; askUse switches it.
            Assert.Equal("chatgpt", Ixde.Send(w, new { type = "ask", show = true, x = 10, y = 10, w = 300, h = 400, dpr = 1 }, "askState")["assistant"]);
            Assert.Equal("claude", Ixde.Send(w, new { type = "askUse", id = "claude" }, "askState")["assistant"]);
            Ixde.Send(w, new { type = "askSignOut", id = 1 }, "ok", m => (string)m["of"] == "askSignOut");
            // The browser list answer carries items.
            Assert.True(Ixde.Send(w, new { type = "askBrowsers", id = 2 }, "askBrowsers").ContainsKey("items"));
        }
    }
}
