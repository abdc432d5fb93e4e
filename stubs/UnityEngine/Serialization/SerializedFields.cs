// The fields Unity serializes for a type (used by Instantiate and the layout loader), for running the game headless on .NET.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

#pragma warning disable SYSLIB0050 // [Serializable] and [NonSerialized] are what Unity reads

namespace UnityEngine.Serialization
{
    public static class SerializedFields
    {
        static readonly Dictionary<Type, FieldInfo[]> cache = new Dictionary<Type, FieldInfo[]>();

        // Public or [SerializeField] instance fields, not readonly, not [NonSerialized], of a type Unity serializes; base classes first.
        public static FieldInfo[] Of(Type type)
        {
            lock (cache)
            {
                if (cache.TryGetValue(type, out var found)) return found;
                var chain = new List<Type>();
                for (var t = type; t != null && t != typeof(object) && t.Assembly != typeof(Object).Assembly; t = t.BaseType) chain.Insert(0, t);
                var fields = chain.SelectMany(t => t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    .Where(f => !f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && IsSerializable(f.FieldType))
                    .ToArray();
                cache[type] = fields;
                return fields;
            }
        }

        public static bool IsSerializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && !t.GetElementType().IsArray && IsSerializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializable(t.GetGenericArguments()[0]);
            // Any struct other than Nullable passes here, with or without [Serializable]; Unity
            // serializes a custom struct only when it is marked [Serializable].
            if (t.IsValueType) return !t.IsGenericType || t.GetGenericTypeDefinition() != typeof(Nullable<>);
            return t.IsClass && !t.IsAbstract && (t.Attributes & TypeAttributes.Serializable) != 0
                && !typeof(Delegate).IsAssignableFrom(t) && !(t.Namespace ?? "").StartsWith("System");
        }
    }
}
