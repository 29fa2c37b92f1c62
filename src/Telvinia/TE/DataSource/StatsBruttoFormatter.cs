/*
 * Formats one file's gross statistics as four report lines: an empty line, the file name in square
 * brackets, then its line and word counts filled into localized templates from LanguageTexts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telvinia.Globalization;
using Telvinia.Data;

namespace Telvinia.TE.DataSource
{
	public class StatsBruttoFormatter
	{
		Cul outputCul;
		StatisticsBrutto fs;

		public string LineWordFileBrutto
		{
			get
			{
				return
					String.Format(LanguageTexts.DefaultTexts.GetText("info.StatisticSourcefileWords"),
									fs.WordBrutto);
			}
		}

		public string LineTextFileBrutto
		{
			get
			{
				return
					String.Format(LanguageTexts.DefaultTexts.GetText("info.StatisticSourcefileLines"),
								  fs.TextBrutto);
			}
		}

		public string Fileheader
		{
			get
			{
				return "[" + fs.Name + "]";
			}
		}


		public StatsBruttoFormatter(StatisticsBrutto fs, Cul ci)
		{
			this.fs = fs;
			this.outputCul = ci;
		}


		public string[] format()
		{
			return linesBrutto.ToArray();
		}

		public string[] linesBrutto
		{
			get
			{
				// The leading empty string separates consecutive file blocks when
				// StatsNettoFormatter appends them.
				return
					new List<String>() { String.Empty, Fileheader,
									LineTextFileBrutto,
									LineWordFileBrutto
								   }.ToArray();
			}
		}

	}
}
