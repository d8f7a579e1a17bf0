// Stand-in for the JSONObject library (Defective Studios): a JSON tree parsed and written through System.Text.Json.
using System.Collections.Generic;
using System.IO;
using System.Text.Encodings.Web;
using System.Text.Json;
using UnityEngine;

public class JSONObject
{
	public enum Type { NULL, STRING, NUMBER, OBJECT, ARRAY, BOOL, BAKED }

	public Type type = Type.NULL;
	public List<JSONObject> list;
	public List<string> keys;
	public string str;
	public float n;
	public bool b;
	double number;

	public JSONObject()
	{
	}

	public JSONObject(Type t)
	{
		type = t;
		if (t == Type.ARRAY || t == Type.OBJECT)
			list = new List<JSONObject>();
		if (t == Type.OBJECT)
			keys = new List<string>();
	}

	public JSONObject(string str)
	{
		if (string.IsNullOrEmpty(str))
			return;
		try
		{
			using (JsonDocument doc = JsonDocument.Parse(str))
				Read(doc.RootElement);
		}
		catch (JsonException)
		{
			Debug.LogWarning("improper JSON formatting:" + str);
		}
	}

	public bool IsNull { get { return type == Type.NULL; } }
	public bool IsArray { get { return type == Type.ARRAY; } }

	public JSONObject this[int index] { get { return list.Count > index ? list[index] : null; } }
	public JSONObject this[string index] { get { return GetField(index); } }

	public JSONObject GetField(string name)
	{
		if (type == Type.OBJECT)
			for (int i = 0; i < keys.Count; i++)
				if (keys[i] == name)
					return list[i];
		return null;
	}

	public void Add(int val)
	{
		Add(Number(val));
	}

	public void Add(JSONObject obj)
	{
		if (obj == null)
			return;
		if (type != Type.ARRAY)
		{
			type = Type.ARRAY;
			if (list == null)
				list = new List<JSONObject>();
		}
		list.Add(obj);
	}

	public void AddField(string name, int val)
	{
		AddField(name, Number(val));
	}

	public void AddField(string name, string val)
	{
		AddField(name, new JSONObject(Type.STRING) { str = val });
	}

	public void AddField(string name, JSONObject obj)
	{
		if (obj == null)
			return;
		if (type != Type.OBJECT)
		{
			if (keys == null)
				keys = new List<string>();
			if (type == Type.ARRAY)
				for (int i = 0; i < list.Count; i++)
					keys.Add(i.ToString());
			else if (list == null)
				list = new List<JSONObject>();
			type = Type.OBJECT;
		}
		keys.Add(name);
		list.Add(obj);
	}

	public override string ToString()
	{
		using (MemoryStream stream = new MemoryStream())
		{
			using (Utf8JsonWriter writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
				Write(writer);
			return System.Text.Encoding.UTF8.GetString(stream.ToArray());
		}
	}

	static JSONObject Number(double val)
	{
		return new JSONObject(Type.NUMBER) { number = val, n = (float)val };
	}

	void Read(JsonElement e)
	{
		switch (e.ValueKind)
		{
			case JsonValueKind.Object:
				type = Type.OBJECT;
				list = new List<JSONObject>();
				keys = new List<string>();
				foreach (JsonProperty p in e.EnumerateObject())
				{
					JSONObject child = new JSONObject();
					child.Read(p.Value);
					keys.Add(p.Name);
					list.Add(child);
				}
				break;
			case JsonValueKind.Array:
				type = Type.ARRAY;
				list = new List<JSONObject>();
				foreach (JsonElement item in e.EnumerateArray())
				{
					JSONObject child = new JSONObject();
					child.Read(item);
					list.Add(child);
				}
				break;
			case JsonValueKind.String:
				type = Type.STRING;
				str = e.GetString();
				break;
			case JsonValueKind.Number:
				type = Type.NUMBER;
				number = e.GetDouble();
				n = (float)number;
				break;
			case JsonValueKind.True:
			case JsonValueKind.False:
				type = Type.BOOL;
				b = e.ValueKind == JsonValueKind.True;
				break;
		}
	}

	void Write(Utf8JsonWriter w)
	{
		switch (type)
		{
			case Type.OBJECT:
				w.WriteStartObject();
				for (int i = 0; i < list.Count; i++)
				{
					w.WritePropertyName(keys[i]);
					list[i].Write(w);
				}
				w.WriteEndObject();
				break;
			case Type.ARRAY:
				w.WriteStartArray();
				foreach (JSONObject item in list)
					item.Write(w);
				w.WriteEndArray();
				break;
			case Type.STRING: w.WriteStringValue(str); break;
			// Writes the private double, so a value put into the public n by hand is not written;
			// the library writes a number from its public fields.
			case Type.NUMBER: w.WriteNumberValue(number); break;
			case Type.BOOL: w.WriteBooleanValue(b); break;
			case Type.BAKED: w.WriteRawValue(str); break;
			default: w.WriteNullValue(); break;
		}
	}
}
