// Talroto replacement, written from the app's calls to the maker's library: disposables made from an action.
using System;
using System.Threading;

namespace Talroto
{
	/// <summary>
	/// Creates <see cref="IDisposable"/> objects.
	/// </summary>
	public static class Disposable
	{
		/// <summary>
		/// An object that runs the action on its first Dispose only.
		/// </summary>
		public static IDisposable Create(Action dispose)
		{
			return new ActionDisposable(dispose ?? throw new ArgumentNullException(nameof(dispose)));
		}

		sealed class ActionDisposable : IDisposable
		{
			Action Action;

			public ActionDisposable(Action action)
			{
				Action = action;
			}

			public void Dispose()
			{
				Interlocked.Exchange(ref Action, null)?.Invoke();
			}
		}
	}
}
