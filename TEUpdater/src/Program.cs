using System;
using System.Windows.Forms;

namespace TEUpdater
{
	static class Program
	{
		/// <summary>Arguments: install folder, setup address, language.</summary>
		[STAThread]
		static void Main()
		{
			Application.EnableVisualStyles();
			Application.Run(new WindowMain());
		}
	}
}
