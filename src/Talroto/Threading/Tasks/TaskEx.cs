// Talroto replacement, written from the app's calls to the maker's library: helpers for tasks.
using System.Threading;
using System.Threading.Tasks;

namespace Talroto.Threading.Tasks
{
	/// <summary>
	/// Helpers for tasks.
	/// </summary>
	public static class TaskEx
	{
		/// <summary>
		/// Lets the task run on unwatched, as an async void method would: a failure is raised on
		/// the synchronisation context that was current when this was called.
		/// </summary>
		public static async void AsVoid(this Task task)
		{
			await task;
		}

		/// <summary>
		/// A task that completes when the given one does and never fails; its result is true when
		/// the given task ran to completion. Read the task's Exception afterwards for its failure.
		/// </summary>
		public static Task<bool> RanToCompletion(this Task task)
		{
			return task.ContinueWith(t => t.Status == TaskStatus.RanToCompletion, CancellationToken.None, TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);
		}
	}
}
