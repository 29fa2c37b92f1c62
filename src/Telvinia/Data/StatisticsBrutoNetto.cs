/*
 * Nested count types that can be added together: wordtext holds word and text counts, and each of
 * those is a shownhiddn pair of shown and hidden numbers.
 */
using Telvinia.Globalization;

namespace Telvinia.Data
{
	public class wordtext
	{
		public shownhiddn word = new shownhiddn();
		public shownhiddn text = new shownhiddn();

		public static wordtext operator +(wordtext op1, wordtext op2)
		{
			var sum = new wordtext();
			sum.text = op1.text + op2.text;
			sum.word = op1.word + op2.word;

			return sum;
		}
	}

	public class shownhiddn
	{
		public int shown, hiddn;
		/// <summary>
		/// For example, shown 3 and hiddn 2 give 5.
		/// </summary>
		public int Total { get { return shown + hiddn; } }

		public static shownhiddn operator +(shownhiddn op1, shownhiddn op2)
		{
			var sum = new shownhiddn();
			sum.hiddn = op1.hiddn + op2.hiddn;
			sum.shown = op1.shown + op2.shown;

			return sum;
		}
	}
}
