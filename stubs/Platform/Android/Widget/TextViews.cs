// Stand-in for Android (Mono.Android's Android.Widget text views, buttons and images): views that show text or an image and take taps and typing.
using System;
using Android.Content;
using Android.Views;

namespace Android.Widget
{
	/// <summary>
	/// A view that shows text; typing into it raises AfterTextChanged.
	/// </summary>
	public class TextView : View
	{
		string TextValue = "";

		public TextView(Context context) : base(context)
		{
		}

		/// <summary>
		/// The text; setting it tells the text watchers, as on Android.
		/// </summary>
		public virtual string Text
		{
			get { return TextValue; }
			set
			{
				TextValue = value ?? "";
				AfterTextChanged?.Invoke(this, new Android.Text.AfterTextChangedEventArgs());
			}
		}

		public virtual string Hint { get; set; }

		public virtual GravityFlags Gravity { get; set; }

		public virtual Android.Text.InputTypes InputType { get; set; }

		public virtual Android.Text.Method.ITransformationMethod TransformationMethod { get; set; }

		public event EventHandler<Android.Text.AfterTextChangedEventArgs> AfterTextChanged;

		/// <summary>
		/// True when the text is shown as dots.
		/// </summary>
		internal bool IsPassword => TransformationMethod is Android.Text.Method.PasswordTransformationMethod
			|| (InputType & Android.Text.InputTypes.TextVariationPassword) != 0;

		/// <summary>
		/// The colour of the text in no special state.
		/// </summary>
		internal int TextColor = Android.Graphics.Color.Black;

		public virtual void SetTextColor(Android.Graphics.Color color)
		{
			TextColor = color;
		}

		public virtual void SetTextColor(Android.Content.Res.ColorStateList colors)
		{
			TextColor = colors.DefaultColor;
		}

		public virtual void SetSingleLine(bool singleLine)
		{
		}

		public virtual void SetLines(int lines)
		{
		}
	}

	/// <summary>
	/// A text field the Phone types into.
	/// </summary>
	public class EditText : TextView
	{
		public EditText(Context context) : base(context)
		{
		}

		public virtual void SetSelection(int index)
		{
		}

		public virtual void SelectAll()
		{
		}
	}

	public class Button : TextView
	{
		public Button(Context context) : base(context)
		{
		}
	}

	/// <summary>
	/// A button with a checked state that a tap toggles.
	/// </summary>
	public abstract class CompoundButton : Button
	{
		protected CompoundButton(Context context) : base(context)
		{
		}

		public virtual bool Checked { get; set; }

		internal override bool PerformClick()
		{
			if (!Enabled)
				return false;
			Checked = !Checked;
			base.PerformClick();
			return true;
		}
	}

	public class CheckBox : CompoundButton
	{
		public CheckBox(Context context) : base(context)
		{
		}
	}

	/// <summary>
	/// Shows an image; the Phone prints the drawable's name, or "image" for a bitmap.
	/// </summary>
	public class ImageView : View
	{
		internal int ImageResource;

		/// <summary>
		/// The bitmap shown instead of a resource, if any.
		/// </summary>
		internal Android.Graphics.Bitmap ImageBitmap;

		public ImageView(Context context) : base(context)
		{
		}

		public virtual void SetImageResource(int resId)
		{
			ImageResource = resId;
			ImageBitmap = null;
		}

		public virtual void SetImageBitmap(Android.Graphics.Bitmap bm)
		{
			ImageResource = 0;
			ImageBitmap = bm;
		}

		public virtual void SetScaleType(ScaleType scaleType)
		{
		}

		public enum ScaleType
		{
			CenterInside,
			FitCenter
		}
	}

	public class ImageButton : ImageView
	{
		public ImageButton(Context context) : base(context)
		{
		}
	}

	public enum ToastLength
	{
		Short = 0,
		Long = 1
	}

	/// <summary>
	/// A short message; the Phone prints the toasts shown since the last command.
	/// </summary>
	public class Toast : Java.Lang.Object
	{
		readonly string Text;

		Toast(string text)
		{
			Text = text;
		}

		public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);

		public virtual void Show()
		{
			AndroidHost.Screen.AddToast(Text);
		}
	}
}
namespace Android.Text
{
	[System.Flags]
	public enum InputTypes
	{
		ClassText = 1,
		ClassNumber = 2,
		ClassPhone = 3,
		TextVariationPassword = 128,
		NumberFlagDecimal = 8192,
		TextFlagCapSentences = 16384
	}

	public class AfterTextChangedEventArgs : System.EventArgs
	{
	}
}
namespace Android.Text.Method
{
	public interface ITransformationMethod
	{
	}

	/// <summary>
	/// Shows a text field's text as dots.
	/// </summary>
	public class PasswordTransformationMethod : Java.Lang.Object, ITransformationMethod
	{
		public static PasswordTransformationMethod Instance { get; } = new PasswordTransformationMethod();
	}
}
