/*
 * Loads tab-separated tables from Resources into keyed maps of records whose fields are set by
 * reflection. The first line names the fields: blank or '#'-prefixed columns are ignored, and a
 * '!'-prefixed one is the key. Every later line becomes one record, with each cell parsed by
 * ValueParse into its field's type. DataMap keeps one static map per record type, and TableDataMap
 * keeps one map per table name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;

[AttributeUsage(AttributeTargets.Field)]
public class EscapeTextAttribute : Attribute { }

/// <summary>
/// Records are keyed by the parsed value of the key column; a later line with the same key replaces
/// the earlier record.
/// </summary>
public abstract class BaseDataMap<TKey, TValue> where TValue : new() {
	Dictionary<TKey, TValue> map = new Dictionary<TKey, TValue>();
	string dataName;

	protected BaseDataMap(string _dataName) {
		dataName = _dataName;
		// A missing file, as for an unknown table, gives an empty map.
		LoadAsset(Resources.Load<TextAsset>(string.Format("Data/{0}", dataName))?.text ?? string.Empty);
	}

	void LoadAsset(string text) {
			Action<string> _read;
			// The first line read is the header; the delegate then replaces itself with a row
			// reader, so every later line is parsed as data.
			_read = _fl=> {
				var _names = _fl.TrimEnd().Split('\t');
				// Without a '!' column the key is column 0, and with several the last wins; if the
				// key column is ignored, no record is stored.
				int keyIdx = 0;
				var _fields = new FieldInfo[_names.Length];
				for(int i = 0; i < _names.Length; i++) {
					if(_names[i] == string.Empty || _names[i][0] == '#') {
						_fields[i] = null;
						continue;
					}
					if(_names[i][0] == '!') {
						_names[i] = _names[i].Substring(1);
						keyIdx = i;
					}
					// A name matching no public field gives null, so that column is skipped like a
					// '#' one.
					_fields[i] = typeof(TValue).GetField(_names[i]);
				}

				_read = _dl=> {
					var _val = new TValue();
					var _vals = _dl.Split('\t');
					for(int i = 0; i < _fields.Length; i++) {
						if(_fields[i] == null) {
							continue;
						}
						var _valText = i >= _vals.Length ? string.Empty : _vals[i];
						bool escaped = _fields[i].GetCustomAttributes(typeof(EscapeTextAttribute), true).Length > 0;
						var _data = ValueParse.ParseItem(escaped ? Regex.Unescape(_valText) : _valText, _fields[i].FieldType);
						if(i == keyIdx) {
							// The record is stored before its remaining fields are set; the same
							// instance is filled in afterwards.
							map[((TKey)_data)] = _val;
						}
						_fields[i].SetValue(_val, _data);
					}
				};
			};
			
			// Empty lines and lines starting with '##' are dropped; a single '#' only matters in
			// header column names.
			foreach(var _l in text.Split('\n').Select(s => s.TrimEnd('\r')).Where(s => s.Length > 0 && !s.StartsWith("##"))) {
				_read(_l);
			}
	}

	public TValue this[TKey key] {
		get {
			TValue val;
			// An unknown key returns default(TValue), which is null for classes, and warns only in
			// play mode.
			if(!map.TryGetValue(key, out val)) {
				if(Application.isPlaying) {
					Debug.LogWarning(string.Format("Record \"{1}\" doesn't exist in \"{0}\".", dataName, key.ToString()));
				}
			};
			return val;
		}
	}

	public TValue NonemptyGet(TKey key) {
		var ret = this[key];
		if(ret == null) {
			ret = new TValue();
		}
		return ret;
	}

	public bool Contains(TKey key) {
		return map.ContainsKey(key);
	}

	public IEnumerable<TKey> keys { get { return map.Keys; } }

	public IEnumerable<TValue> values { get { return map.Values; } }
}

public class DataMap<TKey, TValue> : BaseDataMap<TKey, TValue> where TValue : new() {
	DataMap() : base(typeof(TValue).Name) {}
	public static readonly DataMap<TKey, TValue> data = new DataMap<TKey, TValue>();
}

public class TableDataMap<TableKey, Tkey, TValue> where TValue : new() {
	Dictionary<TableKey, TableData<Tkey, TValue>> map = new Dictionary<TableKey, TableData<Tkey, TValue>>();

	public TableDataMap(IEnumerable<TableKey> tables) {
		foreach(var _table in tables) {
			map[_table] = new TableData<Tkey, TValue>(_table.ToString());
		}
	}

	public TableData<Tkey, TValue> this[TableKey key] {
		get {
			TableData<Tkey, TValue> ret = null;
			if(!map.TryGetValue(key, out ret)) {
				Debug.LogError(string.Format("Table \"{1}\" doesn't exist as \"{0}\".", typeof(TableKey).Name, key));
			};
			// A missing table is logged and replaced by a fresh TableData with an empty table
			// name, so callers never receive null.
			return ret ?? new TableData<Tkey, TValue>(string.Empty);
		}
	}

	public bool Contains(TableKey key) {
		return map.ContainsKey(key);
	}

	public IEnumerable<TableKey> keys { get { return map.Keys; } }

	public IEnumerable<TableData<Tkey, TValue>> values { get { return map.Values; } }
}

public class TableData<TKey, TValue> : BaseDataMap<TKey, TValue> where TValue : new() {
	public TableData(string tableName) : base(typeof(TValue).Name + "/" + tableName) { }
}

public static class ValueParse {
	public static object ParseItem(string str, Type type) {
		if(type == typeof(string)) {
			return str;
		}
		if(str == string.Empty) {
			// Empty cells give a default instance for value types and types with a parameterless
			// constructor, and null otherwise.
			return type.IsValueType || type.GetConstructor(new Type[0]) != null ? Activator.CreateInstance(type) : null;
		}
		if(type.IsEnum) {
			try {
				return Enum.Parse(type, str, true);
			} catch {
				Debug.LogError(string.Format("Can't parse \"{0}\" as {1}", str, type.Name));
				return 0;
			}
		}
		// A static TryParse(string, out T) is preferred; on failure it logs and returns whatever
		// the out slot holds.
		var parser = type.GetMethod("TryParse", new Type[]{typeof(string), type.MakeByRefType()});
		if(parser != null && parser.IsStatic) {
			var _p = new object[]{str, type.IsValueType ? Activator.CreateInstance(type) : null};
			if(!((bool)parser.Invoke(null, _p))) {
				Debug.LogError(string.Format("Can't parse \"{0}\" as {1}", str, type.Name));
			}
			return _p[1];
		}

		parser = type.GetMethod("Parse", new Type[]{typeof(string)});
		if(parser != null) {
			if(parser.IsStatic) {
				return parser.Invoke(null, new object[]{str});
			} else {
				var _p = Activator.CreateInstance(type);
				parser.Invoke(_p, new object[]{str});
				return _p;
			}
		}

		if(type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) {
			var argument = type.GetGenericArguments()[0];
			var answer = Activator.CreateInstance(type);
			var add = type.GetMethod("Add");
			// Lists are ';'-separated with trailing ';' removed, so "1;2;" gives [1, 2].
			foreach(var value in str.TrimEnd(';').Split(';')) {
				add.Invoke(answer, new object[]{ParseItem(value, argument)});
			}
			return answer;
		}
		Debug.LogError(string.Format("Can't parse \"{0}\" as {1}", str, type.Name));
		return null;
	}

	public static T ParseItem<T>(string str) {
		return (T)ParseItem(str, typeof(T));
	}
}

public class SubList<T> : List<T> {
	protected SubList(IEnumerable<T> collection) : base(collection) {}

	public static SubList<T> Parse(string str) {
		// Splits on ',', so it nests inside a ';' list: "1,2;3,4" as List<SubList<int>> gives
		// [[1,2],[3,4]].
		return new SubList<T>(str.TrimEnd(',').Split(',').Select(ValueParse.ParseItem<T>));
	}
}
