// Stands in for the Unity engine's prefab assets: builds a GameObject tree from a prefab view text
// (one object a line, indented by depth: "NAME COMPONENT...", "-NAME" starting inactive,
// ".COMPONENT.FIELD VALUE" setting a field of the object above). The tree is an asset, not in the scene.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
    static class Prefab {
        static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();
        const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static GameObject Parse(string file, string text) {
            GameObject root = null, last = null;
            var stack = new List<GameObject>();
            var sets = new List<(GameObject go, string line, int number)>();
            var lines = text.Split('\n');
            for (int i = 0; i < lines.Length; i++) {
                string line = lines[i].TrimEnd('\r'), t = line.TrimStart(' ');
                if (t.Trim().Length == 0 || t[0] == '#') continue;
                if (t[0] == '.') {
                    sets.Add((last ?? throw Error(file, i + 1, "a setting before any object"), t, i + 1));
                    continue;
                }
                At(file, i + 1, () => {
                    int indent = line.Length - t.Length, depth = indent / 2;
                    if (indent % 2 != 0 || depth > stack.Count || (depth == 0 && root is not null)) throw new FormatException("bad indent");
                    var parts = t.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    bool inactive = parts[0][0] == '-';
                    var go = new GameObject(inactive ? parts[0].Substring(1) : parts[0], typeof(RectTransform), false);
                    if (depth == 0) root = go; else go.transform.SetParent(stack[depth - 1].transform, false);
                    stack.RemoveRange(depth, stack.Count - depth);
                    stack.Add(go);
                    foreach (var c in parts.Skip(1)) go.AddComponent(ComponentType(c));
                    go.active = !inactive;
                    last = go;
                });
            }
            foreach (var (go, line, number) in sets) At(file, number, () => Set(root, go, line));
            return root;
        }

        static Exception Error(string file, int line, string message, Exception inner = null) =>
            new FormatException($"{file}:{line}: {message}", inner);

        static void At(string file, int line, Action action) {
            try { action(); } catch (Exception e) { throw Error(file, line, e.Message, e); }
        }

        // Finds a Component subclass by full name first, then by simple name, UnityEngine's first.
        internal static Type ComponentType(string name) {
            if (types.TryGetValue(name, out var found)) return found;
            var all = AppDomain.CurrentDomain.GetAssemblies().OrderBy(a => a != typeof(Prefab).Assembly)
                .SelectMany(Types).Where(t => t.IsSubclassOf(typeof(Component))).ToList();
            found = all.FirstOrDefault(t => t.FullName == name) ?? all.FirstOrDefault(t => t.Name == name)
                ?? throw new FormatException($"unknown component {name}");
            return types[name] = found;
        }

        static IEnumerable<Type> Types(Assembly a) {
            try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
        }

        // `.COMPONENT.FIELD VALUE` on the given object.
        static void Set(GameObject root, GameObject go, string line) {
            int space = line.IndexOf(' ');
            string key = space < 0 ? line : line.Substring(0, space), value = space < 0 ? "" : line.Substring(space + 1);
            int dot = key.LastIndexOf('.');
            if (dot <= 1) throw new FormatException($"bad setting {key}");
            string component = key.Substring(1, dot - 1), member = key.Substring(dot + 1);
            var target = go.GetComponent(ComponentType(component)) ?? throw new FormatException($"no {component} on {go.name}");
            for (var t = target.GetType(); t != typeof(Object); t = t.BaseType) {
                var f = t.GetField(member, Members);
                if (f != null && Object.IsSerialized(f)) { f.SetValue(target, Value(f.FieldType, value, root)); return; }
                var p = t.GetProperty(member, Members);
                // Unity prefabs keep only serialized fields; this parser also sets properties that
                // have a public setter.
                if (p?.SetMethod?.IsPublic == true) { p.SetValue(target, Value(p.PropertyType, value, root)); return; }
            }
            throw new FormatException($"unknown field {component}.{member}");
        }

        static object Value(Type type, string value, GameObject root) {
            if (type == typeof(string)) return value;
            var v = value.Trim();
            var inv = CultureInfo.InvariantCulture;
            float[] F() => v.Split(',').Select(s => float.Parse(s.Trim(), inv)).ToArray();
            if (type == typeof(int)) return int.Parse(v, inv);
            if (type == typeof(float)) return float.Parse(v, inv);
            if (type == typeof(double)) return double.Parse(v, inv);
            if (type == typeof(bool)) return bool.Parse(v);
            if (type.IsEnum) return Enum.Parse(type, v);
            if (type == typeof(Vector2)) { var f = F(); return new Vector2(f[0], f[1]); }
            if (type == typeof(Vector3)) { var f = F(); return new Vector3(f[0], f[1], f.Length > 2 ? f[2] : 0); }
            if (type == typeof(Color)) { var f = F(); return new Color(f[0], f[1], f[2], f.Length > 3 ? f[3] : 1); }
            if (type == typeof(AnimationCurve))
                return new AnimationCurve(v.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(k => k.Split(':'))
                    .Select(k => new Keyframe(float.Parse(k[0], inv), float.Parse(k[1], inv))).ToArray());
            if (type == typeof(Sprite)) return Resources.Load<Sprite>(v) ?? throw new FormatException($"no sprite {v}");
            if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type)) {
                var found = v == "." ? root : root.transform.Find(v)?.gameObject ?? throw new FormatException($"no object {v}");
                return type == typeof(GameObject) ? found : found.GetComponent(type) ?? throw new FormatException($"no {type.Name} on {v}");
            }
            var element = type.IsArray ? type.GetElementType()
                : type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) ? type.GetGenericArguments()[0]
                : throw new FormatException($"can't set a {type.Name}");
            var items = v.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .Select(s => Value(element, s, root)).ToArray();
            IList list = type.IsArray ? Array.CreateInstance(element, items.Length) : (IList)Activator.CreateInstance(type);
            for (int i = 0; i < items.Length; i++) if (type.IsArray) list[i] = items[i]; else list.Add(items[i]);
            return list;
        }
    }
}
