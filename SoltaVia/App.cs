using System;
using System.Windows;
using Demo_DataBase;

namespace SoltaVia
{
	/// <summary>Opens AddUpWindow for a new person, or for the stored person whose document is the argument.</summary>
	public class App : Application
	{
		[STAThread]
		public static void Main(string[] args)
		{
			new App().Run(args.Length > 0 ? new AddUpWindow(new Person { Document = args[0] }) : new AddUpWindow());
		}
	}
}
