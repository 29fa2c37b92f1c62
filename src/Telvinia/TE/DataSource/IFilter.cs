using System.Collections.Generic;
using System.Data;
using Telvinia.Data.RalroRix;
using Telvinia.TE.Components;

namespace Telvinia.TE.DataSource
{
    /// <summary>
    /// Abstrakte Oberklasse.
    /// Wendet angegebene Filterfunktion auf Zeilen an und gibt das gefilterte Ergebnis zurück.
    /// </summary>
    public abstract class IFilter : IWorker
    {
        public abstract bool lineDelegate( DataRow row );

        /// <summary>
        /// Filtert die gegebenen Zeilen.
        /// </summary>
        /// <param name="rowstofilter">Zuvor gefilterte Datensätze oder vollwertige Datasource</param>
        /// <returns></returns>
        public virtual List<DataRow> ApplyFilter( List<DataRow> rowstofilter )
        {
            List<DataRow> newfiltered = new List<DataRow>();

            int totalreq = rowstofilter.Count;
            int currentreq = 0;

            foreach ( DataRow row in rowstofilter )
            {
                ReportProgress( ( currentreq += 1 ) * 100 / totalreq );

                if (CancellationPending) { return null; }

                if ( lineDelegate( row ) )
                {
                    newfiltered.Add( row ); // Positive, die neu zu filternde Zeile kommt in Result set
                }
            }

            return newfiltered;
        }
    }

    /// <summary>
    /// Prüft ob ein String nur aus Zeichen besteht, welche in einer Codepage enthalten sind.
    /// </summary>
    public class FilterCodepage : IFilter
    {
        private bool invert;
        private string targetColName;
        private Dictionary<char, bool> chars;

        /// <summary>
        /// Klasse zur vorzeichenbehafteten Prüfung eines DataRow-Textes auf Inhalt von Zeichen.
        /// </summary>
        /// <param name="chars">Liste der Zeichen deren Präsenz im Targetstring geprüft werden soll </param>
        /// <param name="targetColName">Spaltenname des Strings der geprüft werden soll.</param>
        /// <param name="invert">Ergebnis der Prüfung invertieren? Wenn nein werden nur Strings geliefert, die Zeichen außerhalb der gegebenen Codepage enthalten.</param>
        public FilterCodepage( Dictionary<char, bool> chars, string targetColName, bool invert )
        {
            this.chars = chars;
            this.targetColName = targetColName;
            this.invert = invert;
        }

        /// <summary>
        /// Prüft, ob der Text Zeichen enthält, die nicht in der Zeichenliste stehen.
        /// </summary>
        /// <param name="row">Datensatz eines DataSource DataTable.</param>
        /// <returns>Ohne Invertierung true, wenn der Text Zeichen außerhalb der Codepage enthält.</returns>
        public override bool lineDelegate( DataRow row )
        {
            string test = row[targetColName] as string;
            TextParserBase parser = TextParserFactory.GetParser( "" );
            string cleared = parser.ParseData( test ).GetText();

            foreach ( char test_char in cleared )
            {
                if ( !chars.ContainsKey( test_char ) )
                {
                    return !invert;
                }
            }

            return invert;
        }
    }
}
