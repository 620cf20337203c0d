// Stand-in for Android: the main (UI) thread and its looper, with the SynchronizationContext that await returns to.
using System;
using System.Collections.Generic;
using System.Threading;

namespace AndroidHost
{
	/// <summary>
	/// The app's one UI thread: runs posted work in order, delayed work when due, and catches
	/// what the app throws there as a crash.
	/// </summary>
	public static class MainThread
	{
		sealed class Item
		{
			public DateTime Due;
			public Action Action;
		}

		static readonly object Gate = new object();
		static readonly List<Item> Queue = new List<Item>();
		static readonly List<Exception> CrashList = new List<Exception>();
		static Thread Thread;
		static bool Running;

		/// <summary>
		/// The context installed on the UI thread.
		/// </summary>
		public static SynchronizationContext Context { get; } = new UiSynchronizationContext();

		/// <summary>
		/// True on the UI thread.
		/// </summary>
		public static bool IsCurrent => Thread.CurrentThread == Thread;

		/// <summary>
		/// When the UI thread last finished a piece of work.
		/// </summary>
		public static DateTime LastWorkAt { get; private set; } = DateTime.UtcNow;

		/// <summary>
		/// True while work is running or due now.
		/// </summary>
		public static bool IsBusy
		{
			get
			{
				lock (Gate)
				{
					return Executing || NextDueIn() <= TimeSpan.Zero;
				}
			}
		}

		static bool Executing;

		/// <summary>
		/// Time until the next delayed item is due, or TimeSpan.MaxValue when none is queued.
		/// </summary>
		public static TimeSpan NextDue
		{
			get
			{
				lock (Gate)
				{
					return NextDueIn();
				}
			}
		}

		static TimeSpan NextDueIn()
		{
			if (Queue.Count == 0)
				return TimeSpan.MaxValue;
			var due = Queue[0].Due - DateTime.UtcNow;
			return due < TimeSpan.Zero ? TimeSpan.Zero : due;
		}

		/// <summary>
		/// Starts the loop thread once.
		/// </summary>
		public static void Start()
		{
			lock (Gate)
			{
				if (Running)
					return;
				Running = true;
				Thread = new Thread(Loop) { IsBackground = true, Name = "main" };
				Thread.Start();
			}
		}

		/// <summary>
		/// Queues work to run on the UI thread after what is already queued.
		/// </summary>
		public static void Post(Action action) => PostDelayed(action, TimeSpan.Zero);

		/// <summary>
		/// Queues work to run once the delay has passed.
		/// </summary>
		public static void PostDelayed(Action action, TimeSpan delay)
		{
			lock (Gate)
			{
				var item = new Item { Due = DateTime.UtcNow + delay, Action = action };
				var i = Queue.Count;
				while (i > 0 && Queue[i - 1].Due > item.Due)
					i--;
				Queue.Insert(i, item);
				Monitor.PulseAll(Gate);
			}
		}

		/// <summary>
		/// Runs the function on the UI thread and returns its result; inline when already there.
		/// What it throws is thrown to the caller.
		/// </summary>
		public static T Invoke<T>(Func<T> func)
		{
			if (IsCurrent)
				return func();
			T result = default(T);
			Exception error = null;
			using (var done = new ManualResetEventSlim())
			{
				Post(() =>
				{
					try
					{
						result = func();
					}
					catch (Exception ex)
					{
						error = ex;
					}
					finally
					{
						done.Set();
					}
				});
				done.Wait();
			}
			if (error != null)
				System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
			return result;
		}

		/// <summary>
		/// Runs the action on the UI thread and waits for it.
		/// </summary>
		public static void Invoke(Action action) => Invoke<object>(() => { action(); return null; });

		/// <summary>
		/// Takes the exceptions the app let escape on the UI thread since the last call.
		/// </summary>
		public static List<Exception> TakeCrashes()
		{
			lock (Gate)
			{
				var list = new List<Exception>(CrashList);
				CrashList.Clear();
				return list;
			}
		}

		static void Loop()
		{
			SynchronizationContext.SetSynchronizationContext(Context);
			while (true)
			{
				Item item;
				lock (Gate)
				{
					while (true)
					{
						var wait = NextDueIn();
						if (wait == TimeSpan.Zero)
							break;
						Monitor.Wait(Gate, wait == TimeSpan.MaxValue ? Timeout.Infinite : (int)Math.Min(wait.TotalMilliseconds + 1, int.MaxValue));
					}
					item = Queue[0];
					Queue.RemoveAt(0);
					Executing = true;
				}
				try
				{
					item.Action();
				}
				catch (Exception ex)
				{
					lock (Gate)
						CrashList.Add(ex);
				}
				finally
				{
					lock (Gate)
					{
						Executing = false;
						LastWorkAt = DateTime.UtcNow;
					}
					SynchronizationContext.SetSynchronizationContext(Context);
				}
			}
		}

		sealed class UiSynchronizationContext : SynchronizationContext
		{
			public override void Post(SendOrPostCallback d, object state) => MainThread.Post(() => d(state));

			public override void Send(SendOrPostCallback d, object state) => Invoke(() => d(state));

			public override SynchronizationContext CreateCopy() => this;
		}
	}
}
