// Stand-in for Mono.Android's Android.Bluetooth: one paired microchip scanner, reached over an RFCOMM socket, whose reads the Phone feeds in.
using System.Buffers;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipelines;
using System.Text;
using System.Threading.Tasks;

namespace Android.Bluetooth
{
    public sealed class BluetoothAdapter : Java.Lang.Object
    {
        public static BluetoothAdapter DefaultAdapter { get; } = new BluetoothAdapter();

        public bool IsEnabled => true;

        public ICollection<BluetoothDevice> BondedDevices { get; } = new List<BluetoothDevice> { new BluetoothDevice("Microchip Scanner", "00:12:6F:00:00:01") };
    }

    public sealed class BluetoothDevice : Java.Lang.Object
    {
        private readonly List<BluetoothSocket> Sockets = new List<BluetoothSocket>();

        internal BluetoothDevice(string name, string address)
        {
            Name = name;
            Address = address;
        }

        public string Name { get; }

        public string Address { get; }

        public BluetoothSocket CreateRfcommSocketToServiceRecord(Java.Util.UUID uuid) => new BluetoothSocket(this);

        /// <summary>
        /// The device sends the text to every socket connected to it (the Phone's scan command).
        /// </summary>
        public void Transmit(string text)
        {
            lock (Sockets)
            {
                foreach (var socket in Sockets)
                    socket.Receive(text);
            }
        }

        internal void Attach(BluetoothSocket socket)
        {
            lock (Sockets)
                Sockets.Add(socket);
        }

        internal void Detach(BluetoothSocket socket)
        {
            lock (Sockets)
                Sockets.Remove(socket);
        }
    }

    public sealed class BluetoothSocket : Java.Lang.Object
    {
        private readonly BluetoothDevice Device;
        private readonly Pipe Pipe = new Pipe();

        internal BluetoothSocket(BluetoothDevice device)
        {
            Device = device;
            InputStream = Pipe.Reader.AsStream();
        }

        public Stream InputStream { get; }

        public bool IsConnected { get; private set; }

        public Task ConnectAsync()
        {
            Device.Attach(this);
            IsConnected = true;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Ends the link; a pending read of InputStream then returns 0.
        /// </summary>
        public void Close()
        {
            Device.Detach(this);
            IsConnected = false;
            Pipe.Writer.Complete();
        }

        internal void Receive(string text)
        {
            Pipe.Writer.Write(Encoding.ASCII.GetBytes(text));
            Pipe.Writer.FlushAsync().AsTask().GetAwaiter().GetResult();
        }
    }
}

namespace Java.Util
{
    public sealed class UUID : Java.Lang.Object
    {
        private readonly string Value;

        private UUID(string value)
        {
            Value = value;
        }

        public static UUID FromString(string value) => new UUID(value);
    }
}
