// Stand-in for the LitJson library's JsonMapper and JsonException, parsing and writing through System.Text.Json.
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace LitJson
{
	public class JsonException : ApplicationException
	{
		public JsonException(string message) : base(message)
		{
		}

		public JsonException(string message, Exception inner_exception) : base(message, inner_exception)
		{
		}
	}

	public class JsonMapper
	{
		private static readonly JsonDocumentOptions readOptions = new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip };
		private static readonly JsonWriterOptions writeOptions = new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

		// A JSON null document gives null; text that is not JSON throws JsonException.
		public static JsonData ToObject(string json)
		{
			if (string.IsNullOrWhiteSpace(json))
				throw new JsonException("Input doesn't evaluate to proper JSON text");
			try
			{
				using (JsonDocument document = JsonDocument.Parse(DoubleQuoted(json), readOptions))
				{
					return Read(document.RootElement);
				}
			}
			catch (System.Text.Json.JsonException e)
			{
				throw new JsonException("Invalid JSON text: " + e.Message, e);
			}
		}

		// JsonData, strings, numbers, booleans, dictionaries (as objects) and other collections (as arrays).
		public static string ToJson(object obj)
		{
			using (MemoryStream stream = new MemoryStream())
			{
				using (Utf8JsonWriter writer = new Utf8JsonWriter(stream, writeOptions))
				{
					Write(writer, obj);
				}
				return Encoding.UTF8.GetString(stream.ToArray());
			}
		}

		private static JsonData Read(JsonElement element)
		{
			JsonData data;
			switch (element.ValueKind)
			{
				case JsonValueKind.Object:
					data = new JsonData();
					data.SetJsonType(JsonType.Object);
					foreach (JsonProperty property in element.EnumerateObject())
						data[property.Name] = Read(property.Value);
					return data;
				case JsonValueKind.Array:
					data = new JsonData();
					data.SetJsonType(JsonType.Array);
					foreach (JsonElement item in element.EnumerateArray())
						data.Add(Read(item));
					return data;
				case JsonValueKind.String:
					return new JsonData(element.GetString());
				case JsonValueKind.Number:
					string text = element.GetRawText();
					int i;
					long l;
					if (text.IndexOfAny(new[] { '.', 'e', 'E' }) < 0)
					{
						if (element.TryGetInt32(out i))
							return new JsonData(i);
						if (element.TryGetInt64(out l))
							return new JsonData(l);
					}
					return new JsonData(element.GetDouble());
				case JsonValueKind.True:
					return new JsonData(true);
				case JsonValueKind.False:
					return new JsonData(false);
				default:
					return null;
			}
		}

		private static void Write(Utf8JsonWriter writer, object obj)
		{
			switch (obj)
			{
				case null:
					writer.WriteNullValue();
					break;
				case JsonData data:
					WriteData(writer, data);
					break;
				case string s:
					writer.WriteStringValue(s);
					break;
				case bool b:
					writer.WriteBooleanValue(b);
					break;
				case double d:
					WriteDouble(writer, d.ToString("R", CultureInfo.InvariantCulture));
					break;
				case int or long:
					writer.WriteRawValue(Convert.ToString(obj, CultureInfo.InvariantCulture));
					break;
				case IDictionary dictionary:
					writer.WriteStartObject();
					foreach (DictionaryEntry entry in dictionary)
					{
						writer.WritePropertyName(Convert.ToString(entry.Key, CultureInfo.InvariantCulture));
						Write(writer, entry.Value);
					}
					writer.WriteEndObject();
					break;
				case IEnumerable list:
					writer.WriteStartArray();
					foreach (object item in list)
						Write(writer, item);
					writer.WriteEndArray();
					break;
				default:
					// Any other object throws here, where LitJson writes a custom object's public
					// fields and properties by reflection.
					throw new JsonException("Can't write a value of type " + obj.GetType());
			}
		}

		private static void WriteData(Utf8JsonWriter writer, JsonData data)
		{
			switch (data.GetJsonType())
			{
				case JsonType.Object:
					writer.WriteStartObject();
					foreach (var member in data.Members)
					{
						writer.WritePropertyName(member.Key);
						Write(writer, member.Value);
					}
					writer.WriteEndObject();
					break;
				case JsonType.Array:
					writer.WriteStartArray();
					foreach (JsonData item in data.Elements)
						Write(writer, item);
					writer.WriteEndArray();
					break;
				default:
					Write(writer, data.Value);
					break;
			}
		}

		// A double keeps a fraction mark, so it reads back as a double.
		private static void WriteDouble(Utf8JsonWriter writer, string text)
		{
			if (text.IndexOfAny(new[] { '.', 'E', 'e' }) < 0)
				text += ".0";
			writer.WriteRawValue(text);
		}

		// LitJson reads single-quoted strings too: turn them into double-quoted ones.
		private static string DoubleQuoted(string json)
		{
			if (json.IndexOf('\'') < 0)
				return json;
			StringBuilder sb = new StringBuilder(json.Length);
			char quote = '\0';
			for (int i = 0; i < json.Length; i++)
			{
				char c = json[i];
				if (quote == '\0')
				{
					if (c == '"' || c == '\'')
						quote = c;
					sb.Append(c == '\'' ? '"' : c);
				}
				else if (c == '\\' && i + 1 < json.Length)
				{
					char next = json[++i];
					if (next == '\'')
						sb.Append('\'');
					else
						sb.Append(c).Append(next);
				}
				else if (c == quote)
				{
					sb.Append('"');
					quote = '\0';
				}
				else if (c == '"')
					sb.Append("\\\"");
				else
					sb.Append(c);
			}
			return sb.ToString();
		}
	}
}
