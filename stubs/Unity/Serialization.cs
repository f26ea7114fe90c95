// Stand-in for Unity: Resources (views and configs as JSON data files beside the build, blank placeholder art),
// Instantiate's copy rules, JsonUtility with Unity's serialization rules, PlayerPrefs in a file under
// Application.persistentDataPath.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    internal static class Serial
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Assembly sEngine = typeof(Object).Assembly;
        static readonly Dictionary<Type, FieldInfo[]> sSerialized = new Dictionary<Type, FieldInfo[]>();

        internal static bool IsEngine(Type t) { return t.Assembly == sEngine; }

        // like Unity's serializer: the default constructor when there is one, else an object without one
        internal static object New(Type t)
        {
            return t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
        }

        static bool IsValue(Type t)
        {
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal) || (t.IsValueType && IsEngine(t));
        }

        internal static bool IsSerializable(Type t)
        {
            if (IsValue(t) || typeof(Object).IsAssignableFrom(t)) return true;
            // Arrays and lists recurse on their element type, so jagged or multidimensional arrays
            // and lists of lists count as serializable here, though Unity does not serialize
            // nested containers.
            if (t.IsArray) return IsSerializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializable(t.GetGenericArguments()[0]);
            return t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(t);
        }

        // the fields Unity serializes: public or [SerializeField], not static, const, readonly or [NonSerialized];
        // for the engine's own types every field not marked [NonSerialized]
        internal static FieldInfo[] SerializedFields(Type type)
        {
            if (sSerialized.TryGetValue(type, out var result)) return result;
            var list = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (var f in t.GetFields(Fields))
                {
                    if (f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsInitOnly && !IsEngine(t) || f.IsLiteral) continue;
                    if (!IsEngine(t) && !(f.IsPublic || f.IsDefined(typeof(SerializeField), false))) continue;
                    if (!IsEngine(t) && !IsSerializable(f.FieldType)) continue;
                    list.Add(f);
                }
            }
            return sSerialized[type] = list.ToArray();
        }

        // Unity's serializer never leaves a serialized string, array, list or [Serializable] class null
        internal static void FillDefaults(object obj, int depth = 0)
        {
            // Objects nested below depth 7 keep their null fields. Unity's serializer has its own
            // depth limit of 10 levels.
            if (depth > 7) return;
            foreach (var f in SerializedFields(obj.GetType()))
            {
                var t = f.FieldType;
                if (IsEngine(f.DeclaringType) || t.IsValueType || typeof(Object).IsAssignableFrom(t) || f.GetValue(obj) != null) continue;
                object value;
                if (t == typeof(string)) value = "";
                else if (t.IsArray) value = Array.CreateInstance(t.GetElementType(), 0);
                else if (typeof(Delegate).IsAssignableFrom(t)) continue;
                else
                {
                    value = Serial.New(t);
                    if (!(value is IList)) FillDefaults(value, depth + 1);
                }
                f.SetValue(obj, value);
            }
        }

        internal static FieldInfo FindField(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var f = t.GetField(name, Fields);
                if (f != null) return f;
            }
            return null;
        }

        static readonly Dictionary<string, Type> sTypes = new Dictionary<string, Type>();
        internal static Type FindType(string name)
        {
            if (sTypes.Count == 0)
            {
                try
                {
                    foreach (var r in Assembly.Load("Assembly-CSharp").GetReferencedAssemblies()) Assembly.Load(r);
                }
                catch (Exception) { }
                foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
                {
                    Type[] types;
                    try { types = asm.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(x => x != null).ToArray(); }
                    foreach (var t in types)
                    {
                        if (!typeof(Component).IsAssignableFrom(t)) continue;
                        sTypes[t.FullName] = t;
                        if (!sTypes.ContainsKey(t.Name)) sTypes[t.Name] = t;
                    }
                }
            }
            if (!sTypes.TryGetValue(name, out var type)) throw new Exception("no component type " + name);
            return type;
        }

        internal static float F(JsonElement e) { return (float)e.GetDouble(); }
        internal static Vector3 V(JsonElement e, Vector3 def)
        {
            if (e.ValueKind == JsonValueKind.Number) return new Vector3(F(e), F(e), def.z);
            var a = e.EnumerateArray().Select(F).ToArray();
            return new Vector3(a[0], a[1], a.Length > 2 ? a[2] : def.z);
        }

        // -- data files (views and configs) into fields

        internal static void Apply(object target, JsonElement data, View view)
        {
            var type = target.GetType();
            foreach (var p in data.EnumerateObject())
            {
                var f = FindField(type, p.Name);
                if (f != null)
                {
                    f.SetValue(target, Convert(p.Value, f.FieldType, view));
                    continue;
                }
                var prop = type.GetProperty(p.Name, BindingFlags.Instance | BindingFlags.Public);
                if (prop == null || !prop.CanWrite) throw new Exception(type.Name + " has no field " + p.Name);
                prop.SetValue(target, Convert(p.Value, prop.PropertyType, view));
            }
        }

        internal static object Convert(JsonElement v, Type t, View view)
        {
            if (v.ValueKind == JsonValueKind.Null) return t.IsValueType ? Activator.CreateInstance(t) : null;
            if (t == typeof(string)) return v.GetString();
            if (t.IsEnum) return v.ValueKind == JsonValueKind.String ? Enum.Parse(t, v.GetString()) : Enum.ToObject(t, v.GetInt64());
            if (t == typeof(bool)) return v.ValueKind == JsonValueKind.Number ? v.GetDouble() != 0 : v.GetBoolean();
            if (t.IsPrimitive || t == typeof(decimal)) return System.Convert.ChangeType(v.GetDouble(), t, CultureInfo.InvariantCulture);
            if (t == typeof(Vector3)) return V(v, Vector3.zero);
            if (t == typeof(Vector2)) return (Vector2)V(v, Vector3.zero);
            if (t == typeof(Quaternion)) return Quaternion.Euler(V(v, Vector3.zero));
            if (t == typeof(Color))
            {
                var a = v.EnumerateArray().Select(F).ToArray();
                return new Color(a[0], a[1], a[2], a.Length > 3 ? a[3] : 1);
            }
            if (typeof(Object).IsAssignableFrom(t))
            {
                var s = v.GetString();
                if (s.StartsWith("@")) return view.Resolve(s.Substring(1), t);
                var o = Resources.Load(s, t);
                if (o == null) throw new Exception("missing resource " + s + " (" + t.Name + ")");
                return o;
            }
            if (t.IsArray)
            {
                var items = v.EnumerateArray().ToArray();
                var arr = Array.CreateInstance(t.GetElementType(), items.Length);
                for (int i = 0; i < items.Length; i++) arr.SetValue(Convert(items[i], t.GetElementType(), view), i);
                return arr;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(t);
                foreach (var item in v.EnumerateArray()) list.Add(Convert(item, t.GetGenericArguments()[0], view));
                return list;
            }
            var obj = Serial.New(t);
            FillDefaults(obj);
            Apply(obj, v, view);
            return obj;
        }

        // -- JsonUtility

        internal static void Write(Utf8JsonWriter w, object value, Type t)
        {
            if (t == typeof(string)) w.WriteStringValue((string)value ?? "");
            else if (t == typeof(bool)) w.WriteBooleanValue((bool)value);
            else if (t.IsEnum) w.WriteNumberValue(System.Convert.ToInt64(value));
            else if (t == typeof(float)) w.WriteNumberValue((float)value);
            else if (t == typeof(double)) w.WriteNumberValue((double)value);
            else if (t.IsPrimitive) w.WriteNumberValue(System.Convert.ToInt64(value));
            else if (typeof(Object).IsAssignableFrom(t))
            {
                w.WriteStartObject();
                w.WriteNumber("instanceID", value is Object o ? o.GetInstanceID() : 0);
                w.WriteEndObject();
            }
            else if (t.IsArray || t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var element = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                w.WriteStartArray();
                if (value != null) foreach (var item in (IEnumerable)value) Write(w, item, element);
                w.WriteEndArray();
            }
            else
            {
                if (value == null) value = Serial.New(t);
                w.WriteStartObject();
                foreach (var f in SerializedFields(value.GetType()))
                {
                    w.WritePropertyName(f.Name);
                    Write(w, f.GetValue(value), f.FieldType);
                }
                w.WriteEndObject();
            }
        }

        internal static object Read(JsonElement v, Type t, object existing)
        {
            if (t == typeof(string)) return v.ValueKind == JsonValueKind.String ? v.GetString() : "";
            if (t == typeof(bool)) return v.ValueKind == JsonValueKind.True;
            if (t.IsEnum) return Enum.ToObject(t, v.GetInt64());
            if (t.IsPrimitive) return System.Convert.ChangeType(v.GetDouble(), t, CultureInfo.InvariantCulture);
            if (typeof(Object).IsAssignableFrom(t)) return existing;
            if (t.IsArray || t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var element = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                var items = v.ValueKind == JsonValueKind.Array ? v.EnumerateArray().Select(x => Read(x, element, null)).ToArray() : new object[0];
                if (!t.IsArray)
                {
                    var list = (IList)Activator.CreateInstance(t);
                    foreach (var item in items) list.Add(item);
                    return list;
                }
                var arr = Array.CreateInstance(element, items.Length);
                for (int i = 0; i < items.Length; i++) arr.SetValue(items[i], i);
                return arr;
            }
            var obj = existing ?? Serial.New(t);
            if (v.ValueKind != JsonValueKind.Object) return obj;
            foreach (var f in SerializedFields(obj.GetType()))
            {
                if (v.TryGetProperty(f.Name, out var fv)) f.SetValue(obj, Read(fv, f.FieldType, f.GetValue(obj)));
            }
            return obj;
        }
    }

    public static class JsonUtility
    {
        public static string ToJson(object obj) { return ToJson(obj, false); }
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            using (var stream = new MemoryStream())
            {
                using (var w = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = prettyPrint }))
                {
                    Serial.Write(w, obj, obj.GetType());
                }
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        /// <summary>
        /// Any type is accepted here, including MonoBehaviour and ScriptableObject types, for which
        /// Unity's FromJson throws. There is no FromJsonOverwrite.
        /// </summary>
        public static T FromJson<T>(string json)
        {
            using (var doc = JsonDocument.Parse(json))
            {
                return (T)Serial.Read(doc.RootElement, typeof(T), null);
            }
        }

    }

    /// A view (prefab) file: a tree of nodes {"n": name, "a": 0 (inactive), "l": layer, "ui": 1 (RectTransform),
    /// "p": position, "e": euler angles, "s": scale, "sd": sizeDelta, "am": [anchorMin, anchorMax], "pv": pivot,
    /// "c": {"Component": {field: value}}, "ch": [children], "v": "other view to nest here", "in": "the object of
    /// the nested view that takes the children"}. The root is named after its file. A field value
    /// "@Name" (or "@Parent/Name") points at an object of the view, other strings at resources.
    internal sealed class View
    {
        readonly GameObject mRoot;
        readonly List<Tuple<object, JsonElement>> mData = new List<Tuple<object, JsonElement>>();

        View(JsonElement node, string path)
        {
            mRoot = Build(node, null);
            if (!node.TryGetProperty("n", out _)) mRoot.name = Path.GetFileName(path);
            mRoot.mSourceView = path;
            foreach (var d in mData) Serial.Apply(d.Item1, d.Item2, this);
        }

        internal static GameObject Load(string path, string file)
        {
            using (var doc = JsonDocument.Parse(File.ReadAllText(file)))
            {
                return new View(doc.RootElement, path).mRoot;
            }
        }

        GameObject Build(JsonElement node, Transform parent)
        {
            GameObject go;
            bool rect = node.TryGetProperty("ui", out _) || parent is RectTransform;
            if (node.TryGetProperty("v", out var nested))
            {
                go = Cloner.CloneTree(Resources.Load<GameObject>(nested.GetString()), null, false, true);
            }
            else
            {
                go = new GameObject("GameObject", true, rect);
            }
            if (parent != null)
            {
                go.transform.mParent = parent;
                parent.mChildren.Add(go.transform);
            }
            var t = go.transform;
            foreach (var p in node.EnumerateObject())
            {
                var v = p.Value;
                switch (p.Name)
                {
                    case "n": go.name = v.GetString(); break;
                    case "a": go.mActiveSelf = v.GetDouble() != 0; break;
                    case "l": go.layer = v.ValueKind == JsonValueKind.String ? LayerMask.NameToLayer(v.GetString()) : v.GetInt32(); break;
                    case "p": t.localPosition = Serial.V(v, Vector3.zero); break;
                    case "e": t.localEulerAngles = v.ValueKind == JsonValueKind.Number ? new Vector3(0, 0, Serial.F(v)) : Serial.V(v, Vector3.zero); break;
                    case "s": t.localScale = Serial.V(v, Vector3.one); break;
                    case "sd": ((RectTransform)t).sizeDelta = Serial.V(v, Vector3.zero); break;
                    case "pv": ((RectTransform)t).pivot = Serial.V(v, Vector3.zero); break;
                    case "am":
                        var a = v.EnumerateArray().Select(Serial.F).ToArray();
                        var rt = (RectTransform)t;
                        var pos = rt.anchoredPosition;
                        rt.anchorMin = new Vector2(a[0], a[1]);
                        rt.anchorMax = new Vector2(a[2], a[3]);
                        rt.anchoredPosition = pos;
                        break;
                    case "c":
                        foreach (var c in v.EnumerateObject())
                        {
                            var type = Serial.FindType(c.Name);
                            var component = type == typeof(Transform) || type == typeof(RectTransform) ? t : go.GetComponent(type);
                            if (component == null || component.GetType() != type)
                            {
                                component = (Component)Activator.CreateInstance(type);
                                Serial.FillDefaults(component);
                                go.Attach(component);
                            }
                            mData.Add(Tuple.Create((object)component, c.Value));
                        }
                        break;
                }
            }
            if (node.TryGetProperty("ch", out var children))
            {
                var under = node.TryGetProperty("in", out var target) ? Find(t, target.GetString().Split('/')).transform : t;
                foreach (var child in children.EnumerateArray()) Build(child, under);
            }
            return go;
        }

        internal Object Resolve(string path, Type type)
        {
            var go = Find(mRoot.transform, path.Split('/'));
            if (go == null) throw new Exception("view " + mRoot.mSourceView + ": no object " + path);
            if (type == typeof(GameObject) || type == typeof(Object)) return go;
            var c = go.GetComponent(type);
            if (c == null) throw new Exception("view " + mRoot.mSourceView + ": " + path + " has no " + type.Name);
            return c;
        }

        static GameObject Find(Transform t, string[] path)
        {
            if (t.name == path[path.Length - 1] && Matches(t, path)) return t.gameObject;
            foreach (var child in t.mChildren)
            {
                var found = Find(child, path);
                if (found != null) return found;
            }
            return null;
        }

        static bool Matches(Transform t, string[] path)
        {
            for (int i = path.Length - 1; i >= 0; i--, t = t.mParent)
            {
                if (t == null || t.name != path[i]) return false;
            }
            return true;
        }
    }

    internal static class Cloner
    {
        internal static Object Instantiate(Object original, Transform parent, bool worldPositionStays, Tuple<Vector3, Quaternion> placement)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            var root = original is Component oc ? oc.gameObject : original as GameObject;
            // Only GameObjects and components can be copied. Any other Object, such as a
            // ScriptableObject or Material, throws here, whereas Unity's Instantiate clones it.
            if (root == null) throw new ArgumentException("cannot instantiate " + original.GetType().Name);
            var copy = CloneTree(root, parent, worldPositionStays);
            copy.name = root.name + "(Clone)";
            if (placement != null)
            {
                copy.transform.position = placement.Item1;
                copy.transform.rotation = placement.Item2;
            }
            Engine.Activate(copy);
            if (original is GameObject) return copy;
            return copy.mComponents[root.mComponents.IndexOf((Component)original)];
        }

        internal static GameObject CloneTree(GameObject src, Transform parent, bool worldPositionStays, bool asset = false)
        {
            var map = new Dictionary<Object, Object>();
            var copy = Shell(src, asset, map);
            foreach (var pair in map.ToArray())
            {
                if (pair.Key is Component c) CopyFields(c, pair.Value, map);
            }
            if (parent != null)
            {
                Vector3 pos = src.transform.position;
                Quaternion rot = src.transform.rotation;
                copy.transform.mParent = parent;
                parent.mChildren.Add(copy.transform);
                if (worldPositionStays)
                {
                    copy.transform.position = pos;
                    copy.transform.rotation = rot;
                }
            }
            return copy;
        }

        static GameObject Shell(GameObject src, bool asset, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name, asset, src.transform is RectTransform);
            if (!asset) Engine.Register(go);
            go.layer = src.layer;
            go.mActiveSelf = src.mActiveSelf;
            go.mSourceView = src.mSourceView;
            map[src] = go;
            map[src.transform] = go.transform;
            foreach (var c in src.mComponents)
            {
                if (c is Transform || c.mDestroyed) continue;
                var nc = (Component)Activator.CreateInstance(c.GetType());
                go.Attach(nc);
                map[c] = nc;
            }
            foreach (var child in src.transform.mChildren)
            {
                var cc = Shell(child.gameObject, asset, map);
                cc.transform.mParent = go.transform;
                go.transform.mChildren.Add(cc.transform);
            }
            return go;
        }

        internal static void CopyFields(object src, object dst, Dictionary<Object, Object> map)
        {
            foreach (var f in Serial.SerializedFields(src.GetType()))
            {
                f.SetValue(dst, CloneValue(f.GetValue(src), map));
            }
        }

        static object CloneValue(object value, Dictionary<Object, Object> map)
        {
            if (value == null) return null;
            var t = value.GetType();
            if (value is Object o) return map.TryGetValue(o, out var mapped) ? mapped : o;
            if (t.IsValueType || t == typeof(string)) return value;
            if (value is Events.UnityEventBase)
            {
                var copy = Activator.CreateInstance(t);
                CopyFields(value, copy, map);
                return copy;
            }
            if (value is Array arr)
            {
                var copy = Array.CreateInstance(t.GetElementType(), arr.Length);
                for (int i = 0; i < arr.Length; i++) copy.SetValue(CloneValue(arr.GetValue(i), map), i);
                return copy;
            }
            if (value is IList list && t.IsGenericType)
            {
                var copy = (IList)Activator.CreateInstance(t);
                foreach (var item in list) copy.Add(CloneValue(item, map));
                return copy;
            }
            if (t.IsDefined(typeof(SerializableAttribute), false) && !Serial.IsEngine(t) || t == typeof(AnimationCurve))
            {
                var copy = Serial.New(t);
                CopyFields(value, copy, map);
                return copy;
            }
            return value;
        }
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> sCache = new Dictionary<string, Object>();
        static readonly Type[] sArt = { typeof(Sprite), typeof(Texture2D), typeof(Texture), typeof(AudioClip), typeof(Material), typeof(Mesh) };
        public static string sRoot = Path.Combine(AppContext.BaseDirectory, "Resources");

        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

        public static Object Load(string path, Type type)
        {
            bool isView = type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type);
            var art = sArt.FirstOrDefault(a => a.IsAssignableFrom(type) || type == a);
            string key = (isView ? "view" : art != null ? art.Name : type.FullName) + ":" + path;
            if (!sCache.TryGetValue(key, out var asset))
            {
                var file = Path.Combine(sRoot, path + ".json");
                if (type == typeof(TextAsset))
                {
                    var dir = Path.GetDirectoryName(file);
                    var found = Directory.Exists(dir) ? Directory.GetFiles(dir, Path.GetFileName(path) + ".*") : new string[0];
                    asset = found.Length == 0 ? null : new TextAsset(File.ReadAllText(found[0])) { name = Path.GetFileName(path) };
                }
                else if (art != null)
                {
                    // Any path gives a new blank asset and never null, so a path with no art
                    // behind it still loads here, where Unity's Load returns null.
                    asset = (Object)Activator.CreateInstance(art == typeof(Texture) ? typeof(Texture2D) : art);
                    asset.name = Path.GetFileName(path);
                }
                else if (!File.Exists(file)) asset = null;
                else if (isView) asset = View.Load(path, file);
                else
                {
                    using (var doc = JsonDocument.Parse(File.ReadAllText(file)))
                    {
                        asset = (Object)Activator.CreateInstance(type);
                        asset.name = Path.GetFileName(path);
                        Serial.FillDefaults(asset);
                        Serial.Apply(asset, doc.RootElement, null);
                    }
                }
                sCache[key] = asset;
            }
            if (asset is GameObject go && type != typeof(GameObject)) return go.GetComponent(type);
            return asset;
        }
    }

    public class TextAsset : Object
    {
        public TextAsset(string text) { this.text = text; }
        public string text { get; }
    }

    /// <summary>
    /// Only string values are offered, while Unity's PlayerPrefs also stores ints and floats and
    /// has HasKey and DeleteKey.
    /// </summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, string> sValues;
        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "playerprefs.json"); } }

        static Dictionary<string, string> Values
        {
            get
            {
                if (sValues == null)
                {
                    sValues = File.Exists(FilePath)
                        ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath))
                        : new Dictionary<string, string>();
                }
                return sValues;
            }
        }

        public static string GetString(string key, string defaultValue = "") { return Values.TryGetValue(key, out var v) ? v : defaultValue; }
        public static void SetString(string key, string value) { Values[key] = value; }
        public static void DeleteAll() { Values.Clear(); }
        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(Values, new JsonSerializerOptions { WriteIndented = true }));
        }
    }
}
