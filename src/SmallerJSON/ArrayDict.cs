/*
 * The dictionary the parser builds for each JSON object: entries kept in one list, in the order
 * they came, and found by a linear search, which costs less memory than a hash table and is as
 * quick for the few keys a reply object has. Reading a key that is not there gives null.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace SmallerJSON
{
	public class ArrayDict : IDictionary<string, object>
	{
		readonly List<KeyValuePair<string, object>> _entries = new List<KeyValuePair<string, object>>();

		/// <summary>
		/// Appends without looking for the key first: the parser's keys come from one object.
		/// </summary>
		public void AddUnchecked(string key, object value)
		{
			_entries.Add(new KeyValuePair<string, object>(key, value));
		}

		int IndexOf(string key)
		{
			for (int i = 0; i < _entries.Count; ++i)
			{
				if (_entries[i].Key == key)
					return i;
			}
			return -1;
		}

		public object this[string key]
		{
			get
			{
				int i = IndexOf(key);
				return i < 0 ? null : _entries[i].Value;
			}
			set
			{
				int i = IndexOf(key);
				if (i < 0)
					AddUnchecked(key, value);
				else
					_entries[i] = new KeyValuePair<string, object>(key, value);
			}
		}

		public ICollection<string> Keys => _entries.ConvertAll(e => e.Key);
		public ICollection<object> Values => _entries.ConvertAll(e => e.Value);
		public int Count => _entries.Count;
		public bool IsReadOnly => false;

		public void Add(string key, object value)
		{
			if (ContainsKey(key))
				throw new ArgumentException("Key already present: " + key);
			AddUnchecked(key, value);
		}

		public void Add(KeyValuePair<string, object> item) => Add(item.Key, item.Value);
		public void Clear() => _entries.Clear();
		public bool Contains(KeyValuePair<string, object> item) => _entries.Contains(item);
		public bool ContainsKey(string key) => IndexOf(key) >= 0;
		public void CopyTo(KeyValuePair<string, object>[] array, int index) => _entries.CopyTo(array, index);
		public bool Remove(KeyValuePair<string, object> item) => _entries.Remove(item);
		public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _entries.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

		public bool Remove(string key)
		{
			int i = IndexOf(key);
			if (i < 0)
				return false;
			_entries.RemoveAt(i);
			return true;
		}

		public bool TryGetValue(string key, out object value)
		{
			int i = IndexOf(key);
			value = i < 0 ? null : _entries[i].Value;
			return i >= 0;
		}
	}
}
