using System;
using System.IO;
using Newtonsoft.Json;

namespace AldeTro.Util
{
	/// <summary>
	/// Json.NET does not know how to serialize or deserialize a <see cref="MemoryStream"/>.
	/// This type fixes that by telling Json.NET to serialize/deserialize a byte array of the
	/// stream contents.
	/// </summary>
	public class MemoryStreamJsonConverter : JsonConverter
	{
		/// <inheritdoc/>
		public override bool CanConvert(Type objectType)
		{
			return typeof(MemoryStream).IsAssignableFrom(objectType);
		}

		/// <inheritdoc/>
		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			// A JSON null deserialises to an empty stream rather than null.
			byte[] bytes = serializer.Deserialize<byte[]>(reader);
			if (bytes == null)
			{
				return new MemoryStream();
			}

			return new MemoryStream(bytes);
		}

		/// <inheritdoc/>
		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			// ToArray copies the whole buffer whatever the stream Position is.
			byte[] bytes = ((MemoryStream)value).ToArray();
			serializer.Serialize(writer, bytes);
		}
	}
}
