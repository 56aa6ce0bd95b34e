using System;
using System.Collections.Generic;
using System.Globalization;

namespace IxdeTec {
    // Messages to and from the page, as plain dictionaries.
    public static class Msg {
        // A message of the given type, with the rest given as key, value pairs.
        public static Dictionary<string, object> Of(string type, params object[] kv) {
            var d = new Dictionary<string, object>();
            d["type"] = type;
            // Keys come in pairs. A trailing key with no value is dropped, and a key that is not a
            // string throws on the cast. A repeated key overwrites the earlier one.
            for (int i = 0; i + 1 < kv.Length; i += 2) d[(string)kv[i]] = kv[i + 1];
            return d;
        }
        public static string S(Dictionary<string, object> d, string k) {
            object v;
            // A missing entry or a null value gives an empty string, never null.
            return d != null && d.TryGetValue(k, out v) && v != null
                ? Convert.ToString(v, CultureInfo.InvariantCulture) : string.Empty;
        }
        public static object O(Dictionary<string, object> d, string k) {
            object v;
            return d != null && d.TryGetValue(k, out v) ? v : null;
        }
        public static bool B(Dictionary<string, object> d, string k) {
            object v;
            // Only a real boolean true counts; "true" as a string or 1 gives false.
            return d != null && d.TryGetValue(k, out v) && v is bool && (bool)v;
        }
    }
}
