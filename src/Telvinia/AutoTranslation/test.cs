/*
 * Abstract base that builds a tag list from createIETFs on first use and caches it, along with a
 * culture list converted from it, following the same pattern as BaseTranslater.
 */
using System.Collections.Generic;
using Telvinia.Globalization;
namespace Telvinia.AutoTranslation
{
    public abstract class test
    {
        private List<string> _IETFs;
        protected List<string> IETFs
        {
            get { return _IETFs ?? (_IETFs = createIETFs()); }
        }
        public List<Cul> Culs
        {
            get
            {
                return _Culs ?? (_Culs = EXTCul.StringToCul(IETFs));
            }
        }
        private List<Cul> _Culs;

        public abstract List<string> createIETFs();
    }
}
