/*
 * Reads and writes JSON dates for Newtonsoft.Json: incoming date tokens come back with an
 * Unspecified kind, and outgoing DateTime values are relabelled as UTC and written in the
 * Microsoft /Date(...)/ format.
 */
namespace AldeTro.Api.Client.JsonConverters
{
	using System;
	using Newtonsoft.Json;
	using Newtonsoft.Json.Converters;

	public sealed class AldeTroJsonApiDateTimeConverter : DateTimeConverterBase
	{
		private static readonly JsonSerializerSettings Settings =
			new JsonSerializerSettings { DateFormatHandling = DateFormatHandling.MicrosoftDateFormat };

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			if (reader.TokenType == JsonToken.Null)
			{
				// A JSON null is accepted only when the target is a Nullable<T>, such as
				// DateTime?.
				if (!(objectType.IsGenericType && (objectType.GetGenericTypeDefinition() == typeof(Nullable<>))))
				{
					throw new JsonSerializationException($"Cannot convert null value to {objectType}.");
				}

				return null;
			}

			// The reader must already have parsed the text into a Date token, so plain strings are
			// rejected here.
			if (reader.TokenType != JsonToken.Date)
			{
				throw new JsonSerializationException($"Unexpected token or value when parsing date. Token: {reader.TokenType}, Value: {reader.Value}");
			}

			var temp = (DateTime)reader.Value;

			return DateTime.SpecifyKind(temp, DateTimeKind.Unspecified);
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			if (!(value is DateTime))
			{
				throw new JsonSerializationException("Expected date object value.");
			}

			// SpecifyKind only changes the label and does not shift the clock value.
			var dateTime = DateTime.SpecifyKind((DateTime)value, DateTimeKind.Utc);

			var serializedDateTime = JsonConvert.SerializeObject(dateTime, Settings);

			// SerializeObject returns a complete quoted JSON string, so it is written raw to avoid
			// quoting it twice.
			writer.WriteRawValue(serializedDateTime);
		}
	}
}
