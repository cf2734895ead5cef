// Stand-in for the MiniJSON library (see README): the framework's JSON reader and writer do the work.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace MiniJSON
{
	public static class Json
	{
		/// <summary>
		/// Objects come back as Dictionary&lt;string, object&gt;, arrays as List&lt;object&gt;, whole
		/// numbers as long, other numbers as double; null for null or malformed text.
		/// </summary>
		public static object Deserialize(string json)
		{
			if (json == null)
				return null;
			try
			{
				using (var document = JsonDocument.Parse(json))
					return Read(document.RootElement);
			}
			catch (JsonException)
			{
				return null;
			}
		}

		static object Read(JsonElement element)
		{
			switch (element.ValueKind)
			{
				case JsonValueKind.Object:
					var dict = new Dictionary<string, object>();
					foreach (var property in element.EnumerateObject())
						dict[property.Name] = Read(property.Value);
					return dict;
				case JsonValueKind.Array:
					var list = new List<object>();
					foreach (var item in element.EnumerateArray())
						list.Add(Read(item));
					return list;
				case JsonValueKind.String:
					return element.GetString();
				case JsonValueKind.Number:
					long whole;
					return element.TryGetInt64(out whole) ? whole : (object)element.GetDouble();
				case JsonValueKind.True:
					return true;
				case JsonValueKind.False:
					return false;
				default:
					return null;
			}
		}

		/// <summary>
		/// Writes dictionaries, lists, strings, numbers, booleans and null; anything else as its text.
		/// </summary>
		public static string Serialize(object obj)
		{
			using (var stream = new MemoryStream())
			{
				using (var writer = new Utf8JsonWriter(stream))
					Write(writer, obj);
				return System.Text.Encoding.UTF8.GetString(stream.ToArray());
			}
		}

		static void Write(Utf8JsonWriter writer, object value)
		{
			switch (value)
			{
				case null: writer.WriteNullValue(); break;
				case string s: writer.WriteStringValue(s); break;
				case bool b: writer.WriteBooleanValue(b); break;
				// The framework writer throws ArgumentException for NaN or infinity, while
				// MiniJSON writes such a value as unquoted text.
				case float f: writer.WriteNumberValue(f); break;
				case double d: writer.WriteNumberValue(d); break;
				case decimal m: writer.WriteNumberValue(m); break;
				case ulong u: writer.WriteNumberValue(u); break;
				case IConvertible c when value.GetType().IsPrimitive && !(value is char):
					writer.WriteNumberValue(c.ToInt64(CultureInfo.InvariantCulture)); break;
				case IDictionary<string, object> pairs:
					writer.WriteStartObject();
					foreach (var pair in pairs)
					{
						writer.WritePropertyName(pair.Key);
						Write(writer, pair.Value);
					}
					writer.WriteEndObject();
					break;
				case IDictionary dict:
					writer.WriteStartObject();
					foreach (DictionaryEntry entry in dict)
					{
						writer.WritePropertyName(Convert.ToString(entry.Key, CultureInfo.InvariantCulture));
						Write(writer, entry.Value);
					}
					writer.WriteEndObject();
					break;
				case IEnumerable list:
					writer.WriteStartArray();
					foreach (var item in list)
						Write(writer, item);
					writer.WriteEndArray();
					break;
				default: writer.WriteStringValue(Convert.ToString(value, CultureInfo.InvariantCulture)); break;
			}
		}
	}
}
