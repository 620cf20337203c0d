/*
 * Android UI helpers for starting activities, wrapping callbacks and showing dialogs.
 * ActivityStarter hands an argument to a new activity: StartActivity stores it in memory under a
 * fresh ID and puts that ID in the intent extras. The started activity then passes its intent to
 * ConsumeArg to get the argument back. The listener classes wrap .NET Actions as Java callback
 * objects. PopUpDialog builds an AlertDialog whose click or cancel handlers run the button's
 * DoClicked and then complete a TaskCompletionSource, which ShowDialogAsync awaits.
 */
namespace AldeTro.UI
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Threading;
	using Android.App;
	using Android.Content;
	using Android.OS;
	using Android.Runtime;
	using Android.Views;
	using static System.Threading.Tasks.Task;

	public static class ActivityExtensions
	{
		public static void StartActivityViaIntent<TActivity>(this Activity activity)
			where TActivity : Activity
		{
			var intent = new Intent(activity, typeof(TActivity));
			activity.StartActivity(intent);
		}
	}

	public sealed class ActivityStarter<TActivity, TArg> where TActivity : Activity
	{
		/// <summary>
		/// Incremented before use, so the first ID is 1. The value 0 is left free to act as the
		/// missing-extra default in ConsumeArg.
		/// </summary>
		private int ActivityID;

		private readonly Dictionary<int, TArg> Args =
			new Dictionary<int, TArg>();

		public Intent StartActivity(TArg arg)
		{
			return StartActivity(AldeTroApplication.TopLevelActivity, arg);
		}

		public Intent StartActivity(Context context, TArg arg)
		{
			// Only one handover can be pending at a time. A second start before the target has
			// consumed its arg throws.
			if (Args.Count != 0)
			{
				throw new InvalidOperationException("Unclaimed args detected.");
			}

			var activityID = Interlocked.Increment(ref ActivityID);
			Args.Add(activityID, arg);

			var intent = new Intent(context, typeof(TActivity));

			// Android needs NewTask when an activity is started from an application context rather
			// than from an activity.
			if (context is Android.App.Application)
			{
				intent.SetFlags(ActivityFlags.NewTask);
			}

			intent.PutExtra("ActivityID", activityID);
			context.StartActivity(intent);
			return intent;
		}

		public TArg ConsumeArg(Intent intent)
		{
			var activityID = intent.GetIntExtra("ActivityID", 0);

			// A missing extra reads as 0, which never matches a stored ID.
			if (!Args.TryGetValue(activityID, out TArg arg))
			{
				throw new InvalidOperationException("Unable to find arg in the handover collection. It might have already been consumed.");
			}

			// Removal waits until after Task.Yield resumes, so code in the same synchronous pass
			// can still read the arg. After that, later calls throw and the next StartActivity
			// passes the Count check.
			ScheduleArgRemoval(activityID);

			return arg;
		}

		private async void ScheduleArgRemoval(int activityID)
		{
			await Yield();
			Args.Remove(activityID);
		}
	}

	public sealed class CustomCancelListener : Java.Lang.Object, IDialogInterfaceOnCancelListener
	{
		private readonly Action Action;

		public CustomCancelListener(Action action)
		{
			Action = action;
		}

		public void OnCancel(IDialogInterface dialog)
		{
			Action();
		}
	}

	public sealed class MenuItemClickListener : Java.Lang.Object, IMenuItemOnMenuItemClickListener
	{
		private readonly Action Action;

		public MenuItemClickListener(Action action)
		{
			Action = action;
		}

		public bool OnMenuItemClick(IMenuItem item)
		{
			Action();
			// Returning true marks the menu click as handled.
			return true;
		}
	}

	public class PopUpDialog
	{
		private PopUpDialogButtonList __buttons = new PopUpDialogButtonList();

		public PopUpDialog()
		{
			// New dialogs start with a Cancel default, which makes them cancelable.
			DefaultButton = new PopUpDialogButton("Cancel");
		}

		public bool PreferSheetLayout { get; set; }

		public async System.Threading.Tasks.Task<PopUpDialogButton> ShowDialogAsync()
		{
			var awaitable = new System.Threading.Tasks.TaskCompletionSource<PopUpDialogButton>();

			using (var builder = CreateBuilder(awaitable))
			{
				// The dialog is owned by Android once shown; the awaited result comes from a
				// button or list item, or from a cancel, which completes with DefaultButton.
				builder.Show();
				return await awaitable.Task;
			}
		}

		protected virtual AlertDialog.Builder CreateBuilder(System.Threading.Tasks.TaskCompletionSource<PopUpDialogButton> tcs = null)
		{
			if (tcs == null)
			{
				throw new ArgumentNullException(nameof(tcs));
			}

			var builder = new AlertDialog.Builder(AldeTroApplication.TopLevelActivity);

			// Set the title if we have one.
			if (!string.IsNullOrEmpty(Title))
			{
				builder.SetTitle(Title);
			}

			// Set the description if we have one.
			if (!string.IsNullOrEmpty(Text))
			{
				builder.SetMessage(Text);
			}

			// Config cancellation behavior.

			// If we have a default button, we support cancellation.

			if (DefaultButton != null)
			{
				builder.SetCancelable(true);
				var defaultButton = DefaultButton;
				// The handler captures defaultButton, so changing DefaultButton after building
				// does not affect this dialog.
				var cancelHandler = new CustomCancelListener(() =>
				{
					try
					{
						defaultButton.DoClicked();
						tcs.SetResult(defaultButton);
					}
					catch (Exception ex)
					{
						tcs.SetException(ex);
					}
				});
				builder.SetOnCancelListener(cancelHandler);
			}

			// Otherwise, we don't support cancellation.

			else
			{
				builder.SetCancelable(false);
			}

			// AllButtons yields the default first, so with the default Cancel plus OK, Cancel gets
			// index 0 (Negative) and OK gets index 1 (Positive).
			var buttons = AllButtons.ToList();

			// One to three buttons become the dialog's own buttons. Four or more, or
			// PreferSheetLayout, switch to a list of items.
			if (!PreferSheetLayout && buttons.Count <= 3)
			{
				for (var i = 0; i < buttons.Count; i++)
				{
					var button = buttons[i];

					DialogButtonType type = ResolveButtonType(i);

					EventHandler<DialogClickEventArgs> handler =
						(s, e) =>
						{
							try
							{
								button.DoClicked();
								tcs.SetResult(button);
							}
							catch (Exception ex)
							{
								tcs.SetException(ex);
							}
						};

					if (type == DialogButtonType.Negative)
					{
						builder.SetNegativeButton(button.Text, handler);
					}

					if (type == DialogButtonType.Positive)
					{
						builder.SetPositiveButton(button.Text, handler);
					}

					if (type == DialogButtonType.Neutral)
					{
						builder.SetNeutralButton(button.Text, handler);
					}
				}
			}

			else
			{
				// Move the default button to the bottom of the list (if one is selected).

				if (buttons.Remove(DefaultButton))
				{
					buttons.Add(DefaultButton);
				}

				// Otherwise, use the generic sheet with all the buttons.

				var list = buttons.Select(b => b.Text).ToArray();

				// e.Which indexes the reordered list. ElementAtOrDefault returns null when the
				// index is out of range, which completes the task with an error.
				builder.SetItems(list, (s, e) =>
				{
					var button = buttons.ElementAtOrDefault(e.Which);

					if (button != null)
					{
						try
						{
							button.DoClicked();
							tcs.SetResult(button);
						}
						catch (Exception ex)
						{
							tcs.SetException(ex);
						}
					}
					else
					{
						tcs.SetException(new InvalidOperationException("Unable to resolve dialog button."));
					}
				});
			}

			return builder;
		}

		/// <summary>
		/// Only reached with at most three buttons, so indexes 0 to 2 cover every case here.
		/// </summary>
		private static DialogButtonType ResolveButtonType(int buttonIndex)
		{
			switch (buttonIndex)
			{
				case 0: return DialogButtonType.Negative;
				case 1: return DialogButtonType.Positive;
				case 2: return DialogButtonType.Neutral;
				default: throw new InvalidOperationException("Unhandled button index.");
			}
		}

		public PopUpDialogButtonList Buttons
		{
			get { return __buttons; }
			set
			{
				__buttons = value;
				// Replacing the list clears the default, so DefaultButton must be set after
				// Buttons or the dialog is not cancelable.
				DefaultButton = null;
			}
		}

		public string Title { get; set; }
		public string Text { get; set; }
		public PopUpDialogButton DefaultButton { get; set; }

		protected IEnumerable<PopUpDialogButton> AllButtons
		{
			get
			{
				// First yield the default button.
				if (DefaultButton != null)
				{
					yield return DefaultButton;
				}

				// Then yield all the remaining buttons.
				foreach (var button in Buttons)
				{
					yield return button;
				}
			}
		}

		/// <summary>
		/// Fire-and-forget wrapper. Because it is async void, an exception from the awaited task is
		/// raised on the caller's synchronization context instead of being returned.
		/// </summary>
		public async void Show() =>
			await ShowDialogAsync();
	}
}
