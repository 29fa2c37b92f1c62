/*
 * Holds the columns, cultures, cache, session, spell check, grid and window that a bulk operation
 * or filter reads.
 */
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
        public string SourceColumnDisp { get; set; }
        public string SourceColumnDisp2 { get; set; }
        public string TargetColumnDisp { get; set; }
        /// <summary>
        /// Returns a new list on every read: [source, target], or [source, second source, target]
        /// when SourceColumnDisp2 is set. Changes to the returned list do not affect these
        /// properties.
        /// </summary>
        public List<string> ColDisps { get { var r = new List<string> { SourceColumnDisp, TargetColumnDisp }; if (SourceColumnDisp2 != null) { r.Insert(1, SourceColumnDisp2); } return r.ToList(); } }

        public string SourceColumnName { get; set; }
        public string SourceColumnName2 { get; set; }
        public string TargetColumnName { get; set; }
        /// <summary>
        /// Built the same way as ColDisps: the second source column goes between source and target
        /// only when it is not null.
        /// </summary>
        public List<string> ColNames { get { var r = new List<string> { SourceColumnName, TargetColumnName }; if (SourceColumnName2 != null) { r.Insert(1, SourceColumnName2); } return r.ToList(); } }
        public string EditStateColname { get; set; }
        public Cul SourceCulture
        {
            // Read from the session's data source on every access, so Session must be set before
            // this is read.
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
