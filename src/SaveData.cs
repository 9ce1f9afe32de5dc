using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// String-keyed values kept as a BinaryFormatter dictionary and AES-encrypted on disk.
/// </summary>
public class SaveData {
	private static BinaryFormatter saveFormatter;
	private static Aes aes;

	/// <summary>
	/// All instances share this formatter and cipher setup.
	/// </summary>
	static SaveData() {
		saveFormatter = new BinaryFormatter { Binder = new SaveBinder() };
		aes = Aes.Create();
		aes.Key = Encoding.ASCII.GetBytes("PLACEHOLDER_AES_KEY_32_BYTES_000");
		aes.IV = Encoding.ASCII.GetBytes("PLACEHOLDER_IV16");
	}

	/// <summary>
	/// Lets a save file name only the types a save holds: plain values, enums, and the generic
	/// collections over them; any other type in the file stops the load.
	/// </summary>
	private class SaveBinder : SerializationBinder {
		public override Type BindToType(string assemblyName, string typeName) {
			var type = Type.GetType(typeName + ", " + assemblyName);
			if (type == null || !Allowed(type)) {
				throw new SerializationException(string.Format("Type \"{0}\" can't be in a save.", typeName));
			}
			return type;
		}

		static bool Allowed(Type type) {
			if (type.IsArray) {
				// Arrays are judged by their element type, so int[][] passes.
				return Allowed(type.GetElementType());
			}
			if (type.IsGenericType) {
				// Generic types pass only from System.Collections.Generic, and only when every
				// type argument passes too.
				return type.Namespace == "System.Collections.Generic" && type.GetGenericArguments().All(Allowed);
			}
			// object is allowed so the top-level Dictionary<string, object> can be read.
			return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime) || type == typeof(object);
		}
	}

	private string saveFile;
	private Dictionary<string, object> save = new Dictionary<string, object>();
	public SaveData(string file) {
		saveFile = file;
		// A missing file gives an empty save; a file that fails to decrypt or names a refused type
		// throws from the constructor.
		if (File.Exists(saveFile)) {
			var ciphertext = File.ReadAllBytes(saveFile);
			using (var ms = new MemoryStream(aes.CreateDecryptor().TransformFinalBlock(ciphertext, 0, ciphertext.Length))) {
				save = (Dictionary<string, object>)saveFormatter.Deserialize(ms);
			}
		}
	}

	/// <summary>
	/// 保存存档到文件，文件保存为加密后的二进制文件
	/// </summary>
	public void SaveToFile() {
		byte[] plaintext;
		using (var ms = new MemoryStream()) {
			// Stored values must be serializable types SaveBinder accepts, or the next load fails.
			saveFormatter.Serialize(ms, save);
			plaintext = ms.ToArray();
		}
		// Overwrites the whole file on each call.
		File.WriteAllBytes(saveFile, aes.CreateEncryptor().TransformFinalBlock(plaintext, 0, plaintext.Length));
	}

	/// <summary>
	/// 重新加载新的文件存档
	/// </summary>
	/// <returns>重新加载的新的存档</returns>
	public SaveData Reload() {
		// Returns a new instance; this one keeps its in-memory values.
		return new SaveData(saveFile);
	}

	/// <summary>
	/// 获取指定值类型的数据
	/// </summary>
	/// <typeparam name="T">返回类型</typeparam>
	/// <param name="key">指定存储数据的键</param>
	/// <returns>未找到或类型不符合预期将返回该类型的默认值</returns>
	public T Get<T>(string key) {
		return save.TryGetValue(key, out var value) && value is T ? (T)value : default(T);
	}

	/// <summary>
	/// 保存指定值类型的数据
	/// </summary>
	/// <typeparam name="T">指定类型</typeparam>
	/// <param name="key">指定存储数据的键</param>
	/// <param name="value">存储的数据值</param>
	public void Set<T>(string key, T value) {
		save[key] = value;
	}

	/// <summary>
	/// 获取指定类型的字典，若找不到指定字典则生成一个空字典（并进行保存）
	/// </summary>
	/// <typeparam name="TKey">字典的键类型</typeparam>
	/// <typeparam name="TValue">字典的值类型</typeparam>
	/// <param name="key">指定存储数据的键</param>
	public Dictionary<TKey, TValue> GetMap<TKey, TValue>(string key) {
		var result = Get<Dictionary<TKey, TValue>>(key);
		if (result == null) {
			// The new dictionary is stored by reference, so later edits to it are written by the
			// next SaveToFile.
			Set(key, result = new Dictionary<TKey, TValue>());
		}
		return result;
	}
}
