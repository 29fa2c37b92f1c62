/*
 * A named statistic for a file, built from its gross text and word counts.
 */
namespace Telvinia.Data
{
	public class StatisticsFile : StatisticsBrutto
	{
		public StatisticsFile(string name, int texts, int words)
			: base(name, texts, words)
		{
		}
	}
}
