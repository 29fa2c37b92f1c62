/*
 * Builds a translation statistics report. A header block of eleven lines comes first, followed by
 * one StatsBruttoFormatter block per entry in data.FileStats. The header holds the name with the
 * current date and time, a dash rule, seven localized totals, an empty line and the imported-files
 * heading. Each property rebuilds its text on every read, so the timestamp and any changed
 * statistics are picked up when format is called again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telvinia.Data;
using Telvinia.Globalization;

namespace Telvinia.TE.DataSource
{
    public class StatsNettoFormatter
    {
        Cul outputCul;
        StatisticsNetto data;

        /// <summary>
        /// Initialisation.
        /// </summary>
        public StatsNettoFormatter(Cul ci, StatisticsNetto stats)
        {
            this.data = stats;
            this.outputCul = ci;
        }

        /// <summary>
        /// Breite der Trennlinie
        /// </summary>
        public int Width
        {
            get
            {
                // The dash rule is as wide as the rendered gross line total; a 24-character line
                // gives 24 dashes.
                return LineTextTotalBrutto.Length;
            }
        }

        public string minusses
        {
            get   
            {
                // Each read recomputes Width and so reformats LineTextTotalBrutto.
                return new String('-',Width);
            } 
        }

        /// <summary>
        /// Ausgabe der formatierten Kopfzeilentexte für den Übersetzungsreport.
        /// </summary>
        /// <returns>Formatierter Kopfzeilentext.</returns>
        public string[] format()
        {
            List<String> buf = new List<string>();

            // The header comes first, then the file blocks in FileStats order, so one call yields
            // 11 + 4 × files lines; two files give 19.
            buf.AddRange(linesNetto);

            foreach (StatisticsFile _data in data.FileStats)
            {
                // The report culture is handed to each file block.
                buf.AddRange((new StatsBruttoFormatter(_data, this.outputCul)).format());
            }

            return buf.ToArray(); ;
        }


        public string LineHeaderIni
        {
            get
            {
                // "G" is the general date with long time pattern, rendered in the report culture
                // through ExtDateTime.
                return 
                    String.Format("{0}, {1}",
                    data.Name, 
                    ExtDateTime.ToString(DateTime.Now, "G", this.outputCul));
            }
        }

        public string LineTextTotalBrutto
        {
            get
            {
               return 
                String.Format(LanguageTexts.DefaultTexts.GetText("info.StatisticTotalLinesBrutto"),
                               data.TextBrutto);
            }
        }

        public string LineTextTotalNetto
        {
            get
            {
                return
                    String.Format(LanguageTexts.DefaultTexts.GetText("info.StatisticTotalLinesNetto"),
                                  data.TextNetto);
            }
        }

        public string LineTextTotalKompr
        {
            get
            {
                // The compression and translated shares come from the p-prefixed fields of the
                // statistics and are filled into their templates unchanged.
                return
                    String.Format(LanguageTexts.DefaultTexts.GetText("info.StatisticCompressLines"),
                                  data.pTextKompr);
            }
        }

        public string LineWordTotalBrutto
        {
            get
            {
                return
                    String.Format(LanguageTexts.DefaultTexts.GetText("info.StatisticTotalWordsBrutto"),
                                  data.WordBrutto);
            }
        }

        public string LineWordTotalNetto
        {
            get
            {
                return 
                    String.Format(LanguageTexts.DefaultTexts.GetText("info.StatisticTotalWordsNetto"),
                                  data.WordNetto);
            }
        }

        public string LineWordTotalKompr
        {
            get
            {
                return 
                    String.Format(LanguageTexts.DefaultTexts.GetText("info.StatisticCompressWords"),
                                  data.pWordKompr);
            }
        }

        public string LineWordTotalTransl
        {
            get
            {
                return 
                    String.Format(LanguageTexts.DefaultTexts.GetText("info.StatisticAlreadyTranslatedWords"),
                                  data.pWordTransl);
            }
        }

        public string LineHeaderFiles
        {
            get
            {
                // The template gets no arguments, but String.Format still parses it, so unescaped
                // braces in it would throw FormatException.
                return 
                    String.Format(LanguageTexts.DefaultTexts.GetText("info.StatisticImportedFiles"),
                                  new object[0]);
            }
        }


        public string[] linesNetto
        {
            get
            {
                // This order defines the report header, and Width depends on the third entry.
                return
                    new string[]{
                                    LineHeaderIni,
                                    minusses,
                                    LineTextTotalBrutto,
                                    LineTextTotalNetto,
                                    LineTextTotalKompr,
                                    LineWordTotalBrutto,
                                    LineWordTotalNetto,
                                    LineWordTotalKompr,
                                    LineWordTotalTransl,
                                    String.Empty,
                                    LineHeaderFiles
                                };
            }
        }
    }
}
