/*
 * Abstract base for one translation service: each subclass supplies its service id, its supported
 * IETF tags and the request itself in DoWork2. The tag list and the Culs3 culture list are built
 * on first access and cached, so createIETFs runs once per instance unless it returns null, in
 * which case it runs again on the next access. DoWork copies the incoming request into Query,
 * answers blank text or unsupported cultures with a result code, and only then hands the copy to
 * DoWork2.
 */
using System.Collections.Generic;
using System.Web;
using Telvinia.Globalization;
namespace Telvinia.AutoTranslation
{
    public abstract class BaseTranslater
    {
        public abstract TranslationServices Service { get; }
        public BaseTranslater(string key)
        {
            ApiKey = key;
        }
        public TranslationRequest Query { get; protected set; }
        public string ApiKey { get; set; }
        public string Name { get { return Service.ToString(); } }
        public abstract List<string> createIETFs();
        private List<string> _IETFs;
        public virtual List<string> IETFs3
        {
            get
            {
                return _IETFs ?? (_IETFs = createIETFs());
            }
        }
        private List<Cul> _Culs;
        public virtual List<Cul> Culs3
        {
            get
            {
                return _Culs ?? (_Culs = EXTCul.StringToCul(IETFs3));
            }
        }
        /// <summary>
        /// Returns the culture itself if it is supported, otherwise its neutral form if that is
        /// supported, otherwise null.
        /// </summary>
        public Cul getEffCul(Cul ci)
        {
            if (Culs3.Contains(ci)) { return ci; }
            ci = ci.getNeutral();
            if (Culs3.Contains(ci)) { return ci; }
            return null;
        }
        public virtual void DoWork(object data)
        {
            // Works on a copy, so the outcome is written to Query and not to the caller's object;
            // data that is not a TranslationRequest becomes null here and the copy constructor
            // throws.
            Query = new TranslationRequest(data as TranslationRequest);
            TranslationRequest tr = Query;
            if (string.IsNullOrEmpty(tr.text) || tr.text.Trim().Length == 0)
            {
                tr.Result = tranlateResultEnum.__noText__;
                return;
            }
            if (!TranslationPossible(tr))
            {
                tr.Result = tranlateResultEnum.__cultureUnavailable__;
                return;
            }
            DoWork2(tr);
        }
        public abstract void DoWork2(TranslationRequest tr);
        public virtual bool TranslationPossible(Cul sourceculhome, Cul targetculhome)
        {
            var Culs = Culs3;
            if (Culs3 == null) { return false; }
            // A pair is possible only when each culture, or its neutral form, appears in the
            // supported list.
            return (Culs.Contains(sourceculhome) || Culs.Contains(sourceculhome.getNeutral())) && (Culs.Contains(targetculhome) || Culs.Contains(targetculhome.getNeutral()));
        }
        public virtual bool TranslationPossible(TranslationRequest req)
        {
            return TranslationPossible(req.srcCul, req.tgtCul);
        }
        /// <summary>
        /// A specific culture is reduced to its parent's name, so the service always receives a
        /// neutral culture name.
        /// </summary>
        public string CultureToLanguage(Cul culture)
        {
            if (culture.IsNeutralCulture)
            {
                return culture.Name;
            }
            else
            {
                return culture.Parent.Name;
            }
        }
    }
}
