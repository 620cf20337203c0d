// Talroto replacement, written from the app's calls to the maker's library: work run again when it fails.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Talroto.Functional
{
	/// <summary>
	/// Runs work again when it fails.
	/// </summary>
	public static class Retryable
	{
		/// <summary>
		/// The work to run; say when to retry it with <see cref="RetryableAction.OnException"/>, then
		/// run it with <see cref="RetryableAction.Invoke"/>.
		/// </summary>
		public static RetryableAction Retry(Func<Task> action)
		{
			return new RetryableAction(action ?? throw new ArgumentNullException(nameof(action)));
		}
	}

	/// <summary>
	/// Work with its retry policy.
	/// </summary>
	public sealed class RetryableAction
	{
		readonly Func<Task> Action;
		int Retries;
		CancellationToken CancellationToken;

		internal RetryableAction(Func<Task> action)
		{
			Action = action;
		}

		/// <summary>
		/// Runs the work again, up to the given number of times, after it throws; not after a
		/// cancellation, nor once the token is cancelled.
		/// </summary>
		public RetryableAction OnException(int retries, CancellationToken ct)
		{
			Retries = retries;
			CancellationToken = ct;
			return this;
		}

		/// <summary>
		/// Runs the work under the policy. The last failure is thrown when no retry is left.
		/// </summary>
		public async Task Invoke()
		{
			for (int attempt = 0; ; attempt++)
			{
				try
				{
					await Action().ConfigureAwait(false);
					return;
				}
				catch (Exception ex) when (attempt < Retries && !(ex is OperationCanceledException) && !CancellationToken.IsCancellationRequested)
				{
				}
			}
		}
	}
}
