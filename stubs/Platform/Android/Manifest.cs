// Stand-in for Android (Mono.Android's Android.Manifest and Android.Resource): permission names and framework resource ids with Android's values.
namespace Android
{
	public static class Manifest
	{
		public static class Permission
		{
			public const string AccessCoarseLocation = "android.permission.ACCESS_COARSE_LOCATION";
			public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
			public const string BluetoothConnect = "android.permission.BLUETOOTH_CONNECT";
			public const string BluetoothScan = "android.permission.BLUETOOTH_SCAN";
			public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
			public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
			public const string RecordAudio = "android.permission.RECORD_AUDIO";
		}
	}

	public sealed class Resource
	{
		public sealed class Id
		{
			public const int Home = 16908332;
			public const int List = 16908298;
			public const int Text1 = 16908308;
			public const int Text2 = 16908309;
		}

		public sealed class Attribute
		{
			public const int StateFocused = 16842908;
			public const int StatePressed = 16842919;
			public const int StateSelected = 16842913;
		}
	}
}
