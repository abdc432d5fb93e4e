/*
 * Turns an object graph into compressed JSON and back by walking fields with reflection. toNode
 * and fromNode mirror each other case by case. Leaves go through System.Text.Json, byte arrays are
 * compressed and base64-encoded, a ReactiveProperty contributes only its value, and arrays, Lists
 * and HashSets become JSON arrays. Anything else becomes an object keyed by field name, including
 * private and inherited fields not marked NonSerialized. A change to one side's rules must be made
 * in the other as well.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace DRAVOVIA.Save
{
	/// <summary>
	/// セーブデータの読み書き。[Serializable]なクラスの全インスタンスフィールド([NonSerialized]以外)をJSONにして
	/// DataOperationで圧縮する。ReactivePropertyは値、byte[]は圧縮してbase64で書く。
	/// </summary>
	internal static class SaveSerializer
	{
		/// <summary>
		/// DeclaredOnly together with the base-type loop in fields visits each declared field once.
		/// This includes private fields of base classes, which GetFields would not return on its
		/// own.
		/// </summary>
		const BindingFlags FIELDS = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		public static byte[] Write(object obj)
		{
			return DataOperation.CompressFromStr(toNode(obj, obj.GetType()).ToJsonString());
		}

		public static T Read<T>(byte[] data)
		{
			var node = JsonNode.Parse(DataOperation.DecompressToStr(data));
			if (node == null)
			{
				throw new InvalidOperationException("save data is empty");
			}
			return (T)fromNode(node, typeof(T));
		}

		static IEnumerable<FieldInfo> fields(Type type)
		{
			for (var t = type; t != null && t != typeof(object); t = t.BaseType)
			{
				foreach (var f in t.GetFields(FIELDS))
				{
					// NotSerialized is the flag that [NonSerialized] sets.
					if ((f.Attributes & FieldAttributes.NotSerialized) == 0)
					{
						yield return f;
					}
				}
			}
		}

		static bool isLeaf(Type t)
		{
			return t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(DateTime);
		}

		// UniRxのReactiveProperty<T>なら値のプロパティを返す
		static PropertyInfo reactiveValue(Type type)
		{
			for (var t = type; t != null; t = t.BaseType)
			{
				// Matching is by generic type name, so a type deriving from a ReactiveProperty`1
				// is also treated as one.
				if (t.IsGenericType && t.GetGenericTypeDefinition().Name == "ReactiveProperty`1")
				{
					return t.GetProperty("Value");
				}
			}
			return null;
		}

		static bool isCollection(Type t)
		{
			if (!t.IsGenericType)
			{
				return false;
			}
			var def = t.GetGenericTypeDefinition();
			return def == typeof(List<>) || def == typeof(HashSet<>);
		}

		static JsonNode toNode(object value, Type type)
		{
			if (value == null)
			{
				return null;
			}
			if (isLeaf(type))
			{
				return JsonSerializer.SerializeToNode(value, type);
			}
			if (type == typeof(byte[]))
			{
				return JsonValue.Create(Convert.ToBase64String(DataOperation.Compress((byte[])value)));
			}
			var rp = reactiveValue(type);
			if (rp != null)
			{
				return toNode(rp.GetValue(value), rp.PropertyType);
			}
			if (type.IsArray || isCollection(type))
			{
				var elementType = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
				var array = new JsonArray();
				foreach (var e in (IEnumerable)value)
				{
					array.Add(toNode(e, elementType));
				}
				return array;
			}
			var obj = new JsonObject();
			foreach (var f in fields(type))
			{
				obj[f.Name] = toNode(f.GetValue(value), f.FieldType);
			}
			return obj;
		}

		static object fromNode(JsonNode node, Type type)
		{
			if (node == null)
			{
				// A JSON null becomes the default for value types (for example, 0 for an int
				// field) and null for references.
				return type.IsValueType ? Activator.CreateInstance(type) : null;
			}
			if (isLeaf(type))
			{
				return node.Deserialize(type);
			}
			if (type == typeof(byte[]))
			{
				return DataOperation.Decompress(Convert.FromBase64String(node.GetValue<string>()));
			}
			var rp = reactiveValue(type);
			if (rp != null)
			{
				// The property type needs a public parameterless constructor here.
				var property = Activator.CreateInstance(type);
				rp.SetValue(property, fromNode(node, rp.PropertyType));
				return property;
			}
			if (type.IsArray)
			{
				var items = node.AsArray();
				var array = Array.CreateInstance(type.GetElementType(), items.Count);
				for (int i = 0; i < items.Count; i++)
				{
					array.SetValue(fromNode(items[i], type.GetElementType()), i);
				}
				return array;
			}
			if (isCollection(type))
			{
				var collection = Activator.CreateInstance(type);
				var add = type.GetMethod("Add");
				foreach (var item in node.AsArray())
				{
					add.Invoke(collection, new[] { fromNode(item, type.GetGenericArguments()[0]) });
				}
				return collection;
			}
			// コンストラクタで初期値を作ってから、書かれているフィールドを上書きする
			var obj = Activator.CreateInstance(type, true);
			var json = node.AsObject();
			foreach (var f in fields(type))
			{
				// Fields absent from the JSON keep their constructor values, and JSON keys with no
				// matching field are ignored.
				if (json.TryGetPropertyValue(f.Name, out var value))
				{
					f.SetValue(obj, fromNode(value, f.FieldType));
				}
			}
			return obj;
		}
	}
}
