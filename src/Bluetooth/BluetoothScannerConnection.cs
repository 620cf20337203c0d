using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Android.Bluetooth;

namespace AldeTro.Bluetooth
{

	/// <summary>
	/// A microchip scanner linked over a Bluetooth serial (RFCOMM) socket. The scanner sends each
	/// chip it reads as a line of text; every non-empty line is handed to the read action.
	/// </summary>
	internal sealed class BluetoothScannerConnection : IScannerConnection
	{

		private readonly BluetoothSocket Socket;

		private readonly Action<string> ChipRead;

		public BluetoothScannerConnection(BluetoothSocket socket, string address, Action<string> chipRead)
		{
			Socket = socket;
			Address = address;
			ChipRead = chipRead;
		}

		public string Address { get; }

		/// <summary>
		/// Reads lines until the scanner closes the link or the connection is disposed; a line
		/// ends at a carriage return or a line feed.
		/// </summary>
		public async Task ListenForDataAsync()
		{
			var stream = Socket.InputStream;
			var buffer = new byte[256];
			var line = new StringBuilder();

			try
			{
				int count;
				while ((count = await stream.ReadAsync(buffer, 0, buffer.Length)) > 0)
				{
					foreach (var c in Encoding.ASCII.GetString(buffer, 0, count))
					{
						if (c == '\r' || c == '\n')
						{
							if (line.Length > 0)
								ChipRead(line.ToString());
							line.Clear();
						}
						else
						{
							line.Append(c);
						}
					}
				}
			}
			// Disposing the connection closes the socket under a pending read.
			catch (IOException)
			{
			}
			catch (ObjectDisposedException)
			{
			}
		}

		public void Dispose()
		{
			Socket.Close();
			Socket.Dispose();
		}
	}
}
