using System.Collections.Generic;
using System.Data.SqlClient;
using Telvinia.DbFactory;
using Telvinia.TE.DataSource;
using Telvinia.Globalization;
using System.Windows.Forms;
using Telvinia.TE.Forms;
using Telvinia.TE.XML;
using System.Linq;
using TranslationEditor3.Windows;

namespace TranslationEditor3
{
    // this class just carries the symbols I need in Determinations and Gloschange and writeIntoTarget and so on
    public class BulkDelegateCallBacks
    {
        public string SourceCoumnlDisp { get; set; }
        public string SourceCoumnlDisp2 { get; set; }
        public string TargetColumnDisp { get; set; }
        public List<string> ColDisps { get { var r = new List<string> { SourceCoumnlDisp, TargetColumnDisp }; if (SourceCoumnlDisp2 != null) { r.Insert(1, SourceCoumnlDisp2); } return r.ToList(); } }

        public string SourceCoumnlName { get; set; }
        public string SourceCoumnlName2 { get; set; }
        public string TargetColumnName { get; set; }
        public List<string> ColNames { get { var r = new List<string> { SourceCoumnlName, TargetColumnName }; if (SourceCoumnlName2 != null) { r.Insert(1, SourceCoumnlName2); } return r.ToList(); } }
        public string EditStateColname { get; set; }
        public Cul SourceCulture
        {
            get
            {
                return Session.DataSource.EffSrcCul;
            }
        }
        public Cul TargetCulture
        {
            get
            {
                return Session.DataSource.EffTgtCul;
            }
        }

        public DataRowCache<int> Cache { get; set; }
        public SessionData Session { get; set; }
        public GridSpellCheck Spellcheck { get; set; }
        public SpellCheckDataGridView dgv { get; set; }
        public WindowTranslation Win { get; set; }
    }
}
