// Stands in for the Unity engine's services: Time, Input, Application, SystemInfo, PlayerPrefs, Resources,
// assets, Debug, WWW, JsonUtility, attributes, AudioSource and Canvas.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace UnityEngine {
    public static class Time {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
    }

    public enum KeyCode { None = 0, Escape = 27 }

    public static class Input {
        static HashSet<KeyCode> queued = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
        /// <summary>
        /// This only reports keys passed to QueueKeyUp and never reads a real keyboard, unlike
        /// Unity's Input.
        /// </summary>
        public static bool GetKeyUp(KeyCode key) => up.Contains(key);
        // The host's own: the key goes up during the next frame only.
        public static void QueueKeyUp(KeyCode key) => queued.Add(key);
        internal static void BeginFrame() => (up, queued) = (queued, up);
        internal static void EndFrame() => up.Clear();
    }

    public static class Application {
        /// <summary>
        /// This is fixed at true, while Unity gives false in the editor outside play mode.
        /// </summary>
        public static bool isPlaying => true;
        /// <summary>
        /// Unity's Quit shuts the player down, but this one only sends the quit message once to
        /// live behaviours in the scene and sets a flag.
        /// </summary>
        public static void Quit() {
            if (PlayerLoop.quitRequested) return;
            foreach (var m in PlayerLoop.behaviours.ToArray())
                if (!m.destroyed && m.gameObject.inScene) m.Send(MonoBehaviour.QuitMsg);
            PlayerLoop.quitRequested = true;
        }
    }

    public static class SystemInfo {
        public static string deviceUniqueIdentifier {
            get {
                var id = Environment.GetEnvironmentVariable("DEVICE_ID");
                return string.IsNullOrEmpty(id)
                    ? Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName))).ToLowerInvariant()
                    : id;
            }
        }
    }

    // Kept in a text file, one `key<TAB>int|float<TAB>value` a line.
    public static class PlayerPrefs {
        static Dictionary<string, object> data;

        static string FilePath {
            get {
                var path = Environment.GetEnvironmentVariable("PLAYERPREFS");
                return string.IsNullOrEmpty(path)
                    ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CardGame", "PlayerPrefs.txt")
                    : path;
            }
        }

        static Dictionary<string, object> Data {
            get {
                if (data != null) return data;
                data = new Dictionary<string, object>();
                if (File.Exists(FilePath))
                    foreach (var f in File.ReadAllLines(FilePath).Select(l => l.Split('\t')).Where(f => f.Length == 3))
                        data[f[0]] = f[1] == "int" ? (object)int.Parse(f[2], CultureInfo.InvariantCulture) : float.Parse(f[2], CultureInfo.InvariantCulture);
                return data;
            }
        }

        /// <summary>
        /// Each set rewrites the whole file at once, while Unity writes PlayerPrefs to disk on Save
        /// or on quit.
        /// </summary>
        static void Set(string key, object value) {
            Data[key] = value;
            var path = Path.GetFullPath(FilePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllLines(path, data.Select(p =>
                $"{p.Key}\t{(p.Value is int ? "int" : "float")}\t{Convert.ToString(p.Value, CultureInfo.InvariantCulture)}"));
        }

        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetFloat(string key, float value) => Set(key, value);
        public static int GetInt(string key, int defaultValue) => Data.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static float GetFloat(string key, float defaultValue) => Data.TryGetValue(key, out var v) && v is float f ? f : defaultValue;
    }

    public class TextAsset : Object {
        internal TextAsset(string text) => this.text = text;
        public string text { get; }
    }

    public sealed class Sprite : Object {
        internal Sprite() { }
    }

    // Loads from the Resources folder next to the build output; each asset is loaded once.
    public static class Resources {
        static readonly Dictionary<(Type, string), Object> loaded = new Dictionary<(Type, string), Object>();

        public static T Load<T>(string path) where T : Object {
            if (loaded.TryGetValue((typeof(T), path), out var had)) return (T)had;
            var full = Path.Combine(AppContext.BaseDirectory, "Resources", path);
            string dir = Path.GetDirectoryName(full), name = Path.GetFileName(full);
            if (!Directory.Exists(dir)) return null;
            var files = Directory.GetFiles(dir, name + ".*").Where(f => Path.GetFileNameWithoutExtension(f) == name).ToList();
            string Pick(string ext) => files.FirstOrDefault(f => Path.GetExtension(f).Equals(ext, StringComparison.OrdinalIgnoreCase));
            Object asset = null;
            if (typeof(T) == typeof(GameObject) && Pick(".txt") is string view) asset = Prefab.Parse(view, File.ReadAllText(view));
            else if (typeof(T) == typeof(TextAsset) && Pick(".txt") is string txt) asset = new TextAsset(File.ReadAllText(txt, Encoding.UTF8)) { name = name };
            else if (typeof(T) == typeof(Sprite) && Pick(".png") != null) asset = new Sprite { name = name };
            if (asset != null) loaded[(typeof(T), path)] = asset;
            return (T)asset;
        }
    }

    public static class Debug {
        public static void Log(object message) => Write("", message);
        public static void LogWarning(object message) => Write("Warning: ", message);
        public static void LogError(object message) => Write("Error: ", message);
        /// <summary>
        /// Messages go to standard error with no stack trace, unlike Unity's console log.
        /// </summary>
        static void Write(string level, object message) => Console.Error.WriteLine(level + (message ?? "Null"));
    }

    // An HTTP GET started at once; WWW_SERVER (host:port) redirects it to a plain HTTP server, Host header kept.
    public class WWW {
        static readonly HttpClient http = new HttpClient();
        static readonly UriCreationOptions raw = new UriCreationOptions { DangerousDisablePathAndQueryCanonicalization = true };
        volatile bool done;

        public WWW(string url) => Task.Run(() => Fetch(url));

        public bool isDone => done;
        public string error { get; private set; }
        public string text { get; private set; } = "";

        async Task Fetch(string url) {
            try {
                var uri = new Uri(url, raw);
                var server = Environment.GetEnvironmentVariable("WWW_SERVER");
                var request = new HttpRequestMessage(HttpMethod.Get, string.IsNullOrEmpty(server) ? uri : new Uri($"http://{server}{uri.PathAndQuery}", raw));
                if (!string.IsNullOrEmpty(server)) request.Headers.Host = uri.Authority;
                using var response = await http.SendAsync(request);
                text = await response.Content.ReadAsStringAsync();
                if (!response.IsSuccessStatusCode) error = $"{(int)response.StatusCode} {response.ReasonPhrase}";
            } catch (Exception e) {
                error = e.Message;
            }
            done = true;
        }

        public static string EscapeURL(string s) => WebUtility.UrlEncode(s);
    }

    public static class JsonUtility {
        static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };
        /// <summary>
        /// This fills public fields and public properties but not private [SerializeField] fields,
        /// while Unity's JsonUtility does the reverse.
        /// </summary>
        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, options);
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute {
        public Type m_Type0;
        public RequireComponent(Type requiredComponent) => m_Type0 = requiredComponent;
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DisallowMultipleComponent : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute { }

    public sealed class AudioSource : Behaviour {
        [SerializeField] bool m_Mute;
        [SerializeField] float m_Volume = 1;
        public bool mute { get => m_Mute; set => m_Mute = value; }
        public float volume { get => m_Volume; set => m_Volume = Mathf.Clamp01(value); }
    }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour { }
}
