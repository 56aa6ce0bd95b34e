/*
 * Reads and merges prefixed custom document properties by working on the XML as text with regular
 * expressions, not an XML parser. Read returns prefixed names mapped to decoded values. Write
 * applies a name-to-value map to existing XML, or builds a new part when there is none. Stamp
 * unzips the package, runs Write, and hands the changed parts to Zip.Patch. When custom.xml was
 * missing, Stamp also registers it in [Content_Types].xml and the root relationships. Stamp
 * returns the very same array when Write left the text unchanged.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace IxdeTec
{
    // The release journey is remembered in the document itself, as custom
    // properties in docProps/custom.xml, which travels with every copy.
    //
    // Every key is Valtatra*, so ours is the only thing ever read or rewritten and
    // nothing of anyone else's is lost.
    public static class Journey
    {
        private const string PropsNs = "http://schemas.openxmlformats.org/officeDocument/2006/custom-properties";
        private const string VtNs = "http://schemas.openxmlformats.org/officeDocument/2006/docPropsVTypes";
        /// <summary>
        /// Fmtid is written on every property this code adds.
        /// </summary>
        private const string Fmtid = "{D5CDD505-2E9C-101B-9397-08002B2CF9AE}";

        /// <summary>
        /// The lazy body pairs each opening property tag with the nearest closing one. A
        /// self-closing property element is not matched at all.
        /// </summary>
        private static readonly Regex PropRe = new Regex(@"<(?:\w+:)?property\b([^>]*)>(.*?)</(?:\w+:)?property>",
            RegexOptions.Compiled | RegexOptions.Singleline);
        private static readonly Regex NameRe = new Regex(@"\bname=""([^""]*)""", RegexOptions.Compiled);
        /// <summary>
        /// Takes the first run of text between a &gt; and the next &lt;, which is the inner text of
        /// the property's first child. For example "&lt;vt:lpwstr&gt;a&amp;amp;b&lt;/vt:lpwstr&gt;"
        /// gives "a&amp;amp;b", decoded to "a&amp;b".
        /// </summary>
        private static readonly Regex ValRe = new Regex(@">([^<]*)<", RegexOptions.Compiled | RegexOptions.Singleline);

        private static string XmlText(string s)
        {
            // & is replaced first so the entities added after it are not escaped twice.
            return (s ?? string.Empty).Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;");
        }

        public static Dictionary<string, string> Read(string xml)
        {
            var d = new Dictionary<string, string>();
            if (string.IsNullOrEmpty(xml)) return d;
            foreach (Match p in PropRe.Matches(xml))
            {
                Match n = NameRe.Match(p.Groups[1].Value);
                // Only Valtatra* names are kept. Other custom properties are never returned, so
                // they can never be written back by mistake.
                if (!n.Success || !n.Groups[1].Value.StartsWith("Valtatra")) continue;
                Match v = ValRe.Match(p.Groups[2].Value);
                d[n.Groups[1].Value] = v.Success ? WebUtility.HtmlDecode(v.Groups[1].Value) : string.Empty;
            }
            return d;
        }

        // set-only (set values win; empty value => remove). pid numbering: new
        // properties continue after the highest pid.
        public static string Write(string xml, Dictionary<string, string> set)
        {
            if (string.IsNullOrEmpty(xml))
            {
                var sb = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>\n" +
                    "<Properties xmlns=\"" + PropsNs + "\" xmlns:vt=\"" + VtNs + "\">");
                // In a new part, pids start at 2 and follow the map's enumeration order. Empty
                // values are not written.
                int pid = 2;
                foreach (KeyValuePair<string, string> kv in set)
                {
                    if (string.IsNullOrEmpty(kv.Value)) continue;
                    sb.Append("<property fmtid=\"" + Fmtid + "\" pid=\"" + (pid++) + "\" name=\"" + XmlText(kv.Key) +
                        "\"><vt:lpwstr>" + XmlText(kv.Value) + "</vt:lpwstr></property>");
                }
                sb.Append("</Properties>");
                return sb.ToString();
            }
            string s = xml;
            // Reuses whatever prefix the document binds to the value-types namespace, defaulting
            // to "vt".
            Match decl = Regex.Match(s, @"xmlns:(\w+)=""" + Regex.Escape(VtNs) + @"""");
            string px = decl.Success ? decl.Groups[1].Value : "vt";
            foreach (KeyValuePair<string, string> kv in set)
            {
                // Only the first property with exactly this name is matched.
                var rx = new Regex(@"<((?:\w+:)?)property\b[^>]*\bname=""" + Regex.Escape(kv.Key) + @"""[^>]*>.*?</(?:\w+:)?property>",
                    RegexOptions.Singleline);
                Match m = rx.Match(s);
                if (string.IsNullOrEmpty(kv.Value))
                {
                    // An empty value removes the whole property element. If the property is
                    // absent, nothing changes.
                    if (m.Success) s = s.Remove(m.Index, m.Length);
                    continue;
                }
                string node = "<" + px + ":lpwstr>" + XmlText(kv.Value) + "</" + px + ":lpwstr>";
                if (m.Success)
                {
                    string block = m.Value;
                    int gt = block.IndexOf('>');
                    int lt = block.LastIndexOf("</", StringComparison.Ordinal);
                    // The opening and closing tags are kept and everything between them becomes a
                    // single lpwstr node, so a value of another type is rewritten as a string.
                    string nb = block.Substring(0, gt + 1) + node + block.Substring(lt);
                    if (nb != block) s = s.Substring(0, m.Index) + nb + s.Substring(m.Index + m.Length);
                    continue;
                }
                // A missing or self-closing container would otherwise silently
                // swallow the property (and its pid).
                if (!decl.Success && !s.Contains("xmlns:vt="))
                {
                    // The declaration is added to the Properties start tag, and decl is set to a
                    // successful match so later keys do not add it again.
                    s = Regex.Replace(s, @"<((?:\w+:)?Properties)\b",
                        "<$1 xmlns:vt=\"" + VtNs + "\"", RegexOptions.None);
                    px = "vt";
                    decl = Regex.Match(s, "xmlns:vt=");
                }
                // A self-closing Properties element is opened up so the closing-tag search below
                // can find an insertion point.
                s = Regex.Replace(s, @"<((?:\w+:)?Properties)\b([^>]*?)\s*/>", "<$1$2></$1>");
                // pids are recounted for every added key. For example existing pids 2, 3 and 5
                // give 6, then 7 for the next key. Starting at 1 makes the first pid at least 2.
                int maxPid = 1;
                foreach (Match pm in Regex.Matches(s, @"\bpid=""(\d+)"""))
                    maxPid = Math.Max(maxPid, int.Parse(pm.Groups[1].Value, CultureInfo.InvariantCulture));
                Match sample = Regex.Match(s, @"<(\w+:)?property\b");
                // The new element copies the prefix of an existing property, or failing that the
                // prefix of the Properties element.
                string pfx = sample.Success ? sample.Groups[1].Value : Regex.Match(s, @"<(\w+:)?Properties\b").Groups[1].Value;
                string add = "<" + pfx + "property fmtid=\"" + Fmtid + "\" pid=\"" + (maxPid + 1) + "\" name=\"" + XmlText(kv.Key) +
                    "\">" + node + "</" + pfx + "property>";
                Match end = Regex.Match(s, @"</((?:\w+:)?Properties)>(\s*)$");
                // With no closing Properties tag at the end, the input is returned as it was,
                // which also drops edits already made for earlier keys.
                if (!end.Success) return xml;
                s = s.Substring(0, end.Index) + add + s.Substring(end.Index);
            }
            return s;
        }

        // Stamp docProps/custom.xml — a set-only merge, so unrelated properties
        // are untouched. Creates the part and wires its [Content_Types] + _rels
        // entries when missing. Returns null when the package can't be read.
        public static byte[] Stamp(byte[] docx, Dictionary<string, string> set)
        {
            // Returns null when the package cannot be read.
            List<Zip.Entry> entries = Zip.Read(docx);
            if (entries == null) return null;
            byte[] cur = Zip.Get(docx, entries, "docProps/custom.xml");
            string s = cur == null ? null : new UTF8Encoding(false).GetString(cur);
            // A leading BOM is dropped so Write's patterns and the equality test below work on the
            // markup itself.
            if (s != null && s.Length > 0 && s[0] == '\uFEFF') s = s.Substring(1);
            string outx = Write(s, set);
            // When the part was missing, s is null, so a new part is always written, even if every
            // value was empty.
            if (s != null && outx == s) return docx;          // nothing to change

            var repl = new Dictionary<string, byte[]>();
            repl["docProps/custom.xml"] = new UTF8Encoding(false).GetBytes(outx);
            if (cur == null)
            {
                byte[] ctb = Zip.Get(docx, entries, "[Content_Types].xml");
                if (ctb != null)
                {
                    string ct = Encoding.UTF8.GetString(ctb);
                    // The override is added only if the part is not already listed, compared
                    // without regard to case.
                    if (ct.IndexOf("/docProps/custom.xml", StringComparison.OrdinalIgnoreCase) < 0)
                    {
                        Match end = Regex.Match(ct, @"</((?:\w+:)?Types)>(\s*)$");
                        if (end.Success)
                            repl["[Content_Types].xml"] = new UTF8Encoding(false).GetBytes(ct.Substring(0, end.Index)
                                + "<Override PartName=\"/docProps/custom.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.custom-properties+xml\"/>"
                                + ct.Substring(end.Index));
                    }
                }
                byte[] relb = Zip.Get(docx, entries, "_rels/.rels");
                if (relb != null)
                {
                    string rel = Encoding.UTF8.GetString(relb);
                    // The relationship is added only if no custom-properties relationship type
                    // appears yet.
                    if (rel.IndexOf("relationships/custom-properties\"", StringComparison.Ordinal) < 0)
                    {
                        var used = new HashSet<string>();
                        foreach (Match idm in Regex.Matches(rel, @"\bId=""([^""]+)"""))
                            used.Add(idm.Groups[1].Value);
                        // Picks the lowest unused rIdN. For example with rId1, rId2 and rId4
                        // taken, n becomes 3.
                        int n = 1; while (used.Contains("rId" + n)) n++;
                        Match end = Regex.Match(rel, @"</((?:\w+:)?Relationships)>(\s*)$");
                        if (end.Success)
                            repl["_rels/.rels"] = new UTF8Encoding(false).GetBytes(rel.Substring(0, end.Index)
                                + "<Relationship Id=\"rId" + n + "\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/custom-properties\" Target=\"docProps/custom.xml\"/>"
                                + rel.Substring(end.Index));
                    }
                }
            }
            // Only the parts placed in repl are handed to Zip.Patch; any part that could not be
            // patched above is left out.
            return Zip.Patch(docx, repl);
        }
    }
}
