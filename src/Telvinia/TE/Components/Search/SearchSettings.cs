/*
 * Carries the options for one search or replace run: the texts, the direction, an optional grid
 * column and the search kind. SearchExtraSettings adds the whole-word, whole-cell and match-case
 * flags, alongside the collapsed and invert flags. All of them are plain settable values.
 */
using System.Windows.Forms;


namespace Telvinia.TE.Components.Search
{
	// Liefert die Parameter für einen Suchlauf
    public class Searchsettings
    {
        /// <summary>
        /// The explicit values fix the enum's integer mapping; Regex, for example, is 1.
        /// </summary>
        public enum SearchTypEnum : int
        {
            Plain = 0,
            Regex = 1,
            Wildcard = 2,
            codepage = 3
        }

        public string CurrentSearchText { get; set; }
        public string CurrentReplaceText { get; set; }
        public bool SearchDown { get; set; }
        public DataGridViewColumn Column { get; set;}
        public SearchTypEnum SearchType { get; set; }
		public SearchExtraSettings Options {get; set;}
		public bool Collapsed {get; set;}
		public bool Invert {get; set;}

		public Searchsettings () {
		}
    }

	
	public class SearchExtraSettings {
		public bool wholeWord;
		public bool wholeCell;
		public bool matchCase;

		public SearchExtraSettings () {
		}
	}
}
