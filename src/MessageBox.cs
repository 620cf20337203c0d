/*
 * Shows a message either as a short toast on the application context or as an alert dialog on
 * AldeTroApplication.TopLevelActivity. One dialog overload adds a button that only dismisses it.
 */
using Android.App;
using Android.Widget;

namespace AldeTro
{
	public static class MessageBox
	{
		public static void Show (string message)
		{
			Toast.MakeText (global::Android.App.Application.Context, message, ToastLength.Short).Show ();
		}

		public static void Show (string caption, string message)
		{
			// Dialogs are built on an activity rather than the application context, taken from the
			// top of AldeTroApplication's stack.
			using (var alert = new AlertDialog.Builder (AldeTroApplication.TopLevelActivity))
			{
				alert.SetTitle (caption);
				alert.SetMessage (message);
				alert.Show ();
			}
		}

		public static void Show (string caption, string message, string cancelButtonTitle)
		{
			using (var alert = new AlertDialog.Builder (AldeTroApplication.TopLevelActivity))
			{
				alert.SetTitle (caption);
				alert.SetMessage (message);
				alert.SetNegativeButton (cancelButtonTitle, delegate
				{

				});
				alert.Show ();
			}
		}
	}
}
