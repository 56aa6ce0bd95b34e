using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using WeCantSpell.Hunspell;

namespace IxdeTec
{
    // One word checked against the Hunspell dictionary of its language in the data folder's spelling
    // folder, with the words the person added kept beside it.
    public static class Spell
    {
        static readonly Dictionary<string, WordList> lists = new Dictionary<string, WordList>();
        static readonly object gate = new object();

        static string Tag(string lang) { return WebProfile.Clean(new[] { lang })[0]; }
        static string UserFile(string lang) { return Path.Combine(Native.SubDir("spelling"), Tag(lang) + ".user.txt"); }

        static WordList List(string lang)
        {
            string tag = Tag(lang);
            lock (gate)
            {
                WordList w;
                if (lists.TryGetValue(tag, out w)) return w;
                string file = Path.Combine(Native.SubDir("spelling"), tag.Replace('-', '_') + ".dic");
                if (File.Exists(file))
                    try { w = WordList.CreateFromFiles(file); }
                    catch (Exception e) { Native.Log("Spelling dictionary " + tag + " not read: " + e.Message); }
                if (w == null) Native.Log("No spelling dictionary for " + tag);
                lists[tag] = w;
                return w;
            }
        }

        static bool Added(string word, string lang)
        {
            string f = UserFile(lang);
            return File.Exists(f) && File.ReadAllLines(f).Contains(word);
        }

        // null when the word is right (or cannot be checked), else what might be meant, best first.
        public static List<string> Suggest(string word, string lang)
        {
            word = (word ?? string.Empty).Trim();
            if (word.Length == 0 || Added(word, lang)) return null;
            WordList w = List(lang);
            if (w == null) return null;
            lock (gate) return w.Check(word) ? null : w.Suggest(word).Take(8).ToList();
        }

        // The word is kept as right from now on; false when it could not be.
        public static bool Add(string word, string lang)
        {
            word = (word ?? string.Empty).Trim();
            if (word.Length == 0) return false;
            try
            {
                lock (gate) if (!Added(word, lang)) File.AppendAllLines(UserFile(lang), new[] { word });
                return true;
            }
            catch (Exception e) { Native.Log("Word not added: " + e.Message); return false; }
        }
    }
}
