// Stand-in for Android: the Bluetooth microchip scanner device, which sends each chip the Phone scans over its serial link.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;

namespace AndroidHost
{
	/// <summary>
	/// The paired scanner: while a socket is connected, Scan sends the chip number as a line.
	/// </summary>
	public static class MicrochipScannerDevice
	{
		internal static readonly Android.Bluetooth.BluetoothDevice Device = new Android.Bluetooth.BluetoothDevice("Microchip Scanner", "00:12:6F:00:C1:1E");
		static LinkStream Link;

		internal static Stream Connect()
		{
			var link = new LinkStream();
			Interlocked.Exchange(ref Link, link)?.Close();
			return link;
		}

		internal static void Disconnect(Stream stream)
		{
			Interlocked.CompareExchange(ref Link, null, (LinkStream)stream);
			stream.Close();
		}

		/// <summary>
		/// The scanner reads a chip: its number goes over the link followed by CR LF. False when
		/// the app is not connected.
		/// </summary>
		public static bool Scan(string chip)
		{
			var link = Link;
			if (link == null)
				return false;
			link.Send(Encoding.ASCII.GetBytes(chip + "\r\n"));
			return true;
		}

		/// <summary>
		/// The receiving end of the link: reads wait until bytes come or the link closes.
		/// </summary>
		sealed class LinkStream : Stream
		{
			readonly Queue<byte> Bytes = new Queue<byte>();
			bool Closed;

			public void Send(byte[] data)
			{
				lock (Bytes)
				{
					foreach (var b in data)
						Bytes.Enqueue(b);
					Monitor.PulseAll(Bytes);
				}
			}

			public override int Read(byte[] buffer, int offset, int count)
			{
				lock (Bytes)
				{
					while (Bytes.Count == 0 && !Closed)
						Monitor.Wait(Bytes);
					var n = 0;
					while (n < count && Bytes.Count > 0)
						buffer[offset + n++] = Bytes.Dequeue();
					return n;
				}
			}

			protected override void Dispose(bool disposing)
			{
				lock (Bytes)
				{
					Closed = true;
					Monitor.PulseAll(Bytes);
				}
				base.Dispose(disposing);
			}

			public override bool CanRead => true;
			public override bool CanSeek => false;
			public override bool CanWrite => false;
			public override long Length => throw new NotSupportedException();
			public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
			public override void Flush() { }
			public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
			public override void SetLength(long value) => throw new NotSupportedException();
			public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();
		}
	}
}
