/*
 * Extends BackgroundWorker with a text description and a stored default argument, which Run passes
 * to the work when it is given none.
 */
using System.ComponentModel;

namespace Telvinia.TE.Forms
{
	public class BgWorker: BackgroundWorker
	{
		private object m_args;
		private string m_description = "";

		public BgWorker(string description)
		{
			m_description = description;
		}

		public string Description
		{
			get { return m_description; }
			set { m_description = value; }
		}

		public object Argument
		{
			get { return m_args; }
			set { m_args = value; }
		}

		public void Run()
		{
			Run(null);
		}

		public void Run(object argument)
		{
			// A non-null argument wins over the stored Argument; with neither, the worker starts
			// without one.
			if (argument != null)
				RunWorkerAsync(argument);
			else
				if (m_args != null)
					RunWorkerAsync(m_args);
				else
					RunWorkerAsync();
		}

	}
}
