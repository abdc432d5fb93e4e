// Instantiate for the Unity stand-in: a deep copy of an object tree with references inside it remapped to the copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.Serialization;

namespace UnityEngine
{
    internal static class Cloner
    {
        public static T Clone<T>(T original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation) where T : Object
        {
            if (!Object.Alive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null) return (T)original.CloneObject();

            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject copy;
            using (Engine.BatchCreate())
            {
                copy = CopyTree(source, map);
                copy.name = source.name + "(Clone)";
                foreach (var pair in map)
                    if (pair.Key is Component c && !(c is Transform))
                    {
                        CopyEngineFields(c, (Component)pair.Value, map);
                        CopyFields(c, pair.Value, map);
                    }
                var t = copy.transform;
                if (position.HasValue) { t.localPosition = position.Value; t.localRotation = rotation.Value; }
                else if (worldPositionStays) { t.localPosition = source.transform.position; t.localRotation = source.transform.rotation; }
                if (parent != null) t.SetParent(parent, position.HasValue || worldPositionStays);
                foreach (var value in map.Values)
                    if (value is ISerializationCallbackReceiver r)
                    {
                        try { r.OnAfterDeserialize(); }
                        catch (Exception e) { Engine.LogException(e); }
                    }
            }
            return (T)(original is GameObject ? copy : map[original]);
        }

        static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
        {
            var st = source.transform;
            var copy = new GameObject(source.name, st is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
            copy.active = source.active;
            var ct = copy.transform;
            ct.localPosition = st.localPosition; ct.localRotation = st.localRotation; ct.localScale = st.localScale;
            if (st is RectTransform sr && ct is RectTransform cr)
            {
                cr.sizeDelta = sr.sizeDelta; cr.pivot = sr.pivot; cr.anchorMin = sr.anchorMin; cr.anchorMax = sr.anchorMax;
            }
            map[source] = copy;
            map[st] = ct;
            foreach (var c in source.components)
            {
                if (c is Transform || c.destroyed) continue;
                var cc = (Component)Activator.CreateInstance(c.GetType(), true);
                cc.go = copy;
                copy.components.Add(cc);
                map[c] = cc;
                if (c is Behaviour b) ((Behaviour)cc).SetEnabledSilently(b.enabled);
                Engine.ComponentAdded(cc);
            }
            foreach (var child in st.children)
            {
                if (child.gameObject.destroyed) continue;
                var cc = CopyTree(child.gameObject, map);
                cc.transform.parentTransform = ct;
                ct.children.Add(cc.transform);
            }
            return copy;
        }

        // The engine's own components (renderers, audio, UI, text...) keep their state in fields of theirs: copy those too.
        static void CopyEngineFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            for (var t = from.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
            {
                if (t.Assembly != typeof(Object).Assembly) continue;
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var v = f.GetValue(from);
                    if (v is Delegate) continue;
                    if (v is ICollection && !(v is Array) && v.GetType().IsGenericType) v = Activator.CreateInstance(v.GetType(), v);
                    f.SetValue(to, CopyValue(v, map));
                }
            }
        }

        // Copies the serialized fields of `from` into `to`; map (may be null) remaps Objects inside the copied tree.
        public static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            foreach (var f in SerializedFields.Of(from.GetType()))
                f.SetValue(to, CopyValue(f.GetValue(from), map));
        }

        static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                // A null field stays null in the copy, while Unity's serializer fills a null field
                // of a serializable class type with a new instance when it instantiates.
                case null: return null;
                case Object o: return map != null && map.TryGetValue(o, out var m) ? m : o;
                case Events.UnityEvent e: return e.Clone(o => map != null && map.TryGetValue(o, out var m) ? m : o);
                case string _: return value;
                case Array a:
                    var array = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) array.SetValue(CopyValue(a.GetValue(i), map), i);
                    return array;
                case IList list when value.GetType().IsGenericType:
                    var newList = (IList)Activator.CreateInstance(value.GetType());
                    foreach (var item in list) newList.Add(CopyValue(item, map));
                    return newList;
            }
            var type = value.GetType();
            // Structs are returned as they are, so a list or serializable object held in a struct
            // field stays shared between original and copy, whereas Unity's Instantiate gives the
            // copy its own serialized data.
            if (type.IsValueType || !SerializedFields.IsSerializable(type)) return value;
            object copy;
            // The copy takes the value's runtime type, so a subclass stored in a field stays a
            // subclass; Unity's serializer, outside [SerializeReference], rebuilds such a field as
            // its declared type.
            try { copy = Activator.CreateInstance(type, true); }
            catch (MissingMethodException) { copy = RuntimeHelpers.GetUninitializedObject(type); }
            CopyFields(value, copy, map);
            return copy;
        }
    }
}
