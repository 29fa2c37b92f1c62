/*
 * Translates through the Google /language/translate/v2 endpoint with a key, using a static list of
 * supported tags that is built once per process. DoWork2 refuses to run without a key, rewrites
 * the names zh-CHS and zh-CHT to zh-CN and zh-TW, HTML-encodes and then URL-encodes the text, and
 * sends a GET whose source and target are the part of each culture name before the first hyphen.
 * The reply is scanned as plain text: the first value after a Text marker is HTML-decoded and
 * stored, and known error phrases are mapped to result codes. Every exception ends in an
 * unknown-error result.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using Telvinia.Diagnostics;
using Telvinia.Globalization;
using HttpUtility = System.Web.HttpUtility;
namespace Telvinia.AutoTranslation
{
    public class GoogleTranslater : BaseTranslater
    {
        static List<string> googleIETFs;
        public override TranslationServices Service { get { return TranslationServices.Google; } }
        public GoogleTranslater(string key) : base(key)
        {
        }
        static GoogleTranslater()
        {
            googleIETFs = new List<string>();
            googleIETFs = new List<string>() {EXTCul.af
                ,EXTCul.sq
                ,EXTCul.ar
                ,EXTCul.bg
                ,EXTCul.zhCHT
                ,EXTCul.zhCHS
                ,EXTCul.da
                ,EXTCul.de
                ,EXTCul.en
                ,EXTCul.et
                ,EXTCul.fi
                ,EXTCul.fr
                ,EXTCul.gl
                ,EXTCul.el
                ,EXTCul.he
                ,EXTCul.hi
                ,EXTCul.id
                ,EXTCul.is_
                ,EXTCul.it
                ,EXTCul.ja
                ,EXTCul.ca
                ,EXTCul.ko
                ,EXTCul.hr
                ,EXTCul.lv
                ,EXTCul.lt
                ,EXTCul.ms
                ,EXTCul.mk
                ,EXTCul.nl
                ,EXTCul.no
                ,EXTCul.fa
                ,EXTCul.pl
                ,EXTCul.pt
                ,EXTCul.ro
                ,EXTCul.ru
                ,EXTCul.sv
                ,EXTCul.sr
                ,EXTCul.sk
                ,EXTCul.sl
                ,EXTCul.es
                ,EXTCul.sw
                ,EXTCul.th
                ,EXTCul.cs
                ,EXTCul.tr
                ,EXTCul.uk
                ,EXTCul.hu
                ,EXTCul.vi
                ,EXTCul.be};
        }
        /// <summary>
        /// Returns the shared static list, so all instances cache the same list object.
        /// </summary>
        public override List<string> createIETFs()
        {
            return googleIETFs;
        }
        public override void DoWork2(TranslationRequest tr)
        {
            // Checked before any culture is rewritten, so a request without a key is left
            // unchanged apart from its result.
            if (string.IsNullOrEmpty(ApiKey))
            {
                tr.Result = tranlateResultEnum.__NoAPIkey__;
                return;
            }
            try
            {
                // These rewrites change the cultures on the request object itself, so a caller
                // that passes in its own request will afterwards see the rewritten culture.
                if (tr.srcCul.Name.Equals("zh-CHS"))
                {
                    tr.srcCul = CulFac.FromIETF("zh-CN", false);
                }
                if (tr.tgtCul.Name.Equals("zh-CHS"))
                {
                    tr.tgtCul = CulFac.FromIETF("zh-CN", false);
                }
                if (tr.srcCul.Name.Equals("zh-CHT"))
                {
                    tr.srcCul = CulFac.FromIETF("zh-TW", false);
                }
                if (tr.tgtCul.Name.Equals("zh-CHT"))
                {
                    tr.tgtCul = CulFac.FromIETF("zh-TW", false);
                }
                // The text is HTML-encoded first and then URL-encoded, which is why the reply is
                // HTML-decoded below.
                string s = HttpUtility.HtmlEncode(tr.text);
                string t = HttpUtility.UrlEncode(s);
                // Split('-')[0] keeps only the language part of the name, so de-DE is sent as de.
                var url = string.Format(TranslationServiceAddresses.Google + "/language/translate/v2?key={0}&source={1}&target={2}&q={3}&callback=handleResponse", ApiKey, tr.srcCul.Name.Split('-')[0], tr.tgtCul.Name.Split('-')[0], t);
                var webRequest = (HttpWebRequest)WebRequest.Create(url);
                webRequest.ContentType = "text/html; charset=utf-8";
                string response;
                var resp = webRequest.GetResponse();
                using (var ss = resp.GetResponseStream())
                {
                    using (var reader = new System.IO.StreamReader(ss))
                    {
                        response = reader.ReadToEnd();
                    }
                }
                if (response == null)
                {
                    tr.Result = tranlateResultEnum.__unknownError__;
                }
                else if (response.IndexOf("Text\": \"") != -1)
                {
                    // Takes the characters between the 8-character marker Text": " and the next
                    // quote; for a reply containing translatedText": "Hallo" the offset lands on H
                    // and the result is Hallo.
                    string n = response.Substring(response.IndexOf("Text\": \"") + 8, response.IndexOf("\"", response.IndexOf("Text\": \"") + 8) - response.IndexOf("Text\": \"") - 8);
                    string decoded = HttpUtility.HtmlDecode(n);
                    tr.Result = decoded;
                }
                else if (response.IndexOf("\"reason\": \"forbidden\"") != -1)
                {
                    tr.Result = tranlateResultEnum.__forbidden__;
                }
                else if (response.IndexOf("API key not valid") != -1)
                {
                    tr.Result = tranlateResultEnum.__APIkeyinvalid__;
                }
                else if (response.IndexOf("Daily Limit Exceeded") != -1)
                {
                    tr.Result = tranlateResultEnum.__limitexceeded__;
                }
                else if (response.IndexOf("\"reason\": \"invalid\"") != -1)
                {
                    tr.Result = tranlateResultEnum.__unknownError__;
                }
                else
                {
                    tr.Result = tranlateResultEnum.__unknownError__;
                    return;
                }
                return;
            }
            catch (System.Threading.ThreadAbortException)
            {
                tr.Result = tranlateResultEnum.__unknownError__;
                ErrorManager.Write("Google translation thread aborted", ErrorType.Info);
            }
            catch (Exception)
            {
                tr.Result = tranlateResultEnum.__unknownError__;
            }
        }
    }
}
