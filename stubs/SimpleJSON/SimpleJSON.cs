// Stand-in for the SimpleJSON library (JSON, JSONNode, JSONClass, JSONArray, JSONData), parsing and writing through System.Text.Json.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace SimpleJSON
{
	public class JSONNode
	{
		public virtual JSONNode this[string aKey]
		{
			get { return null; }
			set { }
		}

		public virtual string Value
		{
			get { return ""; }
		}

		public virtual void Add(string aKey, JSONNode aItem)
		{
		}

		public virtual JSONClass AsObject
		{
			get { return this as JSONClass; }
		}

		// Quoted, escaped JSON; a leaf is written as a JSON string.
		public override string ToString()
		{
			using (MemoryStream stream = new MemoryStream())
			{
				using (Utf8JsonWriter writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
				{
					Write(writer);
				}
				return Encoding.UTF8.GetString(stream.ToArray());
			}
		}

		internal virtual void Write(Utf8JsonWriter writer)
		{
			writer.WriteStringValue(Value);
		}

		public static implicit operator JSONNode(string s)
		{
			return new JSONData(s);
		}

		public static implicit operator string(JSONNode d)
		{
			return ReferenceEquals(d, null) ? null : d.Value;
		}

		// By reference, except that a missing member equals null.
		public static bool operator ==(JSONNode a, object b)
		{
			if (b == null && a is JSONLazyCreator)
				return true;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(JSONNode a, object b)
		{
			return !(a == b);
		}

		public override bool Equals(object obj)
		{
			return this == obj;
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
	}

	// A string, number or boolean: the value's text.
	public class JSONData : JSONNode
	{
		private string m_Data;

		public JSONData(string aData)
		{
			m_Data = aData ?? "";
		}

		public override string Value
		{
			get { return m_Data; }
		}
	}

	public class JSONArray : JSONNode
	{
		private readonly List<JSONNode> m_List = new List<JSONNode>();

		public override void Add(string aKey, JSONNode aItem)
		{
			m_List.Add(aItem);
		}

		internal override void Write(Utf8JsonWriter writer)
		{
			writer.WriteStartArray();
			foreach (JSONNode item in m_List)
				item.Write(writer);
			writer.WriteEndArray();
		}
	}

	public class JSONClass : JSONNode, IEnumerable<KeyValuePair<string, JSONNode>>
	{
		private readonly OrderedDictionary<string, JSONNode> m_Dict = new OrderedDictionary<string, JSONNode>();

		// A missing key gives a node that equals null and whose value is "".
		public override JSONNode this[string aKey]
		{
			get
			{
				JSONNode node;
				if (m_Dict.TryGetValue(aKey, out node))
					return node;
				return new JSONLazyCreator(this, aKey);
			}
			set { m_Dict[aKey] = value; }
		}

		public override void Add(string aKey, JSONNode aItem)
		{
			m_Dict[aKey] = aItem;
		}

		public IEnumerator<KeyValuePair<string, JSONNode>> GetEnumerator()
		{
			return m_Dict.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		internal override void Write(Utf8JsonWriter writer)
		{
			writer.WriteStartObject();
			foreach (KeyValuePair<string, JSONNode> member in m_Dict)
			{
				writer.WritePropertyName(member.Key);
				member.Value.Write(writer);
			}
			writer.WriteEndObject();
		}
	}

	// What a JSONClass gives for a missing key; setting through it creates the member.
	internal class JSONLazyCreator : JSONNode
	{
		private readonly JSONNode m_Node;
		private readonly string m_Key;

		public JSONLazyCreator(JSONNode aNode, string aKey)
		{
			m_Node = aNode;
			m_Key = aKey;
		}

		public override JSONNode this[string aKey]
		{
			get { return new JSONLazyCreator(this, aKey); }
			set { AsObject[aKey] = value; }
		}

		public override JSONClass AsObject
		{
			get
			{
				JSONClass created = new JSONClass();
				m_Node[m_Key] = created;
				return created;
			}
		}

		public override string ToString()
		{
			return "";
		}
	}

	public static class JSON
	{
		// An object or array document gives its tree; anything else (a bare value, text that is not JSON) gives null.
		public static JSONNode Parse(string aJSON)
		{
			if (string.IsNullOrWhiteSpace(aJSON))
				return null;
			try
			{
				using (JsonDocument document = JsonDocument.Parse(aJSON, new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true }))
				{
					JsonValueKind kind = document.RootElement.ValueKind;
					if (kind != JsonValueKind.Object && kind != JsonValueKind.Array)
						return null;
					return Read(document.RootElement);
				}
			}
			catch (JsonException)
			{
				return null;
			}
		}

		private static JSONNode Read(JsonElement element)
		{
			JSONNode node;
			switch (element.ValueKind)
			{
				case JsonValueKind.Object:
					node = new JSONClass();
					foreach (JsonProperty property in element.EnumerateObject())
						node.Add(property.Name, Read(property.Value));
					return node;
				case JsonValueKind.Array:
					node = new JSONArray();
					foreach (JsonElement item in element.EnumerateArray())
						node.Add(null, Read(item));
					return node;
				case JsonValueKind.String:
					return new JSONData(element.GetString());
				default:
					// Numbers, true, false and null keep their text, as SimpleJSON's tokens do.
					return new JSONData(element.GetRawText());
			}
		}
	}
}
