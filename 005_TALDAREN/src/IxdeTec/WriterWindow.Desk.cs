using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Principal;
using System.IO.Compression;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;

namespace IxdeTec {
// ---- The desk: reports dropped, remembered or found in the Cases folder, read for how they stand
//      before opening them.  Everything local: the reader reads what the marker left in the
//      document, no network, nothing leaves the machine.

public partial class WriterWindow : Form {
    // A new span that starts within five minutes of the last session's end extends that session;
    // a longer break starts a new one.  Only the latest 120 sessions are kept.
    static void AddSession(Dictionary<string,object> m, Dictionary<string,object> t) {
        if (t == null) return;
        string a = Msg.S(t, "a"), b = Msg.S(t, "b");
        DateTime start, end;
        if (!DateTime.TryParse(a, null, System.Globalization.DateTimeStyles.RoundtripKind, out start) ||
            !DateTime.TryParse(b, null, System.Globalization.DateTimeStyles.RoundtripKind, out end)) return;
        // Spans whose times can't be parsed, or that end before they start, are ignored without
        // saving.
        if (end < start) return;
        var all = new List<object>();
        var raw = Msg.O(m, "sessions") as IEnumerable;
        if (raw != null && !(raw is string))
            foreach (var o in raw) if (o is Dictionary<string,object>) all.Add(o);
        var last = all.Count > 0 ? (Dictionary<string,object>)all[all.Count-1] : null;
        DateTime la, lb;
        if (last != null &&
            DateTime.TryParse(Msg.S(last,"a"), null, System.Globalization.DateTimeStyles.RoundtripKind, out la) &&
            DateTime.TryParse(Msg.S(last,"b"), null, System.Globalization.DateTimeStyles.RoundtripKind, out lb) &&
            start >= la && (start - lb).TotalMinutes <= 5) {
            // A span that falls inside the last session leaves it unchanged.
            if (end > lb) last["b"] = b;        // still the same sitting — the session just grew
        } else {
            all.Add(new Dictionary<string,object>{ { "a", a }, { "b", b } });
        }
        // Trims from the front, so the oldest sessions are dropped and the newest 120 stay.
        if (all.Count > 120) all.RemoveRange(0, all.Count - 120);
        m["sessions"] = all;       // stored as a real list, whatever it arrived as
    }
    /// <summary>
    /// Paths that GetFullPath rejects still get a key, lower-cased as given, and null becomes the
    /// empty key.
    /// </summary>
    static string Key(string p) { try { return Path.GetFullPath(p).ToLowerInvariant(); } catch { return (p ?? string.Empty).ToLowerInvariant(); } }

    // False when the message wasn't one of this file's desk types (so the caller can say so).
    bool RunDesk(string type, Dictionary<string,object> d) {
        switch (type) {
        case "desk": {               // {id,me?,fresh?}: answer for the Desk view, handled on the desk worker
            var id = Msg.O(d, "id");
            string me = Msg.S(d, "me"); if (me.Length > 0) deskMe = me;
            bool fresh = Msg.B(d, "fresh");
            deskWork.Add(() => DeskHost(id, fresh));
            return true;
        }
        case "deskMark": {           // {path,set?,id}: the desk's own coloured bits, saved per document
            var path = Msg.S(d, "path");
            var set = Msg.O(d, "set") as Dictionary<string,object>;
            var id = Msg.O(d, "id");
            deskWork.Add(() => {
                if (path.Length > 0) DeskStore.Update("marks", path, cur => {
                    // The mark replaces the stored one entirely. A null set leaves what is stored
                    // as it was.
                    if (set != null) cur = set;              // the desk sends the whole mark
                    return cur;
                });
                BeginInvokeSafe(() => Post(Msg.Of("ok","of","deskMark","id",id)));
            });
            return true;
        }
        case "deskMarkGet": {        // {path,id}: what's saved for this one document
            var path = Msg.S(d, "path"); var id = Msg.O(d, "id");
            deskWork.Add(() => {
                var own = path.Length > 0 ? Msg.O(DeskStore.Sub("marks"), Key(path)) as Dictionary<string,object> : null;
                string me = deskMe;
                BeginInvokeSafe(() => Post(Msg.Of("ok","of","deskMarkGet","id",id,"mark",own,"me",me)));
            });
            return true;
        }
        case "deskStamp": DeskStamp(d); return true;
        case "deskSaveCopy": DeskSaveCopy(d); return true;
        case "caseAllow": {           // {folder,id}: allow the Cases folder the desk found
            var f = Msg.S(d, "folder"); var id = Msg.O(d, "id");
            // Only an existing folder is allowed, and by its full path. The reply is posted either
            // way, echoing the folder as it was sent.
            if (f.Length > 0 && Directory.Exists(f)) CaseLink.Allow(Path.GetFullPath(f));
            Post(Msg.Of("ok","of","caseAllow","id",id,"folder",f));
            return true;
        }
        case "caseInfo": {           // {id,path}: case facts for one path, on demand
            var id = Msg.O(d, "id"); var path = Msg.S(d, "path");
            deskWork.Add(() => {
                string cd = CaseLink.CaseFolderOf(path);
                Dictionary<string,object> ci = null;
                bool blocked = false;
                if (cd != null) {
                    if (!CaseLink.Allowed(cd)) blocked = true;
                    else { var cj = CaseLink.ReadCaseJson(cd); if (cj != null) ci = CaseLink.CaseInfoAt(cd, cj); }
                }
                var res = Msg.Of("ok","of","caseInfo","id",id,"case",ci);
                // caseFolder is only sent when the folder exists but isn't allowed yet, so the
                // view can offer to allow it.
                if (blocked) res["caseFolder"] = cd;
                BeginInvokeSafe(() => Post(res));
            });
            return true;
        }
        case "formRead": FormRead(d); return true;
        case "formWrite": FormWrite(d); return true;
        case "openInCases": OpenInCases(d); return true;
        case "openFolder": {          // {path}: the report's own folder, opened here
            var p = Msg.S(d, "path");
            try { if (File.Exists(p)) Native.ShowInFolder(p); else if (Directory.Exists(p)) Native.Open(p); } catch {}
            return true;
        }
        default: return false;
        }
    }

    /// <summary>
    /// Replies from the desk worker go back through the window's thread. Once the window is
    /// disposed or has no handle, they are dropped silently.
    /// </summary>
    void BeginInvokeSafe(Action a) { try { if (!IsDisposed && IsHandleCreated) BeginInvoke(a); } catch {} }

    // The desk's answer: every remembered or marked report plus each allowed case's report, with what
    // the last reading found.  deskMe is the name this writer signs with, sent down with every reply.
    // With look false nothing is read from disc: the answer is built from the store alone (fromRecord).
    public static Dictionary<string,object> DeskAnswer(object id, bool look, string deskMe) {
        var files = DeskStore.Sub("files");         // facts + case reading per path
        var marks = DeskStore.Sub("marks");        // saved coloured/commented bits per document
        var paths = new List<string>();
        var seen = new HashSet<string>();
        var caseByKey = new Dictionary<string,Dictionary<string,object>>();
        // Paths are de-duplicated by full, lower-cased path. The first spelling seen is the one
        // shown, and recents come first.
        Action<string> add = p => { if (string.IsNullOrEmpty(p)) return; var k = Key(p); if (seen.Add(k)) paths.Add(p); };
        var recents = Settings.Recents();
        foreach (var r in recents) add(r);
        // The saved bits remember their path, so the desk still finds marked files that are no longer
        // in the recents list.
        foreach (var mk in marks) {
            var m = mk.Value as Dictionary<string,object>;
            if (m == null) continue;
            // prev is added as well, so a file's previous location still appears on the desk.
            add(Msg.S(m, "path")); add(Msg.S(m, "prev"));
        }
        List<CaseLink.Area> areas;
        string cr = CaseLink.CasesRoot(out areas);
        bool allowed = cr != null && CaseLink.Allowed(cr);
        var cases = Msg.Of("cases","found",cr != null,"root",cr ?? string.Empty,"allowed",allowed);
        var watched = new List<object>();
        var upcoming = new List<object>();
        // This message is logged at most once per run, shared with the summary below through
        // areasLogged, and only while looking.
        if (!allowed && look && !areasLogged) { areasLogged = true; Native.Log("Desk: " + (cr == null ? "Valtatra Cases' folder not found" : "Valtatra Cases' folder not allowed yet") + " (looked at " + CaseLink.LastSource + ")"); }
        if (allowed && look) {
            if (!areasLogged) { areasLogged = true;                 // logged once per run
                var ad = new List<string>();
                foreach (var ar in areas) ad.Add((ar.Name ?? "?") + " (" + (ar.Colour ?? string.Empty) + (CaseLink.ColourHex(ar.Colour).Length == 0 ? ", colour not known" : string.Empty) + ", folder " + (Directory.Exists(ar.Dir) ? "found" : "not found") + ")");
                Native.Log("Desk: Valtatra Cases has " + areas.Count + " authorit" + (areas.Count == 1 ? "y" : "ies") + ": " + string.Join("; ", ad.ToArray()) + " (read from " + CaseLink.LastSource + ")");
            }
            foreach (var area in areas) {                             // each authority's folder holds its cases
                if (!Directory.Exists(area.Dir)) {            // fall back to the folder named after the authority under Cases
                    string alt = Path.Combine(Path.Combine(cr, "Cases"), area.Name ?? string.Empty);
                    // A missing authority folder with no name, or with no matching folder under
                    // Cases, is skipped. A found fallback is written back to area.Dir.
                    if (!string.IsNullOrEmpty(area.Name) && Directory.Exists(alt)) { area.Dir = alt; } else continue;
                }
                string[] subs; try { subs = Directory.GetDirectories(area.Dir); } catch { continue; }
                var caseDirs = new List<string>();
                foreach (var sd in subs) {
                    string bn = Path.GetFileName(sd);
                    // Folders starting with "." or "_" are never treated as cases.
                    if (bn.StartsWith(".") || bn.StartsWith("_")) continue;
                    if (File.Exists(Path.Combine(sd, "case.json"))) { caseDirs.Add(sd); continue; }
                    // Case folders are looked for one level deeper as well, one level only. A
                    // folder that can't be listed is passed over.
                    try { foreach (var inner in Directory.GetDirectories(sd)) if (File.Exists(Path.Combine(inner, "case.json"))) caseDirs.Add(inner); } catch {}
                }
                foreach (var cd in caseDirs) {
                    string cb = Path.GetFileName(cd);
                    if (cb.StartsWith(".") || cb.StartsWith("_")) continue;
                    var js = CaseLink.ReadCaseJson(cd);
                    if (js == null) continue;
                    string rep = Msg.S(js, "report");
                    string p = rep.Length > 0 ? Path.Combine(cd, rep) : string.Empty;
                    if (rep.Length == 0 || !File.Exists(p)) {
                        DateTime du;
                        // Listed when the case is neither sent nor archived and its due date lies
                        // from 14 days ago to 14 days ahead. For example, with today as the 10th,
                        // dates from the 27th of the previous month through the 24th qualify. A
                        // due date that can't be parsed is never listed.
                        if (!Msg.B(js, "sent") && !Msg.B(js, "archived") && DateTime.TryParse(Msg.S(js, "due"), CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out du) && (du.Date - DateTime.Today).TotalDays <= 14 && (du.Date - DateTime.Today).TotalDays >= -14) upcoming.Add(CaseLink.CaseInfo(cd, js, area.Name, area.Colour));  // due within two weeks either way, even without a report yet
                        continue;
                    }
                    caseByKey[Key(p)] = CaseLink.CaseInfo(cd, js, area.Name, area.Colour);
                    add(p);                              // the case's report belongs on the desk whether or not anything was dropped
                }
            }
        }
        cases["watch"] = watched;
        cases["upcoming"] = upcoming;
        var alist = new List<object>();
        foreach (var ar in areas) alist.Add(Msg.Of("area","name",ar.Name ?? string.Empty,"colour",CaseLink.ColourHex(ar.Colour)));
        cases["areas"] = alist;
        var items = new List<object>();
        bool changedB = false;                      // a reading was added or cleared
        foreach (var p in paths) {
            string k = Key(p);
            var o = new Dictionary<string,object>();
            o["path"] = p; o["name"] = SafeFileName(p);
            try { string pd = Path.GetDirectoryName(p); o["folder"] = string.IsNullOrEmpty(pd) ? string.Empty : Path.GetFileName(pd); } catch { o["folder"] = string.Empty; }
            var stored = Msg.O(files, k) as Dictionary<string,object>;
            bool exists = false;
            if (look) {
                FileInfo fi = null;
                try {
                    fi = new FileInfo(p);
                    exists = fi.Exists;
                } catch {}
                if (exists) {
                    // The length and the UTC write ticks together decide whether the file is read
                    // again. A save that keeps both the same keeps the old reading.
                    string stamp = $"{fi.Length}|{fi.LastWriteTimeUtc.Ticks}";
                    if (stored == null || Msg.S(stored, "stamp") != stamp) {
                        try {
                            List<int> hashes;
                            var f = DocFacts.Read(Files.ReadAll(p), out hashes);
                            stored = new Dictionary<string,object>();
                            stored["stamp"] = stamp; stored["mtime"] = Native.Iso(fi.LastWriteTime); stored["facts"] = f;
                            stored["hashes"] = hashes;                       // the report's paragraph hashes
                            files[k] = stored;
                            changedB = true;
                        } catch (Exception ex) { Native.Log("Desk read: " + ex.GetType().Name + " " + ex.Message); }
                    }
                } else if (stored != null) {   // file moved or gone: don't keep yesterday's reading
                    files.Remove(k);
                    stored = null;
                    changedB = true;
                }
            } else exists = stored != null;                    // not looking keeps the recorded picture
            // When looking, this is the real existence on disc. When not, an item counts as
            // present if a stored reading exists.
            o["exists"] = exists || (!look && stored != null);
            o["recent"] = recents.Exists(r => Key(r) == k);
            if (stored != null) {
                o["mtime"] = Msg.S(stored, "mtime");
                o["facts"] = Msg.O(stored, "facts");
            }
            var ownMarks = Msg.O(marks, k) as Dictionary<string,object>;
            if (ownMarks != null) o["marks"] = ownMarks;             // the desk's own work on this document
            Dictionary<string,object> ci;
            if (caseByKey.TryGetValue(k, out ci)) o["case"] = ci;
            else if (look && exists) {
                // A file not found through the Cases folder: read its own case folder on demand.
                string cdr = CaseLink.CaseFolderOf(p);
                if (cdr != null && CaseLink.Allowed(cdr)) {
                    var jrp = CaseLink.ReadCaseJson(cdr);
                    if (jrp != null) o["case"] = CaseLink.CaseInfoAt(cdr, jrp);
                } else if (cdr != null) o["caseFolder"] = cdr;       // a case folder not yet allowed
            } else if (!look && stored != null && Msg.O(stored, "case") != null)
                o["case"] = Msg.O(stored, "case");                   // remembered case when the desk isn't looking
            if (look && stored != null) {
                // Remember the picture in the store, kept or cleared, for the next answer from the record.
                if (o.ContainsKey("case")) stored["case"] = o["case"]; else stored.Remove("case");
                // FindReview may set or remove ownBack on o, so ownBack is copied into the store
                // only after the call.
                var rv = exists ? FindReview(p, o, files, marks, deskMe) : null;
                if (rv != null) { o["review"] = rv; stored["review"] = rv; }
                else stored.Remove("review");
                if (o.ContainsKey("ownBack")) stored["ownBack"] = o["ownBack"]; else stored.Remove("ownBack");
            } else if (stored != null) {
                if (Msg.O(stored, "review") != null) o["review"] = Msg.O(stored, "review");
                if (Msg.O(stored, "ownBack") != null) o["ownBack"] = Msg.O(stored, "ownBack");
            }
            items.Add(o);
        }
        // While looking, the store is saved every time, even when no reading changed, because the
        // case, review and ownBack values may have moved.
        if (changedB || look) DeskStore.Save();
        var ans = Msg.Of("desk","id",id,"items",items,"cases",cases,"me",deskMe,"fromRecord",!look);
        return ans;
    }

    static string SafeFileName(string p) { try { return Path.GetFileName(p); } catch { return p; } }

    // A moment in store words, read back as local time.
    static DateTime ParseWhen(string s) {
        if (string.IsNullOrEmpty(s)) return DateTime.MinValue;
        DateTime d;
        // The value is normalised to UTC and then turned to local time, so a stored offset and a
        // bare local time both compare on one clock. Empty or unreadable text gives MinValue,
        // which never wins a later comparison.
        if (DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeLocal, out d))
            return d.ToLocalTime();
        return DateTime.MinValue;
    }

    // File attributes of offline and cloud placeholder files (Offline, RecallOnOpen, RecallOnDataAccess):
    // reading them would start a download.
    const int OFFLINE_OR_RECALL = 0x1000 | 0x40000 | 0x400000;

    // A report's return: a newer .docx beside the report (or in its case folder) that is related to it —
    // same id, or a similar name with mostly the same paragraphs — and carries other people's comments
    // or tracked changes made after the report was sent.  A copy the writer sent back is remembered on
    // the item as ownBack; a return no newer than that is already answered.
    public static Dictionary<string,object> FindReview(string p, Dictionary<string,object> it,
            Dictionary<string,object> files, Dictionary<string,object> marks, string deskMe) {
        var fa = Msg.O(it, "facts") as Dictionary<string,object>;
        if (fa == null) return null;
        var props = Msg.O(fa, "props") as Dictionary<string,object>;
        var own = Msg.O(it, "marks") as Dictionary<string,object>;
        if (own != null && Msg.S(own, "kind") == "review") return null;
        string stage0 = props == null ? string.Empty : Msg.S(props, "ValtatraStage").ToLowerInvariant();
        // A report that is itself at a review or answering stage never looks for returns.
        if (stage0.StartsWith("review") || stage0.StartsWith("answering")) return null;   // its own stage is a review in progress
        var sent = DateTime.MinValue;
        Action<string> mark = s => { var v = ParseWhen(s); if (v > sent) sent = v; };
        if (props != null) { mark(Msg.S(props, "ValtatraSentAt")); mark(Msg.S(props, "ValtatraSentBackAt")); }
        if (own != null) { mark(Msg.S(own, "sentAt")); mark(Msg.S(own, "sentBackAt")); }
        var cp = Msg.O(it, "case") as Dictionary<string,object>;
        // The case's report path may use either kind of slash. It is normalised so that only the
        // file name is compared with this report's own name, ignoring case.
        if (cp != null && Msg.B(cp, "sent") && string.Equals(SafeFileName(Msg.S(cp, "report").Replace('/', '\\').Replace('\\', Path.DirectorySeparatorChar)), SafeFileName(p), StringComparison.OrdinalIgnoreCase)) mark(Msg.S(cp, "sentOn"));
        // "Not sent" holds until a send time strictly newer than it is recorded. After that,
        // returns are looked for again.
        if (own != null && Msg.O(own, "notSent") != null) { DateTime ns = ParseWhen(Msg.S(own, "notSent")); if (sent <= ns) return null; }   // marked as not sent — until something newer lands
        if (sent == DateTime.MinValue) {
            // No record of a send at all: a case report waits for its send; anything else counts
            // from its own last save.
            if (cp != null) return null;
            // A case report with no recorded send never shows a return. Any other file counts from
            // its own last save.
            try { sent = File.GetLastWriteTime(p); } catch { return null; }
        }
        var dirs = new List<string>();
        try { string dp = Path.GetDirectoryName(p); if (!string.IsNullOrEmpty(dp) && Directory.Exists(dp)) dirs.Add(dp); } catch {}
        string caseDir = cp != null ? Msg.S(cp, "folder") : string.Empty;
        // The case folder is searched too, unless it is the report's own folder.
        if (caseDir.Length > 0 && Directory.Exists(caseDir) && !dirs.Exists(x => Key(x) == Key(caseDir))) dirs.Add(caseDir);
        if (dirs.Count == 0) return null;
        string wantId = props == null ? string.Empty : Msg.S(props, "ValtatraId");
        var priorText = new HashSet<string>();                // the report's own comments, to compare against
        foreach (var pc in AsList(Msg.O(fa, "comments"))) {
            var c = pc as Dictionary<string,object>;
            if (c != null) priorText.Add(Msg.S(c, "author") + "|" + Msg.S(c, "date") + "|" + Msg.S(c, "text"));
        }
        var priorIds = new HashSet<int>();                    // …and its own paragraph hashes
        var fs0 = Msg.O(files, Key(p)) as Dictionary<string,object>;
        foreach (var pi in AsList(fs0 == null ? null : Msg.O(fs0, "hashes"))) {
            try { priorIds.Add(Convert.ToInt32(pi, CultureInfo.InvariantCulture)); } catch {}
        }
        string stem = Stem(SafeFileName(p));
        Dictionary<string,object> best = null;
        DateTime bestAt = DateTime.MinValue;
        var candidates = new List<string>();
        foreach (string dir in dirs) {
            try { candidates.AddRange(Directory.GetFiles(dir, "*.docx")); } catch {}
        }
        DateTime backAt = DateTime.MinValue;                  // the newest copy the writer sent back
        string backPath = null;
        foreach (string fp in candidates) {
            string pb = SafeFileName(fp);
            if (pb.StartsWith("~$") || Key(fp) == Key(p)) continue;     // Word's lock copies; never itself
            // Skips placeholder and offline files, so that looking at them starts no download. A
            // file whose attributes can't be read is skipped too.
            try { int a2 = (int)File.GetAttributes(fp); if ((a2 & OFFLINE_OR_RECALL) != 0) continue; } catch { continue; }
            var fm2 = Msg.O(marks, Key(fp)) as Dictionary<string,object>;
            // A copy the desk has marked with any kind is its own output, not a return.
            if (fm2 != null && Msg.S(fm2, "kind").Length > 0) continue;         // one of the desk's own copies
            DateTime mt;
            try { mt = File.GetLastWriteTime(fp); } catch { continue; }
            // The cut-off is the latest of every recorded send time. Copies saved at or before it
            // are older work, not answers.
            if (mt <= sent) continue;   // nothing saved before the send is a return
            var fs = Msg.O(files, Key(fp)) as Dictionary<string,object>;
            try {
                var fi = new FileInfo(fp);
                string stamp = $"{fi.Length}|{fi.LastWriteTimeUtc.Ticks}";
                if (fs == null || Msg.S(fs, "stamp") != stamp) {
                    List<int> hashes;
                    var f = DocFacts.Read(Files.ReadAll(fp), out hashes);
                    fs = new Dictionary<string,object>();
                    fs["stamp"] = stamp; fs["mtime"] = Native.Iso(fi.LastWriteTime); fs["facts"] = f;
                    // side marks a reading cached only because the file sat beside a report. The
                    // same stamp rule as the desk's own files decides when it is read again.
                    fs["hashes"] = hashes; fs["side"] = true;
                    files[Key(fp)] = fs;
                }
            } catch { continue; }
            var f2 = Msg.O(fs, "facts") as Dictionary<string,object>;
            if (f2 == null) continue;
            var props2 = Msg.O(f2, "props") as Dictionary<string,object>;
            bool related = wantId.Length > 0 && props2 != null && Msg.S(props2, "ValtatraId") == wantId;
            if (!related && SimilarName(stem, Stem(pb))) {
                // A similar name alone is not enough: most of the paragraphs must be the report's own.
                int hits = 0, total = 0;
                foreach (var ph in AsList(Msg.O(fs, "hashes"))) {
                    int v;
                    try { v = Convert.ToInt32(ph, CultureInfo.InvariantCulture); } catch { continue; }
                    total++;
                    if (priorIds.Contains(v)) hits++;
                }
                int smaller = Math.Min(total, priorIds.Count);
                // Both conditions must hold. At least 70% of the smaller hash list must be found
                // in the report, and the copy must keep at least 60% as many paragraphs as the
                // report has. For example, with 20 report hashes and 15 in the copy, smaller is
                // 15, so the copy needs 11 hits (10.5 rounded up) and at least 12 paragraphs. An
                // empty list on either side makes smaller zero, so the copy is never related by
                // name alone.
                related = smaller > 0 && hits >= 0.7 * smaller && total >= 0.6 * priorIds.Count;
            }
            if (!related) continue;
            string stage = props2 == null ? string.Empty : Msg.S(props2, "ValtatraStage").ToLowerInvariant();
            if (props2 != null) {
                // A copy the writer sent back is not a return to review; remember the newest one.
                if (Msg.S(props2, "ValtatraSentBackAt").Length > 0 || stage == "sent back" || stage == "comments answered") {
                    DateTime at = ParseWhen(Msg.S(props2, "ValtatraSentBackAt"));
                    // Only a sent-back copy later than the send counts. The newest such copy
                    // becomes ownBack.
                    if (at > backAt && at > sent) { backAt = at; backPath = fp; }
                    continue;
                }
            }
            string authorG = string.Empty;
            var counts = new Dictionary<string,int>();
            int fresh = 0, open = 0;
            var pending = new List<object>();
            foreach (var pc in AsList(Msg.O(f2, "comments"))) {
                var c = pc as Dictionary<string,object>;
                if (c == null) continue;
                string a = Msg.S(c, "author");
                // Own comments and those the report already had don't count.
                if (IsMe(a, deskMe) || priorText.Contains(a + "|" + Msg.S(c, "date") + "|" + Msg.S(c, "text"))) continue;
                fresh++;
                // Replies (those with a parent) and comments marked done still count as fresh, but
                // they are never open.
                if (Msg.O(c, "parent") == null && !Msg.B(c, "done")) { open++; if (pending.Count < 60) pending.Add(c); }   // the listed open comments stay bounded
                int cc; counts.TryGetValue(a, out cc); counts[a] = cc + 1;
            }
            int inst = 0, outs = 0;
            var tr = Msg.O(f2, "tracked") as Dictionary<string,object>;       // tracked changes per author in the copy
            var ptr = Msg.O(fa, "tracked") as Dictionary<string,object>;      // …and those the report already had
            if (tr != null) foreach (var kv in tr) {
                if (IsMe(kv.Key, deskMe)) continue;
                var ent = kv.Value as IList;
                int a2 = 0, d2 = 0;
                // If an entry is missing or malformed, its counts stay at 0, so that author adds
                // nothing.
                try { a2 = Convert.ToInt32(ent[0], CultureInfo.InvariantCulture); d2 = Convert.ToInt32(ent[1], CultureInfo.InvariantCulture); } catch {}
                IList ob = ptr != null && ptr.ContainsKey(kv.Key) ? ptr[kv.Key] as IList : null;
                // Only the tracked changes added since the report are counted, per author and
                // floored at zero. For example, 12 insertions in the copy against 5 already in the
                // report gives 7. If the report's entry for that author can't be read, both counts
                // are dropped to 0.
                if (ob != null) { try { a2 = Math.Max(0, a2 - Convert.ToInt32(ob[0], CultureInfo.InvariantCulture)); d2 = Math.Max(0, d2 - Convert.ToInt32(ob[1], CultureInfo.InvariantCulture)); } catch { a2 = d2 = 0; } }
                inst += a2; outs += d2;
                int cc; counts.TryGetValue(kv.Key, out cc); counts[kv.Key] = cc + a2 + d2;
            }
            if (fresh == 0 && inst + outs == 0) continue;
            int top = -1;
            // Picks the author with the largest combined count of comments and changes. On a tie,
            // the first author reached keeps the place, because the comparison is strictly
            // greater.
            foreach (var kv in counts) if (kv.Value > top) { top = kv.Value; authorG = kv.Key; }
            if (mt > bestAt) {                                  // the newest return wins
                bestAt = mt;
                best = new Dictionary<string,object>();
                best["path"] = fp; best["name"] = pb;
                best["mtime"] = Native.Iso(mt);
                best["author"] = authorG; best["comments"] = fresh; best["open"] = open; best["changes"] = inst + outs;
                best["list"] = pending;
            }
        }
        if (backPath != null) {
            var back = new Dictionary<string,object>();
            back["path"] = backPath;
            back["at"] = Native.Iso(backAt);
            it["ownBack"] = back;
        } else it.Remove("ownBack");
        // A return saved no later than the writer's newest sent-back copy has already been
        // answered. The item still keeps ownBack, but no review is reported.
        if (best != null && backAt > DateTime.MinValue && bestAt <= backAt) return null;   // already answered by the copy sent back
        return best;
    }

    // An author is "me" when the name matches the one this writer signs with on the desk, or the
    // machine's user name.
    static bool IsMe(string author, string deskMe) {
        string a = (author ?? string.Empty).Trim();
        // An empty author is never counted as the writer.
        if (a.Length == 0) return false;
        string me = (deskMe ?? string.Empty).Trim();
        if (me.Length > 0 && string.Equals(a, me, StringComparison.OrdinalIgnoreCase)) return true;
        string user = Native.UserName() ?? string.Empty;
        return user.Length > 0 && string.Equals(a, user.Trim(), StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// A string or a non-list gives an empty sequence, so foreach never walks characters.
    /// </summary>
    static IEnumerable AsList(object o) { var e = o as IEnumerable; return e == null || o is string ? new object[0] : e; }

    static string Stem(string name) {
        // Lower-cased, the version markers stripped, and everything else but letters and digits → spaces.
        var s = Regex.Replace(name ?? string.Empty, @"\.docx$", string.Empty, RegexOptions.IgnoreCase).ToLowerInvariant();
        // For example, "Smith Report v2 (1).docx" becomes "smith report". Version numbers,
        // numbered copies and the words draft, final and copy are removed.
        s = Regex.Replace(s, @"\((?:\d+|copy|draft)\)|\bv\d+\b|\bdraft\b|\bfinal\b|\bcopy\b", " ");
        return Regex.Replace(s, @"[^a-z0-9]+", " ").Trim();
    }
    // Two stems are similar when their first two words agree, or when at least half of all their
    // words (longer than one letter) are shared.
    static bool SimilarName(string a, string b) {
        string[] aa = a.Split(' '), bb = b.Split(' ');
        // If the first two words agree, the names match outright, even when the rest of the two
        // names differ.
        if (aa.Length >= 2 && bb.Length >= 2 && aa[0] == bb[0] && aa[1] == bb[1]) return true;
        var sa = new HashSet<string>(aa); var sb = new HashSet<string>(bb);
        int hit = 0; foreach (var t in sa) if (t.Length > 1 && sb.Contains(t)) hit++;
        int union = sa.Count + sb.Count - hit;
        // Only words longer than one letter count as hits, but the union still counts every
        // distinct word. For example, "smith house survey" against "smith survey notes" gives 2
        // hits over a union of 4, so they are similar; 1 hit over 4 would not be.
        return union > 0 && hit >= 0.5 * union;
    }
}
}
