/*
 * Reads typed values out of LitJson objects and falls back to the caller's default, and indents
 * LitJson data through System.Text.Json for logging. Every getter starts with Value, which gives
 * null for a null container, a non-object container or an absent key, so a missing field never
 * throws. Element conversion for ints, strings and raw nodes sits in TryConvert, which GetArray
 * and GetArrayOfArrays reach through ToList.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using LitJson;

// Typed reads from LitJson objects: a missing key, or a value of another type, gives the default.
public static class JSONUtil
{
    public static string Get(JsonData o, string key)
    {
        return Get(o, key, string.Empty);
    }

    public static string Get(JsonData o, string key, string def)
    {
        JsonData value = Value(o, key);
        return value != null && value.IsString ? (string)value : def;
    }

    public static int Get(JsonData o, string key, int def)
    {
        object value;
        // A long or double is narrowed to int by TryConvert, so 2.9 gives 2.
        return TryConvert(Value(o, key), typeof(int), out value) ? (int)value : def;
    }

    public static long Get(JsonData o, string key, long def)
    {
        JsonData value = Value(o, key);
        if (value == null) return def;
        // A double is truncated toward zero, and a string such as "5" still gives def.
        if (value.IsInt) return (int)value;
        if (value.IsLong) return (long)value;
        if (value.IsDouble) return (long)(double)value;
        return def;
    }

    public static bool Get(JsonData o, string key, bool def)
    {
        JsonData value = Value(o, key);
        return value != null && value.IsBoolean ? (bool)value : def;
    }

    public static JsonData Get(JsonData o, string key, JsonData def)
    {
        JsonData value = Value(o, key);
        // This gives back the raw node of any type, so only an absent key yields def.
        return value ?? def;
    }

    // An array of ints, strings or objects; def when missing or when an element has another type.
    public static List<T> GetArray<T>(JsonData o, string key, List<T> def)
    {
        return ToList<T>(Value(o, key)) ?? def;
    }

    public static List<List<int>> GetArrayOfArrays(JsonData o, string key, List<List<int>> def)
    {
        // The outer elements stay JsonData nodes, and each one is then converted to an int list.
        List<JsonData> arrays = ToList<JsonData>(Value(o, key));
        if (arrays == null) return def;
        List<List<int>> lists = new List<List<int>>();
        foreach (JsonData array in arrays)
        {
            List<int> list = ToList<int>(array);
            // One bad inner array, as in [[1,2],["x"]], discards the whole result and returns def.
            if (list == null) return def;
            lists.Add(list);
        }
        return lists;
    }

    // Indented JSON text, for logs.
    public static string GetPrettyJsonData(JsonData data)
    {
        if (data == null) return "null";
        // This goes through LitJson's ToJson text so that System.Text.Json can indent it; relaxed
        // escaping leaves non-ASCII characters unescaped.
        using (JsonDocument document = JsonDocument.Parse(data.ToJson()))
        using (MemoryStream stream = new MemoryStream())
        {
            using (Utf8JsonWriter writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
            {
                // The writer's using block must end before the stream is read, because disposing
                // flushes the bytes it has buffered.
                document.RootElement.WriteTo(writer);
            }
            return Encoding.UTF8.GetString(stream.ToArray());
        }
    }

    private static JsonData Value(JsonData o, string key)
    {
        if (o == null || !o.IsObject || !o.Keys.Contains(key)) return null;
        return o[key];
    }

    // null when it is no array or an element has another type.
    private static List<T> ToList<T>(JsonData array)
    {
        if (array == null || !array.IsArray) return null;
        List<T> list = new List<T>();
        for (int i = 0; i < array.Count; i++)
        {
            object item;
            if (!TryConvert(array[i], typeof(T), out item)) return null;
            list.Add((T)item);
        }
        return list;
    }

    private static bool TryConvert(JsonData value, System.Type type, out object result)
    {
        result = null;
        // The JsonData case comes before the null check, so any node passes, even null; a null
        // inner element then fails later in ToList.
        if (type == typeof(JsonData))
        {
            result = value;
            return true;
        }
        if (value == null) return false;
        if (type == typeof(int) && (value.IsInt || value.IsLong || value.IsDouble))
        {
            result = value.IsInt ? (int)value : value.IsLong ? (int)(long)value : (int)(double)value;
            return true;
        }
        if (type == typeof(string) && value.IsString)
        {
            result = (string)value;
            return true;
        }
        return false;
    }
}
