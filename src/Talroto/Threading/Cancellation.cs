// Talroto replacement, written from the app's calls to the maker's library: only the latest run of some work goes on.
using System.Threading;

namespace Talroto.Threading
{
	/// <summary>
	/// Helpers for a field that holds the cancellation source of the latest run of some work.
	/// </summary>
	public static class Cancellation
	{
		/// <summary>
		/// Cancels the source in the field, if any, puts a new one in its place and returns the new
		/// one's token, so that only the latest run goes on.
		/// </summary>
		public static CancellationToken Renew(ref CancellationTokenSource cts)
		{
			var renewed = new CancellationTokenSource();
			Interlocked.Exchange(ref cts, renewed)?.Cancel();
			return renewed.Token;
		}

		/// <summary>
		/// Cancels the source in the field, if any, and clears the field.
		/// </summary>
		public static void Reset(ref CancellationTokenSource cts)
		{
			Interlocked.Exchange(ref cts, null)?.Cancel();
		}
	}
}
