/*
 * Turns message objects into bytes and back by reflection. Convert writes the type's full name,
 * then each public field as its name followed by its value, and ends with "#". Parse reads the
 * name, creates that type and sets fields by name until "#" appears. Write and read delegates are
 * built once per type and cached, arrays recurse into their element type, and any other class is
 * nested as a length-prefixed Convert buffer that Parse decodes again.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.IO;

public class MsgBufferConverter
{
	public static MsgBufferConverter sington { get { return Sington<MsgBufferConverter>.instance; } }

	// Concurrent, as Network converts messages on several pool threads at once.
	ConcurrentDictionary<Type, Action<object, BinaryWriter>> writerCache = new ConcurrentDictionary<Type, Action<object, BinaryWriter>>();
	public byte[] Convert(object msg)
	{
		using (var ms = new MemoryStream())
		{
			using (var writer = new BinaryWriter(ms))
			{
				writer.Write(msg.GetType().FullName);
				foreach (var field in msg.GetType().GetFields())
				{
					writer.Write(field.Name);
					GetWriteConverter(field.FieldType).Invoke(field.GetValue(msg), writer);
				}
				// A C# field can't be named "#", so this end marker can't clash with a field name.
				writer.Write("#");//scopeEnd
			}
			return ms.ToArray();
		}
	}

	Action<object, BinaryWriter> GetWriteConverter(Type type)
	{
		Action<object, BinaryWriter> converter;
		if (!writerCache.TryGetValue(type, out converter))
			writerCache[type] = converter = MakeWriteConverter(type);
		return converter;
	}

	Action<object, BinaryWriter> MakeWriteConverter(Type type)
	{
		// byte[] is caught before the general array case, so it is written as an Int32 length plus
		// raw bytes rather than element by element; the nested-object fallback relies on this.
		if (type == typeof(byte[]))
			return (_obj, _writer) =>
			{
				var _buffer = _obj as byte[];
				_writer.Write(_buffer.Length);
				_writer.Write(_buffer);
			};
		if (type.IsArray)
		{
			var subType = type.GetElementType();
			var subConverter = GetWriteConverter(subType);
			var rank = type.GetArrayRank();
			return (_obj, _writer) =>
			{
				var _arr = _obj as Array;
				// Every dimension length comes first, then the elements in the order foreach walks
				// an Array, with the last index fastest. A 2x3 int array writes 2, 3 and then six
				// Int32 values.
				for (int i = 0; i < rank; i++)
					_writer.Write(_arr.GetLength(i));
				foreach (var elem in _arr)
					subConverter.Invoke(elem, _writer);
			};
		}
		// The exact-type Write overload is looked up, so int, bool, float and string fields use
		// Write(Int32), Write(Boolean), Write(Single) and Write(String).
		var writeMethod = typeof(BinaryWriter).GetMethod("Write", new Type[] { type});
		if (writeMethod != null)
			return (_obj, _writer) => writeMethod.Invoke(_writer, new object[] { _obj});
		var bufferWriter = GetWriteConverter(typeof(byte[]));
		return (_obj, _writer) => bufferWriter.Invoke(Convert(_obj), _writer);
	}

	public object Parse(byte[] buffer)
	{
		object result = null;
		using (var ms = new MemoryStream(buffer))
		{
			using (var reader = new BinaryReader(ms))
			{
				var typeName = reader.ReadString();
				var type = Type.GetType(typeName);
				// Only types carrying an attribute named C2SMessage or S2CMessage are created,
				// which is why data classes nested inside messages carry one too.
				if (!IsMessageType(type))
					throw new InvalidDataException($"Unknown message type: {typeName}");
				result = Activator.CreateInstance(type);
				string fieldName;
				// Fields are matched by name, not position, so their order in the class may
				// change. A name that matches no writable public instance field makes Parse throw.
				while ((fieldName = reader.ReadString()) != "#")
				{
					var field = type.GetField(fieldName, BindingFlags.Public | BindingFlags.Instance);
					if (field == null || field.IsInitOnly || field.IsLiteral)
						throw new InvalidDataException($"Unknown field {fieldName} in {typeName}");
					field.SetValue(result, GetReaderConverter(field.FieldType).Invoke(reader));
				}
			}
		}
		return result;
	}

	static bool IsMessageType(Type type)
	{
		if (type == null || type.IsAbstract)
			return false;
		foreach (var attr in type.GetCustomAttributes(false))
		{
			var attrName = attr.GetType().Name;
			if (attrName.StartsWith("C2SMessage") || attrName.StartsWith("S2CMessage"))
				return true;
		}
		return false;
	}

	Dictionary<Type, Func<BinaryReader, object>> readerCache = new Dictionary<Type, Func<BinaryReader, object>>();
	Func<BinaryReader, object> GetReaderConverter(Type type)
	{
		Func<BinaryReader, object> converter;
		if (!readerCache.TryGetValue(type, out converter))
			readerCache[type] = converter = MakeReaderConverter(type);
		return converter;
	}

	Func<BinaryReader, object> MakeReaderConverter(Type type)
	{
		if (type == typeof(byte[]))
			return _reader =>
			{
				var size = _reader.ReadInt32();
				return _reader.ReadBytes(size);
			};
		if (type.IsArray)
		{
			var elmtType = type.GetElementType();
			var subConverter = GetReaderConverter(elmtType);
			var rank = type.GetArrayRank();
			return _reader =>
			{
				var idx = new int[rank];
				var length = new int[rank];
				for (int i = 0; i < rank; i++)
					length[i] = _reader.ReadInt32();
				// The indexes start at all zeros, and ArrIndexPlus advances them after each
				// element, matching the writer's order.
				var arr = Array.CreateInstance(elmtType, length);
				for (int i = 0, len = arr.Length; i < len; i++)
				{
					arr.SetValue(subConverter.Invoke(_reader), idx);
					ArrIndexPlus(idx, length);
				}
				return arr;
			};
		}
		// The reader method is found by type name, so Int32 maps to ReadInt32 and String to
		// ReadString, mirroring the Write overload chosen when sending.
		var readMethod = typeof(BinaryReader).GetMethod($"Read{type.Name}");
		if (readMethod != null)
			return _reader => readMethod.Invoke(_reader, new object[] { });
		var bufferReader = GetReaderConverter(typeof(byte[]));
		return _buffer => Parse(bufferReader.Invoke(_buffer) as byte[]);
	}

	/// <summary>
	/// [0,1] <length: [3,4]>
	/// idx - 1: [0,0]
	/// idx + 1: [0,2]
	/// </summary>
	void ArrIndexPlus(int[] idx, int[] length, int pos = 1)
	{
		// Advances idx like an odometer, last position first. With lengths [3,4], [0,3] becomes
		// [1,0], because position 1 overflows, resets and carries into position 0. After the final
		// element the carry runs off the front and returns, and the caller's loop stops there.
		var _pos = idx.Length - pos;
		if (_pos < 0) return;
		if (++idx[_pos] >= length[_pos])
		{
			idx[_pos] = 0;
			ArrIndexPlus(idx, length, pos+1);
		}
	}
}
