/*
 * Translates through DeepL's HTTP API by putting the text, language codes and key into a GET query
 * string and reading the JSON reply. DoWork2 cuts both cultures down to two-letter tags, checks
 * them against the fixed seven-language list from createIETFs, passes the text through
 * MaskerHTTP.enmask and sends the request. HTTP failures are mapped to result codes by the status
 * number found in the WebException message. A successful body goes through parseJSON and then
 * MaskerJSON.unmask before it is stored as the result, and any other exception ends in an
 * unknown-error result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Telvinia.Diagnostics;
using Telvinia.Globalization;
using HttpUtility = System.Web.HttpUtility;
namespace Telvinia.AutoTranslation
{
    public class DeepLTranslater : BaseTranslater
    {
        public override TranslationServices Service { get { return TranslationServices.DeepL; } }
        private MaskerHTTP mhttp = new MaskerHTTP();
        private MaskerJSON mjson = new MaskerJSON();
        public DeepLTranslater(string apikey) : base(apikey)
        {
        }
        /// <summary>
        /// The placeholders are filled by BuildReq in this order: 0 text, 1 source code, 2 target
        /// code, 3 key, 4 preserve_formatting, 5 split_sentences; each flag is sent as 1 or 0.
        /// </summary>
        public string template { get { return TranslationServiceAddresses.DeepL + "/v1/translate?text={0}&source_lang={1}&target_lang={2}&auth_key={3}&preserve_formatting={4}&split_sentences={5}"; } }
        public string BuildReq(string srccul, string tgtcul, string srctxt, bool preserveFormat, bool splitsent, bool taghandling)
        {
            return string.Format(template, srctxt, srccul, tgtcul, ApiKey, preserveFormat ? "1" : "0", splitsent ? "1" : "0");
        }
        public string sentdumy(string s)
        {
            return "{\"translations\":[{\"detected_source_language\":\"DE\",\"text\":\"test Dachshund goes for a walk\"}]}";
        }
        public string sentreal(string s)
        {
            var req = (HttpWebRequest)WebRequest.Create(s);
            req.ContentType = "text/html; charset=utf-8";
            string response;
            var resp = req.GetResponse();
            using (var ss = resp.GetResponseStream())
            {
                using (var reader = new System.IO.StreamReader(ss))
                {
                    response = reader.ReadToEnd();
                }
            }
            return response;
        }
        /// <summary>
        /// A body containing a message key is read as an error, and its message is returned in
        /// place of a translation. A translations body yields the text of the first entry whose
        /// detected language is non-empty. Any other body, or an empty one, gives null.
        /// </summary>
        public string parseJSON(string s)
        {
            if (string.IsNullOrEmpty(s)) { return null; }
            var jr = new JReader(s);
            List<string> sss;
            if (s.Contains("\"message\":"))
            {
                var m = new JDeepMsg(jr.o as JObj);
                sss = new List<string>() { m.Msg };
            }
            else if (s.Contains("{\"translations\":"))
            {
                var t = new JDeepTransl(jr.o as JObj);
                sss = t.rets
                    .Where(p => !string.IsNullOrEmpty(p.detected))
                    .Select(p => p.text).ToList();
            }
            else { return null; }
            return sss.FirstOrDefault();
        }
        public override void DoWork2(TranslationRequest tr)
        {
            try
            {
                // Substring(0, 2) turns a tag such as de-DE into de, so that regional cultures
                // match the neutral tags in the supported list; a tag shorter than two characters
                // throws and ends in the unknown-error result.
                var srccul = CulFac.FromIETF(tr.srcCul.IetfLanguageTag.Substring(0, 2), false);
                var tgtcul = CulFac.FromIETF(tr.tgtCul.IetfLanguageTag.Substring(0, 2), false);
                string s = mhttp.enmask(tr.text);
                // This check runs after the text has been masked, so it compares the two-letter
                // cultures and not the request's original ones.
                if (!Culs3.Contains(srccul) || !Culs3.Contains(tgtcul))
                {
                    tr.Result = tranlateResultEnum.__cultureUnavailable__;
                    return;
                }
                // Upper-cases the codes, so de becomes DE in the query.
                var sc = srccul.IetfLanguageTag.ToUpper();
                var tc = tgtcul.IetfLanguageTag.ToUpper();
                // Formatting is preserved and sentence splitting is turned off for every request.
                var req = BuildReq(sc, tc, s, true, false, false);
                string r = "";
                try
                {
                    r = sentreal(req);
                }
                catch (WebException e)
                {
                    // The status is read from the message text: 403 gives an invalid-key result,
                    // 413 too large, 429 too many requests, 456 limit exceeded, and 400 or any
                    // other code an unknown error.
                    if (e.Message.Contains("(403) Forbidden"))
                    {
                        tr.Result = tranlateResultEnum.__APIkeyinvalid__;
                        return;
                    }
                    else if (e.Message.Contains("(400)"))
                    {
                        tr.Result = tranlateResultEnum.__unknownError__;
                        return;
                    }
                    else if (e.Message.Contains("(413)"))
                    {
                        tr.Result = tranlateResultEnum.__Toolarge__;
                        return;
                    }
                    else if (e.Message.Contains("(429)"))
                    {
                        tr.Result = tranlateResultEnum.__Toomanyrequests__;
                        return;
                    }
                    else if (e.Message.Contains("(456)"))
                    {
                        tr.Result = tranlateResultEnum.__limitexceeded__;
                        return;
                    }
                    else
                    {
                        tr.Result = tranlateResultEnum.__unknownError__;
                        return;
                    }
                }
                catch (Exception)
                {
                    // Exceptions other than WebException are rethrown to the outer handler, which
                    // sets the unknown-error result.
                    throw;
                }
                string pa = parseJSON(r);
                string ss = mjson.unmask(pa);
                tr.Result = ss;
            }
            catch (System.Threading.ThreadAbortException)
            {
                tr.Result = tranlateResultEnum.__unknownError__;
            }
            catch (Exception)
            {
                tr.Result = tranlateResultEnum.__unknownError__;
                ErrorManager.Write("Google translation thread aborted", ErrorType.Info);
            }
        }
        public override List<string> createIETFs()
        {
            return new List<string>() { "en", "de", "fr", "es", "it", "nl", "pl" };
        }
    }
}
