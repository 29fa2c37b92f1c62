/*
 * Node types for a parsed JSON tree, and two views that pull fields out of DeepL replies built
 * from it. The views accept a null or unexpected tree: a missing or wrongly typed field leaves its
 * value null or the list empty.
 */
using System.Collections.Generic;
using System.Linq;

namespace Telvinia.AutoTranslation
{
    /// <summary>A node of the tree JReader builds.</summary>
    public abstract class J
    {
    }

    public class JObj : J
    {
        public Dictionary<string, J> props = new Dictionary<string, J>();
    }

    public class JArr : J
    {
        public List<J> list = new List<J>();
    }

    public class JStr : J
    {
        public string s;
        public JStr(string s) { this.s = s; }
    }

    public class JNum : J
    {
        public double d;
        /// <summary>
        /// True only for values made by the long constructor, that is numbers written without a
        /// dot.
        /// </summary>
        public bool isInteger;
        public JNum(long l) { d = l; isInteger = true; }
        public JNum(double d) { this.d = d; }
    }

    public class JBool : J
    {
        public bool b;
        public JBool(bool b) { this.b = b; }
    }

    public class JNULL : J
    {
    }

    /// <summary>A DeepL error reply: {"message":"..."}.</summary>
    public class JDeepMsg
    {
        public string Msg { get; private set; }
        public JDeepMsg(JObj o)
        {
            J m;
            if (o != null && o.props.TryGetValue("message", out m) && m is JStr)
                Msg = ((JStr)m).s;
        }
    }

    /// <summary>A DeepL reply: {"translations":[{"detected_source_language":"..","text":".."}]}.</summary>
    public class JDeepTransl
    {
        public class Translation
        {
            public string detected;
            public string text;
        }

        public IEnumerable<Translation> rets { get; private set; }

        public JDeepTransl(JObj o)
        {
            var list = new List<Translation>();
            J t;
            if (o != null && o.props.TryGetValue("translations", out t) && t is JArr)
            {
                // Array entries that are not objects are skipped. String values still carry their
                // JSON escapes, because JReader does not undo them.
                foreach (JObj item in ((JArr)t).list.OfType<JObj>())
                {
                    list.Add(new Translation() { detected = Str(item, "detected_source_language"), text = Str(item, "text") });
                }
            }
            rets = list;
        }

        /// <summary>
        /// Returns null when the field is absent or is not a string.
        /// </summary>
        private static string Str(JObj o, string name)
        {
            J v;
            return o.props.TryGetValue(name, out v) && v is JStr ? ((JStr)v).s : null;
        }
    }
}
