// Stands in for the Unity engine: JsonUtility with the engine's rules; System.Text.Json reads and writes the text.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
	/// <summary>
	/// Writes and reads the serializable fields of an object: public instance fields and non-public ones marked
	/// [SerializeField], neither static, readonly, const nor [NonSerialized]; nested [Serializable] classes and
	/// structs, arrays and List&lt;T&gt; of them; enums as numbers. Properties and dictionaries are not serialized.
	/// </summary>
	public static class JsonUtility
	{
		const int MaxDepth = 10;

		public static string ToJson(object obj) { return ToJson(obj, false); }

		public static string ToJson(object obj, bool prettyPrint)
		{
			if (obj == null) return "";
			Type t = obj.GetType();
			if (t.IsPrimitive || t == typeof(string) || t.IsArray || t.IsEnum || IsList(t)) return "{}";
			var ms = new MemoryStream();
			using (var w = new Utf8JsonWriter(ms, new JsonWriterOptions { Indented = prettyPrint, IndentSize = 4, Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
				WriteObject(w, obj, 0);
			return Encoding.UTF8.GetString(ms.ToArray());
		}

		public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }

		public static object FromJson(string json, Type type)
		{
			if (string.IsNullOrEmpty(json)) return null;
			if (type.IsPrimitive || type == typeof(string) || type.IsArray || IsList(type))
				throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
			object target = New(type);
			using (JsonDocument doc = Parse(json))
				ReadObject(doc.RootElement, target, 0);
			return target;
		}

		static JsonDocument Parse(string json)
		{
			try { return JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip }); }
			catch (JsonException ex) { throw new ArgumentException("JSON parse error: " + ex.Message, ex); }
		}

		// ---- which fields ----

		static readonly Dictionary<Type, FieldInfo[]> fields_ = new Dictionary<Type, FieldInfo[]>();

		static FieldInfo[] Fields(Type type)
		{
			lock (fields_)
			{
				if (fields_.TryGetValue(type, out FieldInfo[] known)) return known;
				var list = new List<FieldInfo>();
				var chain = new List<Type>();
				for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType) chain.Insert(0, t);
				foreach (Type t in chain)
					foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsDefined(typeof(System.Runtime.CompilerServices.CompilerGeneratedAttribute), false)) continue;
						if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) continue;
						if (!Supported(f.FieldType)) continue;
						list.Add(f);
					}
				return fields_[type] = list.ToArray();
			}
		}

		static bool IsList(Type t) { return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>); }

		static Type ElementType(Type t) { return t.IsArray ? t.GetElementType() : (IsList(t) ? t.GetGenericArguments()[0] : null); }

		static bool IsSimple(Type t)
		{
			return t.IsPrimitive || t.IsEnum || t == typeof(string);
		}

		static bool IsSerializableComposite(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t.IsArray || IsList(t) || t.IsAbstract || t.IsInterface) return false;
			if (t.IsGenericType) return false;
			// Fields of a UnityEngine.Object type are left out of the text here, while Unity
			// writes such a reference as an object holding its instance ID.
			if (typeof(Object).IsAssignableFrom(t) || typeof(Delegate).IsAssignableFrom(t)) return false;
			return t.IsDefined(typeof(SerializableAttribute), false) || t.Namespace == "UnityEngine";
		}

		static bool Supported(Type t)
		{
			if (IsSimple(t) || IsSerializableComposite(t)) return true;
			Type e = ElementType(t);
			return e != null && (IsSimple(e) || IsSerializableComposite(e));
		}

		static object New(Type type)
		{
			if (type.IsValueType) return Activator.CreateInstance(type);
			ConstructorInfo ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
			return ctor != null ? ctor.Invoke(null) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
		}

		// ---- writing ----

		static void WriteObject(Utf8JsonWriter w, object obj, int depth)
		{
			(obj as ISerializationCallbackReceiver)?.OnBeforeSerialize();
			w.WriteStartObject();
			if (depth <= MaxDepth)
				foreach (FieldInfo f in Fields(obj.GetType()))
				{
					w.WritePropertyName(f.Name);
					WriteValue(w, f.FieldType, f.GetValue(obj), depth);
				}
			w.WriteEndObject();
		}

		static void WriteValue(Utf8JsonWriter w, Type type, object value, int depth)
		{
			if (type == typeof(string)) { w.WriteStringValue((string)value ?? ""); return; }
			if (type == typeof(bool)) { w.WriteBooleanValue((bool)value); return; }
			if (type == typeof(float)) { float f = (float)value; w.WriteNumberValue(float.IsFinite(f) ? f : 0f); return; }
			if (type == typeof(double)) { double d = (double)value; w.WriteNumberValue(double.IsFinite(d) ? d : 0.0); return; }
			if (type == typeof(ulong)) { w.WriteNumberValue((ulong)value); return; }
			if (type == typeof(char)) { w.WriteNumberValue((int)(char)value); return; }
			if (type.IsEnum || type.IsPrimitive) { w.WriteNumberValue(Convert.ToInt64(value, CultureInfo.InvariantCulture)); return; }
			Type e = ElementType(type);
			if (e != null)
			{
				w.WriteStartArray();
				if (value != null)
					foreach (object item in (IEnumerable)value) WriteValue(w, e, item ?? (IsSerializableComposite(e) ? New(e) : null), depth + 1);
				w.WriteEndArray();
				return;
			}
			// a null serializable class is written with its default values, as the engine does
			WriteObject(w, value ?? New(type), depth + 1);
		}

		// ---- reading ----

		static readonly JsonElement Empty = JsonDocument.Parse("{}").RootElement.Clone();

		static void ReadObject(JsonElement el, object target, int depth)
		{
			if (el.ValueKind != JsonValueKind.Object || depth > MaxDepth) return;
			foreach (FieldInfo f in Fields(target.GetType()))
			{
				object current = f.GetValue(target);
				if (el.TryGetProperty(f.Name, out JsonElement v) && TryRead(v, f.FieldType, current, depth, out object result)) f.SetValue(target, result);
				// a serializable class the text lacks or gives as null is read as its default values, as the engine does
				else if (current == null && IsSerializableComposite(f.FieldType)) { object made = New(f.FieldType); ReadObject(Empty, made, depth + 1); f.SetValue(target, made); }
			}
			(target as ISerializationCallbackReceiver)?.OnAfterDeserialize();
		}

		static bool TryRead(JsonElement v, Type type, object current, int depth, out object result)
		{
			result = null;
			try
			{
				if (type == typeof(string))
				{
					if (v.ValueKind == JsonValueKind.String) result = v.GetString();
					else if (v.ValueKind == JsonValueKind.Number || v.ValueKind == JsonValueKind.True || v.ValueKind == JsonValueKind.False) result = v.GetRawText();
					else return false;
					return true;
				}
				if (type == typeof(bool))
				{
					if (v.ValueKind == JsonValueKind.True || v.ValueKind == JsonValueKind.False) { result = v.GetBoolean(); return true; }
					if (v.ValueKind == JsonValueKind.Number) { result = v.GetDouble() != 0.0; return true; }
					return false;
				}
				if (type.IsEnum || type.IsPrimitive)
				{
					string raw = v.ValueKind == JsonValueKind.String ? v.GetString() : (v.ValueKind == JsonValueKind.Number ? v.GetRawText() : null);
					if (raw == null) return false;
					Type nt = type.IsEnum ? Enum.GetUnderlyingType(type) : type;
					object n;
					if (nt == typeof(float)) n = float.Parse(raw, CultureInfo.InvariantCulture);
					else if (nt == typeof(double)) n = double.Parse(raw, CultureInfo.InvariantCulture);
					else if (nt == typeof(char)) n = (char)long.Parse(raw, CultureInfo.InvariantCulture);
					else if (raw.IndexOfAny(new[] { '.', 'e', 'E' }) >= 0) n = Convert.ChangeType(Math.Truncate(double.Parse(raw, CultureInfo.InvariantCulture)), nt, CultureInfo.InvariantCulture);
					else if (nt == typeof(ulong)) n = ulong.Parse(raw, CultureInfo.InvariantCulture);
					else n = Convert.ChangeType(decimal.Parse(raw, NumberStyles.Float, CultureInfo.InvariantCulture), nt, CultureInfo.InvariantCulture);
					result = type.IsEnum ? Enum.ToObject(type, n) : n;
					return true;
				}
				Type e = ElementType(type);
				if (e != null)
				{
					if (v.ValueKind != JsonValueKind.Array) return false;
					var items = new List<object>();
					foreach (JsonElement item in v.EnumerateArray())
						items.Add(TryRead(item, e, null, depth + 1, out object r) ? r : (e.IsValueType ? Activator.CreateInstance(e) : (IsSerializableComposite(e) ? New(e) : null)));
					if (type.IsArray)
					{
						Array a = Array.CreateInstance(e, items.Count);
						for (int i = 0; i < items.Count; ++i) a.SetValue(items[i], i);
						result = a;
					}
					else
					{
						var list = (IList)Activator.CreateInstance(type);
						foreach (object item in items) list.Add(item);
						result = list;
					}
					return true;
				}
				if (v.ValueKind != JsonValueKind.Object) return false;
				object target = current ?? New(type);
				ReadObject(v, target, depth + 1);
				result = target;
				return true;
			}
			catch (FormatException) { return false; }
			catch (OverflowException) { return false; }
		}
	}
}
