// Stand-in for Android (Mono.Android's Android.App dialogs): windows over an activity that the Phone shows and answers.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Views;
using Android.Widget;
using AndroidHost;

namespace Android.App
{
	/// <summary>
	/// A window over an activity. Show puts it on the screen, Dismiss takes it off, Cancel also
	/// tells the cancel listeners.
	/// </summary>
	public class Dialog : Java.Lang.Object, IDialogInterface
	{
		internal string TitleText;
		internal bool Cancelable = true;
		internal bool Showing;
		internal IDialogInterfaceOnCancelListener CancelListener;
		bool BackTracking;

		public Dialog(Context context)
		{
			Context = context;
		}

		/// <summary>
		/// The context the dialog was made with.
		/// </summary>
		public Context Context { get; }

		public event EventHandler CancelEvent;

		/// <summary>
		/// Puts the dialog on the screen; an activity that is gone cannot hold one.
		/// </summary>
		public virtual void Show()
		{
			var owner = Context?.OwnerActivity;
			if (owner == null || owner.State == Activity.LifeState.Destroyed)
				throw new InvalidOperationException("Unable to add window -- token null is not valid; is your activity running?");
			if (Showing)
				return;
			Showing = true;
			Screen.AddDialog(this);
		}

		public virtual void Dismiss()
		{
			if (!Showing)
				return;
			Showing = false;
			Screen.RemoveDialog(this);
		}

		/// <summary>
		/// Tells the cancel handlers, then dismisses.
		/// </summary>
		public virtual void Cancel()
		{
			CancelEvent?.Invoke(this, EventArgs.Empty);
			CancelListener?.OnCancel(this);
			Dismiss();
		}

		public virtual void SetTitle(string title)
		{
			TitleText = title;
		}

		public void SetCancelable(bool flag)
		{
			Cancelable = flag;
		}

		/// <summary>
		/// Back is taken here and cancels the dialog when it is let up, if the dialog is cancelable.
		/// </summary>
		public virtual bool OnKeyDown(Keycode keyCode, KeyEvent e)
		{
			if (keyCode == Keycode.Back)
			{
				BackTracking = true;
				return true;
			}
			return false;
		}

		/// <summary>
		/// The Back button as the host sends it: down, then up.
		/// </summary>
		internal void PressBack()
		{
			BackTracking = false;
			OnKeyDown(Keycode.Back, new KeyEvent());
			if (BackTracking && Cancelable)
				Cancel();
			BackTracking = false;
		}
	}

	/// <summary>
	/// One button of an alert dialog.
	/// </summary>
	internal sealed class DialogButton
	{
		public int Which;
		public string Text;
		public EventHandler<DialogClickEventArgs> Handler;
	}

	/// <summary>
	/// A dialog with a title, message, up to three buttons, a list of items or a view.
	/// </summary>
	public class AlertDialog : Dialog
	{
		internal string MessageText;
		internal View CustomView;
		internal readonly List<DialogButton> Buttons = new List<DialogButton>();
		internal string[] Items;
		internal bool[] CheckedItems;
		internal int CheckedItem = -1;
		internal bool SingleChoice;
		internal EventHandler<DialogClickEventArgs> ItemHandler;
		internal EventHandler<DialogMultiChoiceClickEventArgs> MultiChoiceHandler;

		protected AlertDialog(Context context) : base(context)
		{
		}

		public void SetMessage(string message)
		{
			MessageText = message;
		}

		public void SetIcon(int resId)
		{
		}

		/// <summary>
		/// Sets the positive button.
		/// </summary>
		public void SetButton(string text, EventHandler<DialogClickEventArgs> handler)
		{
			SetButton((int)DialogButtonType.Positive, text, handler);
		}

		/// <summary>
		/// Sets the negative button.
		/// </summary>
		public void SetButton2(string text, EventHandler<DialogClickEventArgs> handler)
		{
			SetButton((int)DialogButtonType.Negative, text, handler);
		}

		internal void SetButton(int which, string text, EventHandler<DialogClickEventArgs> handler)
		{
			Buttons.RemoveAll(b => b.Which == which);
			Buttons.Add(new DialogButton { Which = which, Text = text, Handler = handler });
			Buttons.Sort((a, b) => Order(a.Which).CompareTo(Order(b.Which)));
		}

		static int Order(int which) => which == (int)DialogButtonType.Positive ? 2 : which == (int)DialogButtonType.Negative ? 1 : 0;

		/// <summary>
		/// Presses a button: its handler runs, then the dialog closes.
		/// </summary>
		internal virtual void PressButton(DialogButton button)
		{
			button.Handler?.Invoke(this, new DialogClickEventArgs(button.Which));
			Dismiss();
		}

		/// <summary>
		/// Picks an item: a plain list closes after the handler, a single-choice list marks the
		/// item, a multi-choice list toggles it.
		/// </summary>
		internal void PickItem(int which)
		{
			if (CheckedItems != null)
			{
				CheckedItems[which] = !CheckedItems[which];
				MultiChoiceHandler?.Invoke(this, new DialogMultiChoiceClickEventArgs(which, CheckedItems[which]));
				return;
			}
			if (SingleChoice)
			{
				CheckedItem = which;
				ItemHandler?.Invoke(this, new DialogClickEventArgs(which));
				return;
			}
			ItemHandler?.Invoke(this, new DialogClickEventArgs(which));
			Dismiss();
		}

		/// <summary>
		/// Collects the settings of an alert dialog and makes it.
		/// </summary>
		public class Builder : Java.Lang.Object
		{
			readonly Context Context;
			string Title, Message;
			bool Cancelable = true;
			View View;
			IDialogInterfaceOnCancelListener CancelListener;
			readonly List<DialogButton> Buttons = new List<DialogButton>();
			string[] Items;
			bool[] CheckedItems;
			int CheckedItem = -1;
			bool SingleChoice;
			EventHandler<DialogClickEventArgs> ItemHandler;
			EventHandler<DialogMultiChoiceClickEventArgs> MultiChoiceHandler;

			public Builder(Context context)
			{
				if (context == null)
					throw new NullReferenceException("Attempt to invoke virtual method 'Resources$Theme Context.getTheme()' on a null object reference");
				Context = context;
			}

			public Builder SetTitle(string title)
			{
				Title = title;
				return this;
			}

			public Builder SetMessage(string message)
			{
				Message = message;
				return this;
			}

			public Builder SetView(View view)
			{
				View = view;
				return this;
			}

			public Builder SetCancelable(bool cancelable)
			{
				Cancelable = cancelable;
				return this;
			}

			public Builder SetOnCancelListener(IDialogInterfaceOnCancelListener onCancelListener)
			{
				CancelListener = onCancelListener;
				return this;
			}

			public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) => AddButton(DialogButtonType.Positive, text, handler);

			public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) => AddButton(DialogButtonType.Negative, text, handler);

			public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) => AddButton(DialogButtonType.Neutral, text, handler);

			Builder AddButton(DialogButtonType which, string text, EventHandler<DialogClickEventArgs> handler)
			{
				Buttons.RemoveAll(b => b.Which == (int)which);
				Buttons.Add(new DialogButton { Which = (int)which, Text = text, Handler = handler });
				return this;
			}

			public Builder SetItems(string[] items, EventHandler<DialogClickEventArgs> handler)
			{
				Items = items;
				ItemHandler = handler;
				return this;
			}

			public Builder SetSingleChoiceItems(string[] items, int checkedItem, EventHandler<DialogClickEventArgs> handler)
			{
				Items = items;
				CheckedItem = checkedItem;
				SingleChoice = true;
				ItemHandler = handler;
				return this;
			}

			public Builder SetMultiChoiceItems(string[] items, bool[] checkedItems, EventHandler<DialogMultiChoiceClickEventArgs> handler)
			{
				Items = items;
				CheckedItems = checkedItems ?? new bool[items.Length];
				MultiChoiceHandler = handler;
				return this;
			}

			/// <summary>
			/// Makes the dialog without showing it.
			/// </summary>
			public AlertDialog Create()
			{
				var dialog = new AlertDialog(Context)
				{
					MessageText = Message,
					CustomView = View,
					Items = Items,
					CheckedItems = CheckedItems,
					CheckedItem = CheckedItem,
					SingleChoice = SingleChoice,
					ItemHandler = ItemHandler,
					MultiChoiceHandler = MultiChoiceHandler,
					CancelListener = CancelListener
				};
				dialog.SetTitle(Title);
				dialog.SetCancelable(Cancelable);
				foreach (var b in Buttons)
					dialog.SetButton(b.Which, b.Text, b.Handler);
				return dialog;
			}

			/// <summary>
			/// Makes the dialog and shows it.
			/// </summary>
			public AlertDialog Show()
			{
				var dialog = Create();
				dialog.Show();
				return dialog;
			}
		}
	}

	public class DialogMultiChoiceClickEventArgs : EventArgs
	{
		public DialogMultiChoiceClickEventArgs(int which, bool isChecked)
		{
			Which = which;
			IsChecked = isChecked;
		}

		public int Which { get; }

		public bool IsChecked { get; }
	}

	public enum ProgressDialogStyle
	{
		Spinner = 0,
		Horizontal = 1
	}

	/// <summary>
	/// A dialog that shows work going on: a spinner, or a bar with the progress.
	/// </summary>
	public class ProgressDialog : AlertDialog
	{
		internal ProgressDialogStyle Style;

		public ProgressDialog(Context context) : base(context)
		{
		}

		public void SetProgressStyle(ProgressDialogStyle style)
		{
			Style = style;
		}

		public void SetProgressNumberFormat(string format)
		{
		}

		/// <summary>
		/// The progress out of 100.
		/// </summary>
		public int Progress { get; set; }
	}

	/// <summary>
	/// A dialog that asks for a date; its field holds the date as yyyy-MM-dd.
	/// </summary>
	public class DatePickerDialog : AlertDialog
	{
		internal readonly EditText Field;

		public DatePickerDialog(Context context, EventHandler<DateSetEventArgs> callBack, int year, int monthOfYear, int dayOfMonth) : base(context)
		{
			Field = new EditText(context) { Id = AppResources.FrameworkId("datePicker") };
			Field.Text = new DateTime(year, monthOfYear + 1, dayOfMonth).ToString("yyyy-MM-dd");
			CustomView = Field;
			SetButton((int)DialogButtonType.Negative, "Cancel", null);
			SetButton((int)DialogButtonType.Positive, "OK", (s, e) =>
			{
				var date = DateTime.ParseExact(Field.Text.Trim(), "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
				callBack?.Invoke(this, new DateSetEventArgs(date));
			});
		}

		public class DateSetEventArgs : EventArgs
		{
			public DateSetEventArgs(DateTime date)
			{
				Date = date;
			}

			public DateTime Date { get; }
		}
	}

	/// <summary>
	/// A dialog that asks for a time of day; its field holds the time as HH:mm.
	/// </summary>
	public class TimePickerDialog : AlertDialog
	{
		internal readonly EditText Field;

		public TimePickerDialog(Context context, EventHandler<TimeSetEventArgs> callBack, int hourOfDay, int minute, bool is24HourView) : base(context)
		{
			Field = new EditText(context) { Id = AppResources.FrameworkId("timePicker") };
			Field.Text = string.Format("{0:00}:{1:00}", hourOfDay, minute);
			CustomView = Field;
			SetButton((int)DialogButtonType.Negative, "Cancel", null);
			SetButton((int)DialogButtonType.Positive, "OK", (s, e) =>
			{
				var time = TimeSpan.ParseExact(Field.Text.Trim(), "hh\\:mm", System.Globalization.CultureInfo.InvariantCulture);
				callBack?.Invoke(this, new TimeSetEventArgs(time.Hours, time.Minutes));
			});
		}

		public class TimeSetEventArgs : EventArgs
		{
			public TimeSetEventArgs(int hourOfDay, int minute)
			{
				HourOfDay = hourOfDay;
				Minute = minute;
			}

			public int HourOfDay { get; }

			public int Minute { get; }
		}
	}
}
