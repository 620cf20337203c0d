using System;
using System.IO;

namespace AldeTro.Util
{
	/// <summary>Represents either a stream or a <see langword="byte"/> array.</summary>
	public sealed class StreamOrBytes
	{
		private Stream Stream { get; }

		private byte[] Bytes { get; }

		/// <summary>Retrieves the length of the data/stream held in this instance.</summary>
		public long Length => Bytes?.Length ?? Stream.Length;

		/// <inheritdoc/>
		public StreamOrBytes(Stream stream)
		{
			if (stream == null)
			{
				throw new ArgumentNullException(nameof(stream));
			}

			Stream = stream;
		}

		/// <inheritdoc/>
		public StreamOrBytes(byte[] bytes)
		{
			if (bytes == null)
			{
				throw new ArgumentNullException(nameof(bytes));
			}

			Bytes = bytes;
		}

		/// <summary>Obtains a stream for both the content of this instance.</summary>
		public Stream ToStream()
		{
			if (Stream != null)
			{
				// The caller gets the held stream itself, not a copy; disposing it affects this
				// instance.
				return Stream;
			}

			// If we don't have a stream, we must have bytes
			return new MemoryStream(Bytes);
		}

		/// <summary>Obtains a <see langword="byte"/> array for both the content of this instance.</summary>
		public byte[] ToBytes()
		{
			if (Bytes != null)
			{
				// The array held is returned without a copy, so changes to it show in later calls.
				return Bytes;	
			}

			// If we don't have bytes, we must have a stream
			using (var memStream = new MemoryStream())
			{
				// Copies from the current Position onward; a stream already read to the end yields
				// an empty array.
				Stream.CopyTo(memStream, 2048);
				return memStream.ToArray();
			}
		}
	}
}
