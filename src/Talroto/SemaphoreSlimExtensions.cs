// Talroto replacement, written from the app's calls to the maker's library: a semaphore held until disposed.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Talroto
{
	/// <summary>
	/// Helpers for <see cref="SemaphoreSlim"/>.
	/// </summary>
	public static class SemaphoreSlimExtensions
	{
		/// <summary>
		/// Waits for the semaphore and returns an object that releases it when disposed.
		/// </summary>
		public static async Task<IDisposable> LockAsync(this SemaphoreSlim semaphore, CancellationToken ct)
		{
			await semaphore.WaitAsync(ct).ConfigureAwait(false);
			return Disposable.Create(() => semaphore.Release());
		}
	}
}
