// Talroto replacement, written from the app's calls to the maker's library: event handlers that let their target go.
using System;

namespace Talroto
{
	/// <summary>
	/// Event handlers that do not keep their target alive.
	/// </summary>
	public static class WeakEvents
	{
		/// <summary>
		/// Subscribes a handler that holds the target only weakly. Each time the event is raised the
		/// handler is called with the target while it is alive; once it has been collected, the
		/// handler unsubscribes itself.
		/// </summary>
		public static void HookUpWeakHandlerAction<TTarget>(TTarget target, Action<Action> subscribe, Action<Action> unsubscribe, Action<TTarget> handler) where TTarget : class
		{
			var weakTarget = new WeakReference<TTarget>(target);
			Action proxy = null;
			proxy = () =>
			{
				if (weakTarget.TryGetTarget(out var alive))
					handler(alive);
				else
					unsubscribe(proxy);
			};
			subscribe(proxy);
		}
	}
}
