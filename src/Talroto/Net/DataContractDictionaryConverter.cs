// Talroto replacement, written from the app's calls to the maker's library: dictionaries as JSON key/value arrays.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Talroto.Net
{
	/// <summary>
	/// Reads and writes dictionaries in the form of the WCF data contract serializer: an array of
	/// {"Key": .., "Value": ..} objects. A plain JSON object is read too.
	/// </summary>
	public class DataContractDictionaryConverter : JsonConverter
	{
		/// <summary>
		/// True for types that implement IDictionary&lt;TKey, TValue&gt;.
		/// </summary>
		public override bool CanConvert(Type objectType)
		{
			return DictionaryInterface(objectType) != null;
		}

		/// <summary>
		/// Reads an array of key/value objects, or a plain object, into the dictionary.
		/// </summary>
		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			if (reader.TokenType == JsonToken.Null)
				return null;

			var types = DictionaryInterface(objectType).GetGenericArguments();
			var concrete = objectType.IsInterface || objectType.IsAbstract ? typeof(Dictionary<,>).MakeGenericType(types) : objectType;
			var dictionary = (IDictionary)(existingValue ?? Activator.CreateInstance(concrete));

			var token = JToken.Load(reader);
			var entries = token is JObject obj
				? obj.Properties().Select(p => new { Key = (JToken)new JValue(p.Name), p.Value })
				: token.Children<JObject>().Select(o => new { Key = o.GetValue("Key", StringComparison.OrdinalIgnoreCase), Value = o.GetValue("Value", StringComparison.OrdinalIgnoreCase) });

			foreach (var entry in entries)
				dictionary[entry.Key.ToObject(types[0], serializer)] = entry.Value?.ToObject(types[1], serializer);

			return dictionary;
		}

		/// <summary>
		/// Writes the dictionary as an array of key/value objects.
		/// </summary>
		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			writer.WriteStartArray();
			foreach (DictionaryEntry entry in (IDictionary)value)
			{
				writer.WriteStartObject();
				writer.WritePropertyName("Key");
				serializer.Serialize(writer, entry.Key);
				writer.WritePropertyName("Value");
				serializer.Serialize(writer, entry.Value);
				writer.WriteEndObject();
			}
			writer.WriteEndArray();
		}

		static Type DictionaryInterface(Type type)
		{
			return new[] { type }.Concat(type.GetInterfaces())
				.FirstOrDefault(t => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(IDictionary<,>));
		}
	}
}
