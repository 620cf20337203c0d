// Stand-in for Android (Mono.Android's Android.Telephony.SmsManager): a text message is printed instead of sent.
namespace Android.Telephony
{
	public sealed class SmsManager : Java.Lang.Object
	{
		public static SmsManager Default { get; } = new SmsManager();

		/// <summary>
		/// Splits a text into parts that each fit one message: 160 characters alone, or 153 when it takes several.
		/// </summary>
		public System.Collections.Generic.IList<string> DivideMessage(string text)
		{
			var size = text.Length <= 160 ? 160 : 153;
			var parts = new System.Collections.Generic.List<string>();
			for (var i = 0; i < text.Length; i += size)
				parts.Add(text.Substring(i, System.Math.Min(size, text.Length - i)));
			return parts;
		}

		/// <summary>
		/// Records the message, its parts joined as the receiving phone shows them; the Phone prints it.
		/// </summary>
		public void SendMultipartTextMessage(string destinationAddress, string scAddress, System.Collections.Generic.IList<string> parts, System.Collections.Generic.IList<Android.App.PendingIntent> sentIntents, System.Collections.Generic.IList<Android.App.PendingIntent> deliveryIntents)
		{
			if (string.IsNullOrEmpty(destinationAddress))
				throw new System.ArgumentException("Invalid destinationAddress");
			AndroidHost.Screen.AddEvent("SMS to " + destinationAddress + ": " + string.Concat(parts));
		}
	}
}
