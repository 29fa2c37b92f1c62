/*
 * Translates through the Microsoft Translator V1 HTTP service and gives the base a null key.
 * createIETFs downloads the supported languages as one entry per line and returns null on any
 * exception. DoWork2 first checks Culs3 and reports a missing language list when it is null or
 * empty. Otherwise the text is HTML-encoded, POSTed as UTF-8 plain text with from and to taken
 * from CultureToLanguage, and the whole response body is HTML-decoded and stored as the
 * translation.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Web;
using Telvinia.Diagnostics;
using Telvinia.Globalization;
namespace Telvinia.AutoTranslation
{
    public class MicrosoftTranslater : BaseTranslater
    {
        public override TranslationServices Service { get { return TranslationServices.Microsoft; } }
        public MicrosoftTranslater()
            : base(null)
        {

        }
        public override void DoWork2(TranslationRequest tr)
        {
            // Reading Culs3 here triggers the language download on first use.
            if (Culs3 == null || Culs3.Count == 0)
            {
                tr.Result = tranlateResultEnum.__langListMissing__;
                return;
            }
            try
            {
                string url = TranslationServiceAddresses.Microsoft + "/V1/Http.svc/Translate?appId=YOUR_APP_ID&from=" + CultureToLanguage(tr.srcCul) + "&to=" + CultureToLanguage(tr.tgtCul);
                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(url);
                webRequest.Method = "POST";
                webRequest.ContentType = "text/plain";
                var srct = HttpUtility.HtmlEncode(tr.text);
                Byte[] postBytes = Encoding.UTF8.GetBytes(srct);
                // ContentLength is the UTF-8 byte count and not the character count, so text with
                // non-ASCII characters still matches the body written below.
                webRequest.ContentLength = postBytes.Length;
                using (var requestStream = webRequest.GetRequestStream())
                {
                    requestStream.Write(postBytes, 0, postBytes.Length);
                }
                var response = webRequest.GetResponse();
                string translatedText;
                using (var ss = response.GetResponseStream())
                {
                    using (var reader = new StreamReader(ss))
                    {
                        translatedText = reader.ReadToEnd();
                    }
                }
                string decoded = HttpUtility.HtmlDecode(translatedText);
                tr.Result = decoded;
                return;
            }
            catch (System.Threading.ThreadAbortException)
            {
                tr.Result = tranlateResultEnum.__unknownError__;
                ErrorManager.Write("Microsoft translation aborted", ErrorType.Info);
            }
            catch (Exception)
            {
                tr.Result = tranlateResultEnum.__unknownError__;
            }
        }
        public override List<string> createIETFs()
        {
            try
            {
                var a = new List<string>();
                string url = TranslationServiceAddresses.MicrosoftLanguages + "/V1/Http.svc/GetLanguages?appId=YOUR_APP_ID";
                WebRequest request = WebRequest.Create(url);
                WebResponse response = request.GetResponse();
                using (StreamReader read = new StreamReader(response.GetResponseStream()))
                {
                    // Each line of the response becomes one list entry, including blank lines.
                    while (!read.EndOfStream)
                    {
                        a.Add(read.ReadLine());
                    }
                }
                return a;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
