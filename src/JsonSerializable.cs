/*
 * The game's data layer. Each model lists its fields once, in Serialize(IStreamSerializer), and the
 * same method serves three streams: LoadStream fills the fields from a server reply (the
 * dictionaries, List<object>, long, double, string, bool and null that SmallerJSON and MiniJSON
 * build), SaveStream writes them out as such a dictionary, and DeleteStream removes the children a
 * "delete" reply names. Every Serialize call answers whether its key was in the reply.
 * Loading merges or replaces lists as ListMode says: in kMerge, a list whose elements carry an
 * "id" field keeps its elements and updates the ones the reply names by id, adding the others; any
 * other list, and every list in kReplace, becomes what the reply holds (elements with a known id
 * are still updated in place, so the objects other code holds stay the same). An object that holds
 * an id other than the one the reply gives is another object: it is read afresh, not merged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

public static class JsonSerializable {

	public enum ListMode { kMerge, kReplace }

	public interface ISerializable {
		void Serialize(IStreamSerializer s);
	}

	public interface IDeletable {
		void AfterDelete();
	}

	public interface IStreamSerializer {
		bool isLoading { get; }
		bool isSaving { get; }
		ListMode Mode { get; }
		bool HasKey(string key);
		object GetValue(string key);
		bool Serialize<T>(string key, ref T value);
		bool SerializeInline<T>(string key, ref T value) where T : struct, ISerializable;
		bool SerializeEnum<T>(string key, ref T value) where T : struct, Enum;
		bool SerializeTimestamp(string key, ref Timestamp value);
		bool SerializeTimestamp(string key, ref BFF.Timestamp value);
		bool SerializeList<L>(string key, ref L list) where L : IList;
		bool SerializeArray<T>(string key, ref T[] array);
		bool SerializeDictionary<V>(string key, ref Dictionary<string, V> dict);
		bool SerializePolymorphic<T>(string key, ref T value, Func<IDictionary<string, object>, T> factory) where T : class, ISerializable;
		bool SerializePolymorphicList<T>(string key, ref List<T> list, Func<IDictionary<string, object>, T> factory) where T : class, ISerializable;
	}

	public static void Deserialize(ISerializable obj, IDictionary<string, object> dict, ListMode mode = ListMode.kMerge) {
		if (obj != null && dict != null) {
			obj.Serialize(new LoadStream(dict, mode));
		}
	}

	public static Dictionary<string, object> Serialize(ISerializable obj) {
		var stream = new SaveStream();
		obj.Serialize(stream);
		return stream.data;
	}

	/// <summary>
	/// Removes from obj what a "delete" reply names: an entry holding only an id removes that
	/// element from its list, or that object from its field, and calls its AfterDelete; a fuller
	/// entry names children of that element.
	/// </summary>
	public static void Delete(ISerializable obj, IDictionary<string, object> dict) {
		if (obj != null && dict != null) {
			obj.Serialize(new DeleteStream(dict));
		}
	}

	/// <summary>
	/// Shared plumbing: every typed call boxes its field and goes through Visit.
	/// </summary>
	public abstract class StreamBase : IStreamSerializer {
		public virtual bool isLoading { get { return false; } }
		public virtual bool isSaving { get { return false; } }
		public ListMode Mode { get; protected set; }
		public virtual bool HasKey(string key) { return false; }
		public virtual object GetValue(string key) { return null; }

		protected abstract bool Visit(string key, Type type, ref object value, Func<IDictionary<string, object>, object> factory);

		bool Typed<T>(string key, ref T value, Func<IDictionary<string, object>, object> factory = null) {
			object boxed = value;
			if (!Visit(key, typeof(T), ref boxed, factory)) {
				return false;
			}
			value = (T)boxed;
			return true;
		}

		public bool Serialize<T>(string key, ref T value) { return Typed(key, ref value); }
		public bool SerializeInline<T>(string key, ref T value) where T : struct, ISerializable { return Typed(key, ref value); }
		public bool SerializeEnum<T>(string key, ref T value) where T : struct, Enum { return Typed(key, ref value); }
		public bool SerializeTimestamp(string key, ref Timestamp value) { return Typed(key, ref value); }
		public bool SerializeTimestamp(string key, ref BFF.Timestamp value) { return Typed(key, ref value); }
		public bool SerializeList<L>(string key, ref L list) where L : IList { return Typed(key, ref list); }
		public bool SerializeArray<T>(string key, ref T[] array) { return Typed(key, ref array); }
		public bool SerializeDictionary<V>(string key, ref Dictionary<string, V> dict) { return Typed(key, ref dict); }

		public bool SerializePolymorphic<T>(string key, ref T value, Func<IDictionary<string, object>, T> factory) where T : class, ISerializable {
			return Typed(key, ref value, dict => factory(dict));
		}

		public bool SerializePolymorphicList<T>(string key, ref List<T> list, Func<IDictionary<string, object>, T> factory) where T : class, ISerializable {
			return Typed(key, ref list, dict => factory(dict));
		}
	}

	/// <summary>
	/// Reads a reply into the fields. Numbers convert to the field's type, enums come by name or
	/// number, a Timestamp from seconds from now, a DateTime from its round-trip text, and a value
	/// that is neither serializable nor a collection (Vector2, ...) from an object by field name or an
	/// array in field order. A null in the reply leaves the field as it is.
	/// </summary>
	public class LoadStream : StreamBase {
		readonly IDictionary<string, object> _dict;

		public LoadStream(IDictionary<string, object> dict, ListMode mode) {
			_dict = dict;
			Mode = mode;
		}

		public override bool isLoading { get { return true; } }
		public override bool HasKey(string key) { return _dict.ContainsKey(key); }

		public override object GetValue(string key) {
			object value;
			_dict.TryGetValue(key, out value);
			return value;
		}

		protected override bool Visit(string key, Type type, ref object value, Func<IDictionary<string, object>, object> factory) {
			object raw;
			if (!_dict.TryGetValue(key, out raw)) {
				return false;
			}
			value = Read(raw, type, value, factory);
			return true;
		}

		object Read(object raw, Type type, object existing, Func<IDictionary<string, object>, object> factory) {
			if (raw == null) {
				return existing;
			}
			type = Nullable.GetUnderlyingType(type) ?? type;
			if (type.IsInstanceOfType(raw)) {
				return raw;
			}
			var dict = raw as IDictionary<string, object>;
			var list = raw as IList;
			if (type == typeof(Timestamp)) {
				return Timestamp.FromOffset(Convert.ToSingle(raw, CultureInfo.InvariantCulture));
			}
			if (type == typeof(BFF.Timestamp)) {
				return new BFF.Timestamp(Timestamp.FromOffset(Convert.ToSingle(raw, CultureInfo.InvariantCulture)));
			}
			if (type.IsEnum) {
				if (raw is string) {
					object parsed;
					return Enum.TryParse(type, (string)raw, true, out parsed) ? parsed : existing;
				}
				return Enum.ToObject(type, Convert.ToInt64(raw, CultureInfo.InvariantCulture));
			}
			if (type == typeof(DateTime)) {
				return DateTime.Parse(Convert.ToString(raw, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
			}
			if (type.IsPrimitive || type == typeof(string) || type == typeof(decimal)) {
				return Convert.ChangeType(raw, type, CultureInfo.InvariantCulture);
			}
			if (factory != null || typeof(ISerializable).IsAssignableFrom(type)) {
				if (dict == null) {
					return existing;
				}
				if (existing != null && !SameId(existing, dict) && Convert.ToInt64(IdField(existing.GetType()).GetValue(existing), CultureInfo.InvariantCulture) != 0) {
					existing = null;   // another object than the one held (an event's next stage's quest): read afresh
				}
				if (factory != null && (existing == null || !SameId(existing, dict))) {
					existing = factory(dict);
				}
				var obj = existing ?? Activator.CreateInstance(type, true);
				((ISerializable)obj).Serialize(new LoadStream(dict, Mode));
				return obj;
			}
			if (list != null && (type.IsArray || typeof(IList).IsAssignableFrom(type))) {
				return ReadList(list, type, existing as IList, factory);
			}
			if (dict != null && typeof(IDictionary).IsAssignableFrom(type)) {
				var args = type.GetGenericArguments();
				var target = (existing != null && Mode == ListMode.kMerge) ? (IDictionary)existing : (IDictionary)Activator.CreateInstance(type);
				foreach (var pair in dict) {
					var k = Read(pair.Key, args[0], null, null);
					target[k] = Read(pair.Value, args[1], target.Contains(k) ? target[k] : null, null);
				}
				return target;
			}
			// A plain value such as a Vector2: public fields by name, or in order from an array.
			var plain = existing ?? Activator.CreateInstance(type);
			var fields = type.GetFields(BindingFlags.Public | BindingFlags.Instance);
			for (int i = 0; i < fields.Length; ++i) {
				object fieldRaw = null;
				if (dict != null) {
					dict.TryGetValue(fields[i].Name, out fieldRaw);
				} else if (list != null && i < list.Count) {
					fieldRaw = list[i];
				}
				if (fieldRaw != null) {
					fields[i].SetValue(plain, Read(fieldRaw, fields[i].FieldType, fields[i].GetValue(plain), null));
				}
			}
			return plain;
		}

		object ReadList(IList raw, Type type, IList existing, Func<IDictionary<string, object>, object> factory) {
			var elementType = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
			var merging = Mode == ListMode.kMerge && existing != null && IdField(elementType) != null;
			IList result;
			if (type.IsArray) {
				result = new ArrayList();
				if (merging) {
					((ArrayList)result).AddRange(existing);
				}
			} else {
				result = merging ? existing : (IList)Activator.CreateInstance(type);
			}
			for (int i = 0; i < raw.Count; ++i) {
				var old = FindById(existing, raw[i] as IDictionary<string, object>);
				var value = Read(raw[i], elementType, old, factory);
				if (!merging || old == null) {
					result.Add(value);
				}
			}
			return type.IsArray ? ((ArrayList)result).ToArray(elementType) : result;
		}
	}

	/// <summary>
	/// Writes the fields into a dictionary that MiniJSON turns into text: enums by name, a
	/// Timestamp as seconds from now (-1 when unset), a DateTime as round-trip text.
	/// </summary>
	public class SaveStream : StreamBase {
		public readonly Dictionary<string, object> data = new Dictionary<string, object>();

		public override bool isSaving { get { return true; } }

		protected override bool Visit(string key, Type type, ref object value, Func<IDictionary<string, object>, object> factory) {
			data[key] = Write(value);
			return true;
		}

		static object Write(object value) {
			if (value is BFF.Timestamp) {
				value = (Timestamp)(BFF.Timestamp)value;
			}
			if (value == null || value is string || value is bool || value is decimal || value.GetType().IsPrimitive) {
				return value;
			}
			if (value is Enum) {
				return value.ToString();
			}
			if (value is Timestamp) {
				var time = (Timestamp)value;
				return time.IsDefined ? time.SecondsFromNow : -1f;
			}
			if (value is DateTime) {
				return ((DateTime)value).ToString("o", CultureInfo.InvariantCulture);
			}
			if (value is ISerializable) {
				return JsonSerializable.Serialize((ISerializable)value);
			}
			var result = new Dictionary<string, object>();
			if (value is IDictionary) {
				foreach (DictionaryEntry entry in (IDictionary)value) {
					result[Convert.ToString(entry.Key, CultureInfo.InvariantCulture)] = Write(entry.Value);
				}
				return result;
			}
			if (value is IEnumerable) {
				var list = new List<object>();
				foreach (var element in (IEnumerable)value) {
					list.Add(Write(element));
				}
				return list;
			}
			foreach (var field in value.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance)) {
				result[field.Name] = Write(field.GetValue(value));
			}
			return result;
		}
	}

	/// <summary>
	/// Walks a "delete" reply: only lists, arrays and nested objects that the reply names are
	/// touched, and only those calls answer true.
	/// </summary>
	public class DeleteStream : StreamBase {
		readonly IDictionary<string, object> _dict;

		public DeleteStream(IDictionary<string, object> dict) {
			_dict = dict;
		}

		protected override bool Visit(string key, Type type, ref object value, Func<IDictionary<string, object>, object> factory) {
			object raw;
			if (!_dict.TryGetValue(key, out raw) || value == null) {
				return false;
			}
			var child = raw as IDictionary<string, object>;
			if (child != null && value is ISerializable) {
				if (child.Count == 1 && !type.IsValueType && FindById(new[] { value }, child) != null) {
					var deletable = value as IDeletable;
					value = null;
					if (deletable != null) {
						deletable.AfterDelete();
					}
				} else {
					Delete((ISerializable)value, child);
				}
				return true;
			}
			var entries = raw as IList;
			var list = value as IList;
			if (entries == null || list == null) {
				return false;
			}
			var array = value as Array;
			if (array != null) {
				list = new ArrayList(array);
			}
			foreach (var entry in entries) {
				var entryDict = entry as IDictionary<string, object>;
				var element = FindById(list, entryDict);
				if (element == null) {
					continue;
				}
				if (entryDict.Count == 1) {
					list.Remove(element);
					var deletable = element as IDeletable;
					if (deletable != null) {
						deletable.AfterDelete();
					}
				} else {
					Delete(element as ISerializable, entryDict);
				}
			}
			if (array != null) {
				value = ((ArrayList)list).ToArray(type.GetElementType());
			}
			return true;
		}
	}

	static FieldInfo IdField(Type type) {
		return type.GetField("id", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
	}

	static bool SameId(object obj, IDictionary<string, object> dict) {
		object id;
		var field = IdField(obj.GetType());
		if (field == null || !dict.TryGetValue("id", out id) || id == null) {
			return true;
		}
		return Convert.ToInt64(field.GetValue(obj), CultureInfo.InvariantCulture) == Convert.ToInt64(id, CultureInfo.InvariantCulture);
	}

	static object FindById(IList list, IDictionary<string, object> dict) {
		if (list == null || dict == null || !dict.ContainsKey("id")) {
			return null;
		}
		foreach (var element in list) {
			if (element != null && IdField(element.GetType()) != null && SameId(element, dict)) {
				return element;
			}
		}
		return null;
	}
}
