// Stand-in for the DeepL, Google and Microsoft translation web services, which cannot be reached from
// here: a small HTTP server on this machine (http://127.0.0.1:<port>) that answers each service's
// request format. It translates word by word with a small glossary (unknown words stay as they are).
// Point the appSettings DeepLAddress / GoogleAddress / MicrosoftAddress / MicrosoftLanguagesAddress
// (see Telvinia.AutoTranslation.TranslationServiceAddresses) at its BaseAddress.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Stubs.TranslationServices
{
    public class TranslationServiceStandIn : IDisposable
    {
        // language -> words in the order of the other languages' lists
        private static readonly Dictionary<string, string[]> Glossary = new Dictionary<string, string[]>()
        {
            { "en", new[] { "hello", "world", "motor", "on", "off", "start", "stop", "value", "error", "yes", "no" } },
            { "de", new[] { "hallo", "welt", "motor", "ein", "aus", "start", "stopp", "wert", "fehler", "ja", "nein" } },
            { "fr", new[] { "bonjour", "monde", "moteur", "marche", "arrêt", "démarrer", "arrêter", "valeur", "erreur", "oui", "non" } },
        };

        private readonly HttpListener listener = new HttpListener();
        private readonly Thread thread;

        public string BaseAddress { get; private set; }

        public TranslationServiceStandIn(int port = 0)
        {
            if (port == 0) port = FreePort();
            BaseAddress = "http://127.0.0.1:" + port;
            listener.Prefixes.Add(BaseAddress + "/");
            listener.Start();
            thread = new Thread(Serve) { IsBackground = true };
            thread.Start();
        }

        private static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = listener.GetContext(); }
                catch (Exception) { return; }
                try { Answer(ctx); }
                catch (Exception e) { Reply(ctx, 500, "text/plain", e.Message); }
            }
        }

        private void Answer(HttpListenerContext ctx)
        {
            var q = ParseQuery(ctx.Request.Url.Query);
            string path = ctx.Request.Url.AbsolutePath;
            if (path == "/v1/translate")
            {
                // DeepL: upper-case languages, auth_key required, JSON reply
                if (string.IsNullOrEmpty(Q(q, "auth_key"))) { Reply(ctx, 403, "application/json", "{\"message\":\"Wrong auth_key\"}"); return; }
                // Any non-empty auth_key is accepted, while DeepL itself rejects a key it does not
                // know. The same holds for Google's key below.
                string src = (Q(q, "source_lang") ?? "").ToLowerInvariant(), tgt = (Q(q, "target_lang") ?? "").ToLowerInvariant();
                if (!Glossary.ContainsKey(tgt)) { Reply(ctx, 400, "application/json", "{\"message\":\"Value for 'target_lang' not supported.\"}"); return; }
                string text = Translate(Q(q, "text") ?? "", src, tgt);
                // detected_source_language only echoes source_lang in upper case, and is empty
                // when none was sent, whereas DeepL detects the language itself in that case.
                Reply(ctx, 200, "application/json", "{\"translations\":[{\"detected_source_language\":\"" + src.ToUpperInvariant() + "\",\"text\":\"" + JsonEscape(text) + "\"}]}");
            }
            else if (path == "/language/translate/v2")
            {
                // Google: key required, JSONP reply with an HTML-encoded translatedText
                string cb = Q(q, "callback") ?? "callback";
                if (string.IsNullOrEmpty(Q(q, "key")))
                {
                    Reply(ctx, 200, "text/javascript", cb + "({\"error\": {\"errors\": [{\"domain\": \"usageLimits\", \"reason\": \"keyInvalid\", \"message\": \"Bad Request\"}], \"code\": 400, \"message\": \"API key not valid. Please pass a valid API key.\"}});");
                    return;
                }
                string text = Translate(WebUtility.HtmlDecode(Q(q, "q") ?? ""), Q(q, "source"), Q(q, "target"));
                Reply(ctx, 200, "text/javascript", cb + "({\"data\": {\"translations\": [{\"translatedText\": \"" + WebUtility.HtmlEncode(text) + "\"}]}});");
            }
            else if (path == "/V1/Http.svc/Translate" && ctx.Request.HttpMethod == "POST")
            {
                // Microsoft V1: HTML-encoded plain text in, plain text out
                string body;
                using (var r = new StreamReader(ctx.Request.InputStream, Encoding.UTF8)) body = r.ReadToEnd();
                string text = Translate(WebUtility.HtmlDecode(body), Q(q, "from"), Q(q, "to"));
                Reply(ctx, 200, "text/plain", WebUtility.HtmlEncode(text));
            }
            else if (path == "/V1/Http.svc/GetLanguages")
            {
                // Only the three glossary languages are listed, while the Microsoft service lists
                // every language it supports.
                Reply(ctx, 200, "text/plain", string.Join("\r\n", Glossary.Keys));
            }
            else
            {
                Reply(ctx, 404, "text/plain", "not found");
            }
        }

        private static Dictionary<string, string> ParseQuery(string query)
        {
            var q = new Dictionary<string, string>();
            foreach (string part in query.TrimStart('?').Split('&'))
            {
                if (part.Length == 0) continue;
                int eq = part.IndexOf('=');
                string k = WebUtility.UrlDecode(eq < 0 ? part : part.Substring(0, eq));
                q[k] = eq < 0 ? "" : WebUtility.UrlDecode(part.Substring(eq + 1));
            }
            return q;
        }

        private static string Q(Dictionary<string, string> q, string key)
        {
            string v;
            return q.TryGetValue(key, out v) ? v : null;
        }

        /// <summary>Word-by-word translation; keeps the case of the first letter and all other characters.</summary>
        public static string Translate(string text, string src, string tgt)
        {
            src = (src ?? "").ToLowerInvariant(); tgt = (tgt ?? "").ToLowerInvariant();
            if (!Glossary.ContainsKey(src) || !Glossary.ContainsKey(tgt)) return text;
            string[] from = Glossary[src], to = Glossary[tgt];
            var b = new StringBuilder();
            int i = 0;
            while (i < text.Length)
            {
                if (!char.IsLetter(text[i])) { b.Append(text[i++]); continue; }
                int start = i;
                while (i < text.Length && char.IsLetter(text[i])) i++;
                string word = text.Substring(start, i - start);
                int idx = Array.IndexOf(from, word.ToLowerInvariant());
                if (idx < 0) { b.Append(word); continue; }
                string t = to[idx];
                b.Append(char.IsUpper(word[0]) ? char.ToUpperInvariant(t[0]) + t.Substring(1) : t);
            }
            return b.ToString();
        }

        private static string JsonEscape(string s)
        {
            var b = new StringBuilder();
            foreach (char c in s)
            {
                switch (c)
                {
                    case '"': b.Append("\\\""); break;
                    case '\\': b.Append("\\\\"); break;
                    case '\n': b.Append("\\n"); break;
                    case '\r': b.Append("\\r"); break;
                    case '\t': b.Append("\\t"); break;
                    default:
                        if (c < 0x20) b.Append("\\u").Append(((int)c).ToString("x4")); else b.Append(c);
                        break;
                }
            }
            return b.ToString();
        }

        private static void Reply(HttpListenerContext ctx, int status, string type, string body)
        {
            byte[] data = Encoding.UTF8.GetBytes(body);
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = type + "; charset=utf-8";
            ctx.Response.ContentLength64 = data.Length;
            ctx.Response.OutputStream.Write(data, 0, data.Length);
            ctx.Response.OutputStream.Close();
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
