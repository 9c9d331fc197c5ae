// The engine's stand-in: PlayerPrefs kept in a file of the data folder, and JsonUtility over the
// public and [SerializeField] fields of [Serializable] classes, lists and arrays included.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static Dictionary<string, string> data;
        /// <summary>
        /// Prefs live in a JSON file in the persistent data folder here; Unity keeps them in a
        /// platform store, such as the registry on Windows.
        /// </summary>
        static string FilePath => System.IO.Path.Combine(Application.persistentDataPath, "playerprefs.json");
        static Dictionary<string, string> Data
        {
            get
            {
                if (data != null) return data;
                data = File.Exists(FilePath) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath)) : new Dictionary<string, string>();
                return data;
            }
        }
        public static string GetString(string k, string def = "") => Data.TryGetValue(k, out var v) ? v : def;
        public static void SetString(string k, string v) => Data[k] = v ?? "";
        public static int GetInt(string k, int def = 0) => Data.TryGetValue(k, out var v) && int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i) ? i : def;
        public static void SetInt(string k, int v) => Data[k] = v.ToString(CultureInfo.InvariantCulture);
        public static float GetFloat(string k, float def = 0f) => Data.TryGetValue(k, out var v) && float.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? f : def;
        public static void SetFloat(string k, float v) => Data[k] = v.ToString("R", CultureInfo.InvariantCulture);
        /// <summary>
        /// Writes only when called; Unity also writes the prefs to disk on its own when the
        /// application quits.
        /// </summary>
        public static void Save() => File.WriteAllText(FilePath, JsonSerializer.Serialize(Data));
        /// <summary>Forgets what is loaded, so the next read comes from the file (a new run).</summary>
        public static void Reload() { data = null; }
    }

    public static class JsonUtility
    {
        static IEnumerable<FieldInfo> Fields(Type t)
        {
            foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                if (!f.IsDefined(typeof(NonSerializedAttribute), false) && !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField), false))) yield return f;
        }
        static bool Serializable(Type t) => t.IsPrimitive || t == typeof(string) || t.IsEnum || t.IsArray || IsList(t)
            || t.IsDefined(typeof(SerializableAttribute), false) || t.Namespace == "UnityEngine";
        static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);

        public static string ToJson(object o) => ToJson(o, false);
        public static string ToJson(object o, bool pretty) => o == null ? "" : Write(o, o.GetType()).ToJsonString(new JsonSerializerOptions { WriteIndented = pretty });

        static JsonNode Write(object o, Type t)
        {
            if (o == null) return t == typeof(string) ? JsonValue.Create("") : (t.IsArray || IsList(t)) ? new JsonArray() : Write(Activator.CreateInstance(t), t);
            if (t == typeof(string)) return JsonValue.Create((string)o);
            if (t.IsEnum) return JsonValue.Create(Convert.ToInt32(o));
            if (t == typeof(bool)) return JsonValue.Create((bool)o);
            if (t == typeof(float)) return JsonValue.Create((float)o);
            if (t == typeof(double)) return JsonValue.Create((double)o);
            if (t == typeof(long)) return JsonValue.Create((long)o);
            if (t.IsPrimitive) return JsonValue.Create(Convert.ToInt64(o));
            if (o is IList list)
            {
                var a = new JsonArray();
                Type et = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                foreach (var e in list) a.Add(Write(e, et));
                return a;
            }
            var obj = new JsonObject();
            foreach (var f in Fields(t))
                if (Serializable(f.FieldType)) obj[f.Name] = Write(f.GetValue(o), f.FieldType);
            return obj;
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
        public static object FromJson(string json, Type t)
        {
            if (string.IsNullOrWhiteSpace(json)) return null;
            var o = Activator.CreateInstance(t, true);
            Fill(JsonNode.Parse(json) as JsonObject ?? throw new ArgumentException("JSON parse error"), o, t);
            return o;
        }

        static void Fill(JsonObject j, object o, Type t)
        {
            foreach (var f in Fields(t))
                if (Serializable(f.FieldType) && j.TryGetPropertyValue(f.Name, out var n) && n != null)
                    f.SetValue(o, Read(n, f.FieldType, f.GetValue(o)));
        }
        static object Read(JsonNode n, Type t, object existing)
        {
            if (t == typeof(string)) return n.GetValueKind() == JsonValueKind.String ? n.GetValue<string>() : n.ToJsonString();
            if (t.IsEnum) return Enum.ToObject(t, (int)n.GetValue<double>());
            if (t == typeof(bool)) return n.GetValueKind() == JsonValueKind.True;
            if (t.IsPrimitive) return Convert.ChangeType(n.GetValue<double>(), t, CultureInfo.InvariantCulture);
            if (t.IsArray || IsList(t))
            {
                Type et = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                var items = new List<object>();
                foreach (var e in n.AsArray()) items.Add(Read(e, et, null));
                if (t.IsArray) { var a = Array.CreateInstance(et, items.Count); for (int i = 0; i < items.Count; i++) a.SetValue(items[i], i); return a; }
                var l = (IList)Activator.CreateInstance(t);
                foreach (var i in items) l.Add(i);
                return l;
            }
            var o = existing ?? Activator.CreateInstance(t, true);
            if (n is JsonObject jo) Fill(jo, o, t);
            return o;
        }
    }
}
