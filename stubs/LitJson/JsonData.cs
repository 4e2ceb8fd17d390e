// Stand-in for the LitJson library's JsonData and JsonType: an ordered JSON tree, written through System.Text.Json.
using System;
using System.Collections;
using System.Collections.Generic;

namespace LitJson
{
	public enum JsonType
	{
		Object,
		Array,
		String,
		Int,
		Long,
		Double,
		Boolean
	}

	public class JsonData : IEnumerable
	{
		private JsonType type;
		private object value;
		private OrderedDictionary<string, JsonData> inst_object;
		private List<JsonData> inst_array;

		/// <summary>
		/// A JsonData made here reports JsonType.Object, the enum's first value, yet holds no
		/// dictionary until SetJsonType runs, so indexing, Count or Add throw; LitJson's fresh
		/// JsonData has type None and turns into an object or array on first use.
		/// </summary>
		public JsonData()
		{
		}

		public JsonData(bool boolean)
		{
			type = JsonType.Boolean;
			value = boolean;
		}

		public JsonData(int number)
		{
			type = JsonType.Int;
			value = number;
		}

		public JsonData(long number)
		{
			type = JsonType.Long;
			value = number;
		}

		public JsonData(double number)
		{
			type = JsonType.Double;
			value = number;
		}

		public JsonData(string str)
		{
			type = JsonType.String;
			value = str;
		}

		public bool IsObject { get { return type == JsonType.Object; } }
		public bool IsArray { get { return type == JsonType.Array; } }
		public bool IsString { get { return type == JsonType.String; } }
		public bool IsInt { get { return type == JsonType.Int; } }
		public bool IsLong { get { return type == JsonType.Long; } }
		public bool IsDouble { get { return type == JsonType.Double; } }
		public bool IsBoolean { get { return type == JsonType.Boolean; } }

		public JsonType GetJsonType()
		{
			return type;
		}

		// Called on a fresh JsonData only, to make it an object or an array.
		public void SetJsonType(JsonType newType)
		{
			type = newType;
			inst_object = newType == JsonType.Object ? new OrderedDictionary<string, JsonData>() : null;
			inst_array = newType == JsonType.Array ? new List<JsonData>() : null;
		}

		public int Count
		{
			get
			{
				if (type == JsonType.Object)
					return inst_object.Count;
				if (type == JsonType.Array)
					return inst_array.Count;
				throw new InvalidOperationException("Instance of JsonData is not a collection");
			}
		}

		public ICollection<string> Keys
		{
			get { return EnsureObject().Keys; }
		}

		// A missing key throws KeyNotFoundException, as LitJson's dictionary does.
		public JsonData this[string prop_name]
		{
			get { return EnsureObject()[prop_name]; }
			set { EnsureObject()[prop_name] = value; }
		}

		// On an object, the index-th member value in insertion order.
		public JsonData this[int index]
		{
			get
			{
				if (type == JsonType.Object)
					return inst_object.GetAt(index).Value;
				return EnsureArray()[index];
			}
			set
			{
				if (type == JsonType.Object)
					inst_object.SetAt(index, value);
				else
					EnsureArray()[index] = value;
			}
		}

		public int Add(object item)
		{
			List<JsonData> list = EnsureArray();
			list.Add((JsonData)item);
			return list.Count - 1;
		}

		public string ToJson()
		{
			return JsonMapper.ToJson(this);
		}

		public override string ToString()
		{
			switch (type)
			{
				case JsonType.Object: return "JsonData object";
				case JsonType.Array: return "JsonData array";
				case JsonType.String: return (string)value;
				default: return value.ToString();
			}
		}

		// Element values, each a JsonData (a string element too), as LitJson's.
		IEnumerator IEnumerable.GetEnumerator()
		{
			IEnumerable<JsonData> items;
			if (type == JsonType.Object)
				items = inst_object.Values;
			else if (type == JsonType.Array)
				items = inst_array;
			else
				throw new InvalidOperationException("Instance of JsonData is not a collection");
			foreach (JsonData item in items)
				yield return item;
		}

		internal IEnumerable<KeyValuePair<string, JsonData>> Members
		{
			get { return inst_object; }
		}

		internal IEnumerable<JsonData> Elements
		{
			get { return inst_array; }
		}

		internal object Value
		{
			get { return value; }
		}

		private OrderedDictionary<string, JsonData> EnsureObject()
		{
			if (type != JsonType.Object)
				throw new InvalidOperationException("Instance of JsonData is not a dictionary");
			return inst_object;
		}

		private List<JsonData> EnsureArray()
		{
			if (type != JsonType.Array)
				throw new InvalidOperationException("Instance of JsonData is not a list");
			return inst_array;
		}

		/// <summary>
		/// Only strings convert implicitly here; LitJson also converts bool, int, long and double
		/// implicitly.
		/// </summary>
		public static implicit operator JsonData(string data)
		{
			return new JsonData(data);
		}

		public static explicit operator bool(JsonData data)
		{
			return (bool)data.value;
		}

		public static explicit operator int(JsonData data)
		{
			if (data.type == JsonType.Int)
				return (int)data.value;
			if (data.type == JsonType.Long)
				return (int)(long)data.value;
			throw new InvalidCastException("Instance of JsonData doesn't hold an int");
		}

		public static explicit operator long(JsonData data)
		{
			return (long)data.value;
		}

		public static explicit operator double(JsonData data)
		{
			return (double)data.value;
		}

		public static explicit operator string(JsonData data)
		{
			if (data.type != JsonType.String)
				throw new InvalidCastException("Instance of JsonData doesn't hold a string");
			return (string)data.value;
		}
	}
}
