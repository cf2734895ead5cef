/*
 * Flattens MiniJSON output into one dictionary keyed by dotted paths: object members add their
 * key, list items add "(elem)" plus the index, and leaves store their value. A null parse result
 * is logged and returns null.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class JSONUtil
{
	public static Dictionary<string, object> Parse(string json)
	{
		var parsed = MiniJSON.Json.Deserialize(json);
		return Parse(parsed);
	}

	public static Dictionary<string, object> Parse(object parsed)
	{
		if (parsed == null)
		{
			Debug.Log("Json string not parsed to dictionary");
			return null;
		}

		string path = string.Empty;
		Dictionary<string, object> values = new Dictionary<string, object>();

		Parse(parsed, ref values, path);

		return values;
	}

	/// <summary>
	/// Example: {"a":{"b":[5,6]}} gives "a.b.(elem)0" = 5 and "a.b.(elem)1" = 6. Empty objects or
	/// lists add nothing, a top-level scalar uses the empty key, and a repeated path keeps the last
	/// value.
	/// </summary>
	private static void Parse(object json, ref Dictionary<string, object> values, string path)
	{
		IList list = json as IList;
		IDictionary dict = json as IDictionary;
		if (dict != null)
		{
			foreach (var key in dict.Keys)
			{
                string currentPath = path;
                if (currentPath != string.Empty)
                {
                    currentPath += ".";
                }
				currentPath += key.ToString();

				Parse(dict[key], ref values, currentPath);
			}
		}
		else if (list != null)
		{
			for (int i = 0; i < list.Count; i++)
			{
                string currentPath = path;
                if (currentPath != string.Empty)
                {
			        currentPath += ".";
                }
				currentPath += "(elem)" + i;

				Parse(list[i], ref values, currentPath);
			}
		}
		else
		{
			if (values.ContainsKey(path))
			{
				values[path] = json;
			}
			else
			{
				values.Add(path, json);
			}
		}
	}
}
