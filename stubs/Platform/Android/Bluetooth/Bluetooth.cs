// Stand-in for Android (Mono.Android's Android.Bluetooth): one paired device, the microchip scanner, whose serial link carries the chips the Phone scans.
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Android.Bluetooth
{
	/// <summary>
	/// The device's Bluetooth radio: on, with the microchip scanner paired.
	/// </summary>
	public sealed class BluetoothAdapter : Java.Lang.Object
	{
		public static BluetoothAdapter DefaultAdapter { get; } = new BluetoothAdapter();

		public bool IsEnabled => true;

		public ICollection<BluetoothDevice> BondedDevices => new[] { AndroidHost.MicrochipScannerDevice.Device };
	}

	/// <summary>
	/// A paired device.
	/// </summary>
	public sealed class BluetoothDevice : Java.Lang.Object
	{
		internal BluetoothDevice(string name, string address)
		{
			Name = name;
			Address = address;
		}

		public string Name { get; }

		public string Address { get; }

		/// <summary>
		/// A serial (RFCOMM) socket to the device, not yet connected.
		/// </summary>
		public BluetoothSocket CreateRfcommSocketToServiceRecord(Java.Util.UUID uuid) => new BluetoothSocket(this);
	}

	/// <summary>
	/// A serial link to a device; the scanner writes each chip it reads as a line.
	/// </summary>
	public sealed class BluetoothSocket : Java.Lang.Object
	{
		bool Connected;

		internal BluetoothSocket(BluetoothDevice device)
		{
		}

		/// <summary>
		/// What the device sends; a read waits for data and ends (returns 0) when the link closes.
		/// </summary>
		public Stream InputStream { get; private set; }

		public Task ConnectAsync()
		{
			InputStream = AndroidHost.MicrochipScannerDevice.Connect();
			Connected = true;
			return Task.CompletedTask;
		}

		public void Close()
		{
			if (!Connected)
				return;
			Connected = false;
			AndroidHost.MicrochipScannerDevice.Disconnect(InputStream);
		}

		protected override void Dispose(bool disposing)
		{
			Close();
		}
	}
}
namespace Java.Util
{
	/// <summary>
	/// A service id, such as the serial port profile's.
	/// </summary>
	public sealed class UUID : Java.Lang.Object
	{
		UUID()
		{
		}

		/// <summary>
		/// The id written as text; it must be a valid UUID.
		/// </summary>
		public static UUID FromString(string name)
		{
			System.Guid.Parse(name);
			return new UUID();
		}
	}
}
