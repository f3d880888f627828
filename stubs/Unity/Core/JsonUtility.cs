// Stand-in for Unity's UnityEngine.JsonUtility (not the engine): public and [SerializeField] fields of [Serializable] types, by reflection.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    public static class JsonUtility
    {
        static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();

        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            using var ms = new MemoryStream();
            using (var w = new Utf8JsonWriter(ms, new JsonWriterOptions { Indented = prettyPrint, IndentSize = 4, Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
                WriteObject(w, obj);
            return Encoding.UTF8.GetString(ms.ToArray());
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            // This creates an instance of any type, UnityEngine.Object types included, whereas
            // Unity's FromJson rejects MonoBehaviour and ScriptableObject types with an
            // ArgumentException; Unity leaves those types to FromJsonOverwrite.
            object obj = Activator.CreateInstance(type, true);
            FromJsonOverwrite(json, obj);
            return obj;
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (string.IsNullOrEmpty(json)) return;
            using JsonDocument doc = JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip });
            Fill(objectToOverwrite, doc.RootElement);
        }

        internal static FieldInfo[] Fields(Type type)
        {
            if (s_Fields.TryGetValue(type, out FieldInfo[] result)) return result;
            var list = new List<FieldInfo>();
            var chain = new List<Type>();
            for (Type t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(ScriptableObject) && t != typeof(MonoBehaviour); t = t.BaseType) chain.Insert(0, t);
            foreach (Type t in chain)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsDefined(typeof(NonSerializedAttribute)) && !f.IsInitOnly && Serializable(f.FieldType))
                        list.Add(f);
            return s_Fields[type] = list.ToArray();
        }

        static Type ElementType(Type t) =>
            t.IsArray ? t.GetElementType() : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;

        static bool Serializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            Type e = ElementType(t);
            if (e != null) return ElementType(e) == null && Serializable(e);
            if (t.IsGenericType || t.IsAbstract || t.IsInterface || typeof(Delegate).IsAssignableFrom(t)) return false;
            return t.IsDefined(typeof(SerializableAttribute), false) && t.Namespace != "System" || t.IsValueType && t.Namespace == "UnityEngine";
        }

        static void Fill(object target, JsonElement e)
        {
            if (e.ValueKind != JsonValueKind.Object) return;
            foreach (FieldInfo f in Fields(target.GetType()))
                if (e.TryGetProperty(f.Name, out JsonElement v)) f.SetValue(target, Read(f.FieldType, v, f.GetValue(target)));
        }

        static object Read(Type t, JsonElement e, object existing)
        {
            if (e.ValueKind == JsonValueKind.Null) return t.IsValueType ? Activator.CreateInstance(t) : null;
            if (t == typeof(string)) return e.ValueKind == JsonValueKind.String ? e.GetString() : e.GetRawText();
            if (t == typeof(bool)) return e.ValueKind == JsonValueKind.Number ? e.GetDouble() != 0 : e.GetBoolean();
            if (t.IsEnum) return e.ValueKind == JsonValueKind.String ? Enum.Parse(t, e.GetString()) : Enum.ToObject(t, e.GetInt64());
            if (t.IsPrimitive) return e.TryGetInt64(out long l) ? Convert.ChangeType(l, t) : Convert.ChangeType(e.GetDouble(), t);
            Type et = ElementType(t);
            if (et != null)
            {
                var items = new List<object>();
                if (e.ValueKind == JsonValueKind.Array) foreach (JsonElement item in e.EnumerateArray()) items.Add(Read(et, item, null));
                if (t.IsArray)
                {
                    Array a = Array.CreateInstance(et, items.Count);
                    for (int i = 0; i < items.Count; i++) a.SetValue(items[i], i);
                    return a;
                }
                var list = (IList)Activator.CreateInstance(t);
                foreach (object o in items) list.Add(o);
                return list;
            }
            if (typeof(Object).IsAssignableFrom(t))
            {
                // Assets are written inline; scene references (components, game objects) are not restored.
                if (typeof(Component).IsAssignableFrom(t) || t == typeof(GameObject) || e.ValueKind != JsonValueKind.Object) return existing;
                if (existing is Object o && o) { Fill(o, e); return o; }
                if (typeof(ScriptableObject).IsAssignableFrom(t)) return ScriptableObject.CreateInstance(t, so => Fill(so, e));
                object asset = Activator.CreateInstance(t, true);
                Fill(asset, e);
                return asset;
            }
            object obj = existing ?? Activator.CreateInstance(t, true);
            Fill(obj, e);
            return obj;
        }

        static void WriteObject(Utf8JsonWriter w, object obj)
        {
            w.WriteStartObject();
            foreach (FieldInfo f in Fields(obj.GetType()))
            {
                w.WritePropertyName(f.Name);
                Write(w, f.FieldType, f.GetValue(obj));
            }
            w.WriteEndObject();
        }

        static void Write(Utf8JsonWriter w, Type t, object v)
        {
            if (t == typeof(string)) w.WriteStringValue((string)v ?? "");
            else if (t == typeof(bool)) w.WriteBooleanValue((bool)v);
            else if (t.IsEnum) w.WriteNumberValue(Convert.ToInt64(v));
            else if (t == typeof(float) || t == typeof(double))
            {
                double d = Convert.ToDouble(v);
                if (!double.IsFinite(d)) w.WriteNumberValue(0);
                else if (t == typeof(float)) w.WriteNumberValue((float)v); else w.WriteNumberValue(d);
            }
            else if (t == typeof(ulong)) w.WriteNumberValue((ulong)v);
            else if (t.IsPrimitive) w.WriteNumberValue(Convert.ToInt64(v));
            else if (ElementType(t) is Type et)
            {
                w.WriteStartArray();
                if (v != null) foreach (object item in (IEnumerable)v) Write(w, et, item);
                w.WriteEndArray();
            }
            else if (typeof(Object).IsAssignableFrom(t))
            {
                var o = v as Object;
                // Assets other than components and game objects are written inline with their
                // fields, whereas Unity writes every UnityEngine.Object reference as an object
                // holding only its instanceID.
                if (o && !(o is Component) && !(o is GameObject)) WriteObject(w, o);
                else { w.WriteStartObject(); w.WriteNumber("instanceID", o ? o.GetInstanceID() : 0); w.WriteEndObject(); }
            }
            else WriteObject(w, v ?? Activator.CreateInstance(t, true));
        }
    }
}
