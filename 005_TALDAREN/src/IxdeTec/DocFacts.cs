/*
 * Reads facts from a .docx package without changing it. Read unzips the package, takes the custom
 * properties through Journey.Read, then streams comments.xml, commentsExtended.xml and
 * document.xml in that order. The first pass builds the comments and a paraId-to-id map, which the
 * second needs to thread replies and mark comments done. The third collects quoted comment ranges,
 * tracked-change counts, paragraph hashes and up to about 4000 characters of visible text. That
 * text, with the header runs, feeds the council pattern and WhatOf. Each XML pass has its own try,
 * so a malformed part is logged and the other parts still contribute.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace IxdeTec
{
    // A read-only look at a document: the comments (and their replies, and which
    // are closed out), the tracked changes by author, the recognisable edges of
    // the letter, and the fingerprint of each paragraph.
    //
    // A comment carries the text it is anchored to as a quote as well as its id.
    public static class DocFacts
    {
        /// <summary>
        /// W holds the main element names, W14 holds the paragraph paraId attribute, and W15 holds
        /// the commentEx threading attributes.
        /// </summary>
        private const string W = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";
        private const string W14 = "http://schemas.microsoft.com/office/word/2010/wordml";
        private const string W15 = "http://schemas.microsoft.com/office/word/2012/wordml";

        /// <summary>
        /// With DTDs prohibited and no resolver, a document that declares a DTD throws instead of
        /// expanding entities. The caller's catch then logs it and skips that part.
        /// </summary>
        private static XmlReader Reader(byte[] xml)
        {
            var s = new XmlReaderSettings();
            s.DtdProcessing = DtdProcessing.Prohibit;
            s.XmlResolver = null;
            s.IgnoreComments = true;
            return XmlReader.Create(new System.IO.MemoryStream(xml), s);
        }

        /// <summary>
        /// Collapses runs of whitespace, then cuts the text to n characters, the ellipsis included.
        /// For example "abcdef" with n=4 gives "abc…". n must be at least 1.
        /// </summary>
        private static string Clip(string s, int n)
        {
            s = Regex.Replace(s ?? string.Empty, @"\s+", " ").Trim();
            return s.Length > n ? s.Substring(0, n - 1) + "…" : s;
        }

        // FNV-1a over the significant characters of a paragraph — only letters and
        // digits, so layout and spacing don't move it.
        public static int Hash(string text)
        {
            // Lowercasing first and then keeping only a–z and 0–9 also drops accented and
            // non-Latin letters. Text with fewer than 16 such characters returns 0, which callers
            // treat as "no fingerprint".
            string t = Regex.Replace((text ?? string.Empty).ToLowerInvariant(), "[^a-z0-9]+", string.Empty);
            if (t.Length < 16) return 0;
            const int basis = unchecked((int)0x811C9DC5);
            const int prime = 16777619;
            int h = basis;
            // XOR the character in, then multiply by the prime, letting the 32-bit product wrap.
            foreach (char c in t) { unchecked { h = (h ^ c) * prime; } }
            // 0 is reserved for "too short", so a real hash that lands on 0 is reported as 1.
            return h == 0 ? 1 : h;
        }

        // Everything the writer needs about one file.
        public static Dictionary<string, object> Read(byte[] docx, out System.Collections.Generic.List<int> hashes)
        {
            hashes = new System.Collections.Generic.List<int>();
            var res = new Dictionary<string, object>();
            List<Zip.Entry> entries = Zip.Read(docx);
            // An unreadable package yields only "bad", with empty hashes and no other keys.
            if (entries == null) { res["bad"] = true; return res; }

            byte[] cb = Zip.Get(docx, entries, "docProps/custom.xml");
            var props = Journey.Read(cb == null ? string.Empty : Encoding.UTF8.GetString(cb));
            var propsOut = new Dictionary<string, object>();
            foreach (KeyValuePair<string, string> kv in props) propsOut[kv.Key] = kv.Value;
            res["props"] = propsOut;

            var comments = new List<Dictionary<string, object>>();
            var byParaId = new Dictionary<string, string>();          // paraId -> comment w:id
            byte[] cmb = Zip.Get(docx, entries, "word/comments.xml");
            if (cmb != null)
            {
                try
                {
                    // cur is the comment being built and sb its text. lastPara is the paraId of
                    // the latest paragraph inside it, and inText is true only between a w:t start
                    // and its end.
                    using (XmlReader r = Reader(cmb))
                    {
                        Dictionary<string, object> cur = null;
                        StringBuilder sb = null;
                        string lastPara = string.Empty;
                        bool inText = false;
                        while (r.Read())
                        {
                            if (r.NodeType == XmlNodeType.Element && r.NamespaceURI == W)
                            {
                                if (r.LocalName == "comment")
                                {
                                    cur = new Dictionary<string, object>();
                                    cur["id"] = r.GetAttribute("id", W) ?? string.Empty;
                                    cur["author"] = r.GetAttribute("author", W) ?? string.Empty;
                                    cur["date"] = r.GetAttribute("date", W) ?? string.Empty;
                                    sb = new StringBuilder();
                                    lastPara = string.Empty;
                                    // A self-closing comment has no end element, so it is finished
                                    // and added here with empty text.
                                    if (r.IsEmptyElement) { cur["text"] = string.Empty; comments.Add(cur); cur = null; }
                                }
                                else if (cur != null && r.LocalName == "p")
                                {
                                    string pid = r.GetAttribute("paraId", W14);
                                    // lastPara ends as the paraId of the comment's final
                                    // paragraph, which is the value commentsExtended uses to refer
                                    // to a comment.
                                    if (!string.IsNullOrEmpty(pid)) lastPara = pid;
                                    // Paragraphs are joined with a newline, with none before the
                                    // first.
                                    if (sb.Length > 0) sb.Append('\n');
                                }
                                else if (cur != null && r.LocalName == "t" && !r.IsEmptyElement)
                                    inText = true;
                            }
                            else
                            {
                                if (inText && (r.NodeType == XmlNodeType.Text || r.NodeType == XmlNodeType.SignificantWhitespace ||
                                    r.NodeType == XmlNodeType.Whitespace)) { sb.Append(r.Value); continue; }
                                if (r.NodeType == XmlNodeType.EndElement && r.LocalName == "t") inText = false;
                                else if (r.NodeType == XmlNodeType.EndElement && r.NamespaceURI == W && r.LocalName == "comment" && cur != null)
                                {
                                    cur["text"] = Clip(sb.ToString(), 400);
                                    // The paraId key is uppercased, and commentsExtended values
                                    // are uppercased too, so hex case never stops a match.
                                    if (lastPara.Length > 0) byParaId[lastPara.ToUpperInvariant()] = (string)cur["id"];
                                    comments.Add(cur);
                                    cur = null;
                                }
                            }
                        }
                    }
                }
                catch (Exception e) { Native.Log("Desk comments: " + e.Message); }
            }

            // paraIdParent threads a reply to its comment, and w15:done closes it
            // out.
            byte[] xb = Zip.Get(docx, entries, "word/commentsExtended.xml");
            // With no comments there is nothing to thread, so this part is not parsed.
            if (xb != null && comments.Count > 0)
            {
                try
                {
                    var byPara = new Dictionary<string, Dictionary<string, object>>();
                    // byPara maps each comment's id to its dictionary.
                    foreach (Dictionary<string, object> c in comments) byPara[(string)c["id"]] = c;
                    using (XmlReader r = Reader(xb))
                    {
                        while (r.Read())
                        {
                            if (r.NodeType != XmlNodeType.Element || r.LocalName != "commentEx") continue;
                            string pid = (r.GetAttribute("paraId", W15) ?? string.Empty).ToUpperInvariant();
                            string parent = (r.GetAttribute("paraIdParent", W15) ?? string.Empty).ToUpperInvariant();
                            string done = r.GetAttribute("done", W15) ?? string.Empty;
                            string id;
                            // A commentEx whose paraId is not any comment's last paragraph is
                            // ignored.
                            if (!byParaId.TryGetValue(pid, out id) || !byPara.ContainsKey(id)) continue;
                            string pid2;
                            // The parent is stored as the parent comment's id, not its paraId. An
                            // unknown parent leaves no "parent" key.
                            if (parent.Length > 0 && byParaId.TryGetValue(parent, out pid2)) byPara[id]["parent"] = pid2;
                            // Only "1" or "true" close a comment out; any other value leaves
                            // "done" unset.
                            if (done == "1" || done == "true") byPara[id]["done"] = true;
                        }
                    }
                }
                catch (Exception e) { Native.Log("Desk threads: " + e.Message); }
            }

            // ranges holds comment ranges still open during the scan, and quoted holds their text
            // once closed.
            var tracked = new Dictionary<string, object>();
            var ranges = new Dictionary<string, StringBuilder>();
            var quoted = new Dictionary<string, string>();
            var visible = new StringBuilder();
            byte[] db = Zip.Get(docx, entries, "word/document.xml");
            if (db != null)
            {
                try
                {
                    using (XmlReader r = Reader(db))
                    {
                        // rpr counts open rPr elements, so ins, del, moveTo or moveFrom nested
                        // inside run properties are not counted as tracked changes.
                        int rpr = 0;
                        bool inText = false;
                        // A stack lets a paragraph nested inside another, for example in a text
                        // box, collect its own text. Text goes only to the innermost one.
                        var paras = new Stack<StringBuilder>();
                        var byAuthor = new Dictionary<string, int[]>();
                        while (r.Read())
                        {
                            XmlNodeType t = r.NodeType;
                            if (inText && (t == XmlNodeType.Text || t == XmlNodeType.SignificantWhitespace ||
                                t == XmlNodeType.Whitespace || t == XmlNodeType.CDATA))
                            {
                                string v = r.Value;
                                if (paras.Count > 0) paras.Peek().Append(v);
                                // These caps are checked before appending, so visible text and
                                // each quote can overrun their limits by up to one text node.
                                if (visible.Length < 4000) visible.Append(v);
                                foreach (StringBuilder b in ranges.Values) if (b.Length < 200) b.Append(v);
                                continue;
                            }
                            // Everything outside the main namespace is skipped here, end elements
                            // included.
                            if (r.NamespaceURI != W) continue;
                            if (t == XmlNodeType.Element)
                            {
                                string n = r.LocalName;
                                bool empty = r.IsEmptyElement;
                                // An empty w:t has no text and no end element, so it leaves inText
                                // false.
                                if (n == "t") inText = !empty;
                                else if (n == "rPr" && !empty) rpr++;
                                else if (n == "p" && !empty) paras.Push(new StringBuilder());
                                else if ((n == "ins" || n == "del" || n == "moveTo" || n == "moveFrom") && rpr == 0)
                                {
                                    string a = r.GetAttribute("author", W) ?? string.Empty;
                                    int[] cnt;
                                    if (!byAuthor.TryGetValue(a, out cnt)) { cnt = new int[2]; byAuthor[a] = cnt; }
                                    // cnt[0] counts insertions and moves-to, cnt[1] deletions and
                                    // moves-from. An author with two w:ins and one w:del ends as
                                    // [2, 1].
                                    if (n == "ins" || n == "moveTo") cnt[0]++; else cnt[1]++;
                                }
                                else if (n == "commentRangeStart")
                                {
                                    string id = r.GetAttribute("id", W) ?? string.Empty;
                                    // A repeated start for the same id keeps the text already
                                    // gathered.
                                    if (!ranges.ContainsKey(id)) ranges[id] = new StringBuilder();
                                }
                                else if (n == "commentRangeEnd")
                                {
                                    string id = r.GetAttribute("id", W) ?? string.Empty;
                                    StringBuilder b;
                                    // A range with no matching end never gets a quote.
                                    if (ranges.TryGetValue(id, out b)) { quoted[id] = b.ToString(); ranges.Remove(id); }
                                }
                            }
                            else if (t == XmlNodeType.EndElement)
                            {
                                if (r.LocalName == "t") inText = false;
                                else if (r.LocalName == "rPr") rpr = Math.Max(0, rpr - 1);
                                else if (r.LocalName == "p" && paras.Count > 0)
                                {
                                    string para = paras.Pop().ToString();
                                    // A space after each paragraph keeps words from separate
                                    // paragraphs apart in the visible text.
                                    if (visible.Length < 4000) visible.Append(' ');
                                    int h = Hash(para);
                                    // Zero hashes are dropped, duplicates are kept, and at most
                                    // 3000 hashes are collected.
                                    if (h != 0 && hashes.Count < 3000) hashes.Add(h);
                                }
                            }
                        }
                        // Each author maps to {insertions, deletions}. A change without an author
                        // attribute is counted under the empty string.
                        foreach (KeyValuePair<string, int[]> kv in byAuthor)
                            tracked[kv.Key] = new object[] { kv.Value[0], kv.Value[1] };
                    }
                }
                catch (Exception e) { Native.Log("Desk document: " + e.Message); }
            }

            foreach (Dictionary<string, object> c in comments)
            {
                string q;
                if (quoted.TryGetValue((string)c["id"], out q)) c["quote"] = Clip(q, 120);
            }
            // The cap is applied after quoting and keeps the first 300 comments in file order.
            if (comments.Count > 300) comments.RemoveRange(300, comments.Count - 300);

            res["comments"] = comments;
            res["tracked"] = tracked;

            // The headers and the opening text, where a letter names its council.
            var head = new StringBuilder();
            // Only the parts named header1 to header3 are read.
            for (int i = 1; i <= 3; i++)
            {
                byte[] hb = Zip.Get(docx, entries, "word/header" + i + ".xml");
                if (hb == null) continue;
                // Simple `<w:t>text</w:t>` runs, with or without attributes.
                foreach (Match m in Regex.Matches(Encoding.UTF8.GetString(hb), @"<w:t(?:\s[^>]*)?>([^<]*)</w:t>"))
                    head.Append(WebUtility.HtmlDecode(m.Groups[1].Value)).Append(' ');
            }
            string vis = visible.ToString();
            // Header text comes first, so a council named there wins over one in the body. For
            // example "Eastshire County Council" matches whole, and up to two capitalised words
            // may precede the last one.
            Match council = Council.Match(head + " " + vis);
            res["council"] = council.Success ? council.Value : string.Empty;
            res["what"] = WhatOf(vis);
            return res;
        }

        // What the letter is, judged from its own words.
        public static string WhatOf(string text)
        {
            // Only the first 2500 lowercased characters are checked. The first test that matches
            // wins, so a text with both "annual review" and "ehc needs" gives "Annual review
            // advice". No match gives "".
            string t = (text ?? string.Empty).ToLowerInvariant();
            if (t.Length > 2500) t = t.Substring(0, 2500);
            if (t.Contains("annual review")) return "Annual review advice";
            // "ehc ?p?\b" accepts "ehc", "ehcp" and "ehc p" as whole words.
            if (Regex.IsMatch(t, @"education(al)? advice|psychological advice|ehc ?p?\b|ehc needs|education, health and care|advice for the ehc"))
                return "EHCP advice";
            if (Regex.IsMatch(t, @"report for (the )?(family|parents|carers)")) return "Report for the family";
            if (t.Contains("consultation")) return "Consultation summary";
            return string.Empty;
        }

        /// <summary>
        /// The match is case-sensitive and only accepts ASCII capitalised words, and it requires a
        /// single space before the council type.
        /// </summary>
        private static readonly Regex Council = new Regex(@"\b((?:[A-Z][a-z]+[ -]){0,2}[A-Z][a-z]+) (County|City|Borough|District|Metropolitan Borough) Council\b",
            RegexOptions.Compiled);

    }
}
