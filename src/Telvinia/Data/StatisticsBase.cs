/*
 * Base types for named statistics that record their creation time; StatisticsBrutto adds gross
 * text and word counts.
 */
using System;
using Telvinia.Globalization;

namespace Telvinia.Data
{
	public abstract class StatisticsBase
	{
		public virtual string Name { get; protected internal set; }
		public virtual DateTime dt { get; protected internal set; }

		protected internal int floatToPercentDelta(float f)
		{ return (int)Math.Round(100 * f); }

		/// <summary>
		/// The culture argument is not used; dt records the local time when the object is created.
		/// </summary>
		public StatisticsBase(string name, Cul ci)
		{
			dt = DateTime.Now;
			Name = name;
		}
	}

	public abstract class StatisticsBrutto : StatisticsBase
	{
		public virtual int TextBrutto { get; protected internal set; }
		public virtual int WordBrutto { get; protected internal set; }

		public StatisticsBrutto(string name, int texts, int words)
			: base(name, null)
		{
			TextBrutto = texts;
			WordBrutto = words;
		}
	}
}
