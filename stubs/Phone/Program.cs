// The Phone: a console program that plays the Android device for the app (see README).
using System;
using System.IO;

namespace AldeTro.Phone
{
	public static class Program
	{
		/// <summary>
		/// Starts the app with the data folder from --data (default .data/phone), prints the
		/// screen, then runs the commands read from standard input one line at a time. What the
		/// app writes to the console goes to logcat.txt in the data folder, as on a device.
		/// </summary>
		public static int Main(string[] args)
		{
			var data = Path.Combine(".data", "phone");
			var driver = new PhoneDriver();
			for (var i = 0; i < args.Length; i++)
			{
				if (args[i] == "--data" && i + 1 < args.Length)
					data = args[++i];
				else if (args[i] == "--settle" && i + 1 < args.Length)
					driver.SettleTimeout = TimeSpan.FromSeconds(double.Parse(args[++i], System.Globalization.CultureInfo.InvariantCulture));
				else
				{
					Console.Error.WriteLine("Usage: Phone [--data DIR] [--settle SECONDS] < commands");
					return 2;
				}
			}
			var screen = Console.Out;
			Directory.CreateDirectory(data);
			var log = new StreamWriter(Path.Combine(data, "logcat.txt"), true) { AutoFlush = true };
			Console.SetOut(TextWriter.Synchronized(log));
			Console.SetError(Console.Out);
			driver.Start(data);
			screen.Write(driver.Show());
			string line;
			while ((line = Console.ReadLine()) != null)
			{
				var command = line.Trim();
				if (command == "quit")
					break;
				if (command.Length == 0 || command.StartsWith("#"))
					continue;
				screen.WriteLine();
				screen.WriteLine("> " + command);
				screen.Write(driver.Execute(command));
			}
			return 0;
		}
	}
}
