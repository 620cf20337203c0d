// Stand-in for Android (Mono.Android's Android.Telephony.SmsManager): a text message is printed instead of sent.
namespace Android.Telephony
{
	public sealed class SmsManager : Java.Lang.Object
	{
		public static SmsManager Default { get; } = new SmsManager();

		/// <summary>
		/// Records the message; the Phone prints it.
		/// </summary>
		public void SendTextMessage(string destinationAddress, string scAddress, string text, Android.App.PendingIntent sentIntent, Android.App.PendingIntent deliveryIntent)
		{
			if (string.IsNullOrEmpty(destinationAddress))
				throw new System.ArgumentException("Invalid destinationAddress");
			AndroidHost.Screen.AddEvent("SMS to " + destinationAddress + ": " + text);
		}
	}
}
