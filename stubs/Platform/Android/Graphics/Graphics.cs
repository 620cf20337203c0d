// Stand-in for Android (Mono.Android's Android.Graphics): colours, and bitmaps that keep the encoded image and its size.
using System;
using System.IO;

namespace Android.Graphics
{
	/// <summary>
	/// An ARGB colour.
	/// </summary>
	public struct Color
	{
		readonly int Argb;

		public Color(int argb)
		{
			Argb = argb;
		}

		public static Color Black => new Color(unchecked((int)0xFF000000));
		public static Color White => new Color(unchecked((int)0xFFFFFFFF));
		public static Color Red => new Color(unchecked((int)0xFFFF0000));
		public static Color Orange => new Color(unchecked((int)0xFFFFA500));
		public static Color SlateGray => new Color(unchecked((int)0xFF708090));
		public static Color Transparent => new Color(0);

		public static implicit operator int(Color c) => c.Argb;
	}

	public enum Format
	{
		Opaque = -1
	}

	/// <summary>
	/// An image: the encoded bytes it was decoded from and its size. Scaling changes the size
	/// only; compressing writes the bytes as they came.
	/// </summary>
	public sealed class Bitmap : Java.Lang.Object
	{
		readonly byte[] Data;

		internal Bitmap(byte[] data, int width, int height)
		{
			Data = data;
			Width = width;
			Height = height;
		}

		public int Width { get; }

		public int Height { get; }

		public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter) => new Bitmap(src.Data, dstWidth, dstHeight);

		public bool Compress(CompressFormat format, int quality, Stream stream)
		{
			stream.Write(Data, 0, Data.Length);
			return true;
		}

		public sealed class CompressFormat : Java.Lang.Object
		{
			public static CompressFormat Jpeg { get; } = new CompressFormat();
		}
	}

	/// <summary>
	/// Reads PNG, JPEG, GIF and BMP headers for the image size; other data gives null, as on
	/// Android.
	/// </summary>
	public class BitmapFactory : Java.Lang.Object
	{
		public static Bitmap DecodeByteArray(byte[] data, int offset, int length, Options opts)
		{
			var bytes = new byte[length];
			Array.Copy(data, offset, bytes, 0, length);
			return Decode(bytes, opts);
		}

		public static Bitmap DecodeFile(string pathName) => File.Exists(pathName) ? Decode(File.ReadAllBytes(pathName), null) : null;

		public static Bitmap DecodeStream(Stream @is)
		{
			using (var memory = new MemoryStream())
			{
				@is.CopyTo(memory);
				return Decode(memory.ToArray(), null);
			}
		}

		static Bitmap Decode(byte[] data, Options opts)
		{
			if (!Size(data, out var width, out var height))
				return null;
			// Android rounds InSampleSize down to a power of two before scaling; this stub divides
			// by the exact value, so a sample size of 3 gives one third of the width here but one
			// half on Android.
			var sample = Math.Max(1, opts?.InSampleSize ?? 1);
			width /= sample;
			height /= sample;
			if (opts != null)
			{
				opts.OutWidth = width;
				opts.OutHeight = height;
				if (opts.InJustDecodeBounds)
					return null;
			}
			return new Bitmap(data, width, height);
		}

		/// <summary>
		/// Only these four headers are read, so WebP and other formats that Android's decoder
		/// accepts give false here and their decode returns null.
		/// </summary>
		static bool Size(byte[] d, out int width, out int height)
		{
			width = height = 0;
			if (d.Length > 24 && d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G')
			{
				width = d[16] << 24 | d[17] << 16 | d[18] << 8 | d[19];
				height = d[20] << 24 | d[21] << 16 | d[22] << 8 | d[23];
				return true;
			}
			if (d.Length > 10 && d[0] == 'G' && d[1] == 'I' && d[2] == 'F')
			{
				width = d[6] | d[7] << 8;
				height = d[8] | d[9] << 8;
				return true;
			}
			if (d.Length > 26 && d[0] == 'B' && d[1] == 'M')
			{
				width = BitConverter.ToInt32(d, 18);
				height = Math.Abs(BitConverter.ToInt32(d, 22));
				return true;
			}
			if (d.Length > 4 && d[0] == 0xFF && d[1] == 0xD8)
			{
				var i = 2;
				while (i + 9 < d.Length && d[i] == 0xFF)
				{
					var marker = d[i + 1];
					var length = d[i + 2] << 8 | d[i + 3];
					if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
					{
						height = d[i + 5] << 8 | d[i + 6];
						width = d[i + 7] << 8 | d[i + 8];
						return true;
					}
					i += 2 + length;
				}
			}
			return false;
		}

		public class Options : Java.Lang.Object
		{
			public bool InJustDecodeBounds { get; set; }
			public int InSampleSize { get; set; }
			public int OutWidth { get; set; }
			public int OutHeight { get; set; }
		}
	}
}
namespace Android.Graphics.Drawables
{
	public abstract class Drawable : Java.Lang.Object
	{
	}

	public class ColorDrawable : Drawable
	{
		/// <summary>
		/// The colour argument is ignored, whereas Android's ColorDrawable keeps it and draws it.
		/// </summary>
		public ColorDrawable(Android.Graphics.Color color)
		{
		}
	}
}
