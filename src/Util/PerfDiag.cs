using System.Collections.Generic;
using System.Diagnostics;

namespace AldeTro.Util
{
	/// <summary>
	/// Allows developers to get a quick idea of how long a section of code takes to execute.
	/// </summary>
	public class PerfDiag
	{
		/// <summary>
		/// Every method is Conditional("DEBUG"), so calls vanish from release builds, argument
		/// evaluation included.
		/// </summary>
		private readonly Stopwatch _mainStopwatch = new Stopwatch();
		private readonly Dictionary<string, Stopwatch> _stopwatches = new Dictionary<string, Stopwatch>();

		/// <summary>
		/// Starts the main stopwatch.
		/// </summary>
		[Conditional("DEBUG")]
		public void Start()
		{
			_mainStopwatch.Restart();
		}

		/// <summary>
		/// Stops the main stopwatch if it is running.
		/// </summary>
		[Conditional("DEBUG")]
		public void Stop(string message)
		{
			if (!_mainStopwatch.IsRunning)
			{
				return;
			}

			// The message is not used; elapsed time is kept only in the stopwatch.
			_mainStopwatch.Stop();
		}

		/// <summary>
		/// Starts or restarts the named stopwatch.
		/// </summary>
		[Conditional("DEBUG")]
		public void Start(string name)
		{
			Stopwatch existingStopwatch;
			// Reusing a name restarts its stopwatch and drops the earlier elapsed time.
			if (_stopwatches.TryGetValue(name, out existingStopwatch))
			{
				existingStopwatch.Restart();
				return;
			}

			existingStopwatch = Stopwatch.StartNew();
			_stopwatches.Add(name, existingStopwatch);
		}

		/// <summary>
		/// Stops the named stopwatch if it is running.
		/// </summary>
		/// <param name="name">The name of the operation to stop.</param>
		[Conditional("DEBUG")]
		public void Stop(string name, string message)
		{
			Stopwatch existingStopwatch;
			if (!_stopwatches.TryGetValue(name, out existingStopwatch) || !existingStopwatch.IsRunning)
			{
				return;
			}

			existingStopwatch.Stop();
		}
	}
}
