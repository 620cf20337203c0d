/*
 * Defines a disposable scanner connection, identified by an address, that listens for data
 * asynchronously.
 */
using System;
using System.Threading.Tasks;

namespace AldeTro.Bluetooth
{

	public interface IScannerConnection : IDisposable
	{

		string Address { get; }

		Task ListenForDataAsync();

	}
}
