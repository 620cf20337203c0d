using System;
using System.Linq;
using System.Threading.Tasks;
using Android.Bluetooth;
using AldeTro.UI;

namespace AldeTro.Bluetooth
{

	/// <summary>
	/// The Bluetooth microchip scanner. Once connected, every chip it reads is looked up with
	/// UIUtil.MicrochipSearch, which hands the horse to the registered microchip responders or
	/// opens it.
	/// </summary>
	public sealed class MicrochipScanner : IDisposable
	{

		/// <summary>
		/// The serial port profile, which scanners speak over Bluetooth.
		/// </summary>
		private static readonly Java.Util.UUID SerialPortServiceClass = Java.Util.UUID.FromString("00001101-0000-1000-8000-00805F9B34FB");

		private IScannerConnection Connection;

		public event Action ScannerConnected;
		public event Action ScannerDisconnected;
		public event Action ScannerConnectionError;
		public event Action ScannerConnectionCanceled;

		/// <summary>
		/// True when the device has a Bluetooth adapter.
		/// </summary>
		public bool BluetoothAvailable => BluetoothAdapter.DefaultAdapter != null;

		public bool IsScannerConnected => Connection != null;

		/// <summary>
		/// Connects to a paired scanner: the one used last if it is still paired, else the only
		/// paired device, else the one the user picks (cancelling raises
		/// ScannerConnectionCanceled). A failure raises ScannerConnectionError and is rethrown;
		/// it also forgets the last scanner, so the next attempt offers the choice again.
		/// </summary>
		public async Task ConnectAsync()
		{
			if (IsScannerConnected)
				return;

			BluetoothDevice device;
			try
			{
				var adapter = BluetoothAdapter.DefaultAdapter;
				if (!adapter.IsEnabled)
					throw new InvalidOperationException("Bluetooth is turned off.");

				var devices = adapter.BondedDevices.ToArray();
				if (devices.Length == 0)
					throw new InvalidOperationException("No paired Bluetooth device.");

				device = devices.FirstOrDefault(d => d.Address == App.Settings.ScannerAddress)
					?? (devices.Length == 1 ? devices[0] : await PickDeviceAsync(devices));
			}
			catch
			{
				ScannerConnectionError?.Invoke();
				throw;
			}

			if (device == null)
			{
				ScannerConnectionCanceled?.Invoke();
				return;
			}

			BluetoothSocket socket = null;
			try
			{
				socket = device.CreateRfcommSocketToServiceRecord(SerialPortServiceClass);
				await socket.ConnectAsync();
			}
			catch
			{
				socket?.Close();
				App.Settings.ScannerAddress = null;
				ScannerConnectionError?.Invoke();
				throw;
			}

			App.Settings.ScannerAddress = device.Address;
			var connection = new BluetoothScannerConnection(socket, device.Address, ChipRead);
			Connection = connection;
			ScannerConnected?.Invoke();
			Listen(connection);
		}

		public void DisconnectFromMicrochipScanner()
		{
			Drop(Connection);
		}

		/// <summary>
		/// Releases the link without raising ScannerDisconnected; the scanner can connect again
		/// afterwards.
		/// </summary>
		public void Dispose()
		{
			var connection = Connection;
			Connection = null;
			connection?.Dispose();
		}

		private static Task<BluetoothDevice> PickDeviceAsync(BluetoothDevice[] devices)
		{
			var choice = new TaskCompletionSource<BluetoothDevice>();
			var dialog = new PopUpDialog { Title = "Select microchip scanner", PreferSheetLayout = true };
			dialog.DefaultButton.Clicked += () => choice.TrySetResult(null);
			foreach (var device in devices)
			{
				dialog.Buttons.Add(device.Name ?? device.Address, () => choice.TrySetResult(device));
			}
			dialog.Show();
			return choice.Task;
		}

		/// <summary>
		/// Listens until the link ends; a link lost while still current counts as a disconnect.
		/// </summary>
		private async void Listen(IScannerConnection connection)
		{
			try
			{
				await connection.ListenForDataAsync();
			}
			finally
			{
				Drop(connection);
			}
		}

		private void Drop(IScannerConnection connection)
		{
			if (connection == null || connection != Connection)
				return;

			Connection = null;
			connection.Dispose();
			ScannerDisconnected?.Invoke();
		}

		private static void ChipRead(string text)
		{
			UIUtil.MicrochipSearch(text.Replace(" ", string.Empty).Trim());
		}
	}
}
