// The phone stand-in's console: starts the app (Screen.Start on BRIDGEAPP_DATA), prints the screen
// after every change and the toasts / opened addresses as they come, and reads input lines:
// N (tap / toggle / open item N), N text (type or choose), "N " (type the empty text), hold N
// (long press), back, scan CODE, quit. End of input quits.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Phone
{
	public static class Program
	{
		private const string Help = "? N | N text | \"N \" (empty text) | hold N | back | scan CODE | quit";

		public static int Main(string[] args)
		{
			Screen screen;
			try
			{
				screen = Screen.Start();
			}
			catch (Exception e)
			{
				Console.WriteLine("The app stopped: " + (e.InnerException ?? e));
				return 1;
			}
			foreach (var line in screen.TakeLines())
				Console.WriteLine(line);
			screen.LineAdded += line => Console.WriteLine(line);

			var input = new BlockingCollection<string>();
			new Thread(() =>
			{
				string line;
				while ((line = Console.ReadLine()) != null)
					input.Add(line);
				input.CompleteAdding();
			}) { IsBackground = true }.Start();

			string shown = null;
			long seen = -1;
			while (true)
			{
				if (!screen.Looper.IsAlive)
					break;
				if (screen.Looper.Executed != seen)
				{
					try
					{
						screen.Settle();
						seen = screen.Looper.Executed;
						var text = screen.Text();
						if (text != shown)
							Console.Write(shown = text);
						screen.Settle();
					}
					catch (InvalidOperationException)
					{
						if (!screen.Looper.IsAlive)
							break;
						throw;
					}
				}
				if (screen.Looper.Executed != seen)
					continue;
				string command;
				if (!input.TryTake(out command, 100))
				{
					if (input.IsCompleted)
						break;
					continue;
				}
				if (!Run(screen, command))
					break;
				seen = -1;
			}

			if (screen.Looper.Crash != null)
			{
				Console.WriteLine("The app stopped: " + screen.Looper.Crash);
				return 1;
			}
			screen.Quit();
			Console.WriteLine("(the app is closed)");
			return 0;
		}

		/// <summary>Runs one input line; false for quit.</summary>
		private static bool Run(Screen screen, string line)
		{
			var command = line.Trim();
			var parts = command.Split(new[] { ' ' }, 2);
			int number;
			try
			{
				if (command == "quit")
					return false;
				if (command == "back")
					screen.Back();
				else if (parts[0] == "scan" && parts.Length == 2)
					screen.Scan(parts[1]);
				else if (parts[0] == "hold" && parts.Length == 2 && int.TryParse(parts[1], out number))
					screen.Hold(number);
				else if (int.TryParse(parts[0], out number))
				{
					if (parts.Length == 1 && !line.EndsWith(" "))
						screen.Tap(number);
					else
						screen.Type(number, parts.Length == 2 ? parts[1] : "");
				}
				else
					Console.WriteLine(Help);
			}
			catch (Exception e) when (screen.Looper.IsAlive)
			{
				Console.WriteLine("! " + e.Message);
			}
			catch (Exception)
			{
			}
			return true;
		}
	}
}
