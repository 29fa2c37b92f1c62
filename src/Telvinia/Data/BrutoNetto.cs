/*
 * Adds gross and net word/text counts as pairs: the + operator combines two instances field by
 * field and returns a new object, leaving both operands unchanged.
 */
using Telvinia.Globalization;

namespace Telvinia.Data
{
	public class brutonetto
	{
		public wordtext bruto = new wordtext();
		public wordtext netto = new wordtext();

		public static brutonetto operator +(brutonetto op1, brutonetto op2)
		{
			var sum = new brutonetto();
			// Uses the wordtext + operator, so the shown and hidden counts of words and texts are
			// summed separately.
			sum.bruto = op1.bruto + op2.bruto;
			sum.netto = op1.netto + op2.netto;

			return sum;
		}
	}
}
