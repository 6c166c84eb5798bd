using System;
using System.Windows;

namespace SoltaVia
{
	/// <summary>Opens AddUpWindow for a new person.</summary>
	public class App : Application
	{
		[STAThread]
		public static void Main()
		{
			new App().Run(new AddUpWindow());
		}
	}
}
