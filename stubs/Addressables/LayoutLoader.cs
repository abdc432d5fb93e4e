// Small working replacement for Unity's scene and prefab files: builds scenes, prefabs and assets from JSON layouts under Engine.AddressablesRoot, for running the game headless on .NET.
/*
 Layout format. A layout holds only what the engine cannot infer (DESIGN.md "Prefab and scene layouts").

 - `X.prefab`: one node. `X.unity`: an array of root nodes (or one node). The scene is named after the file stem.
 - node: {"name": "Fade", "active": false, "components": ["Full.Type.Name", ...], "fields": {...}, "children": [node, ...]}
   Every key is optional; a root is named after the file stem, a child "GameObject". Nested types: "Outer+Inner".
 - "fields": serialized field name -> value, set on the first component of the node that has the field; a name that
   no component has as a field sets a property of a component or of the Transform ("localPosition", "enabled", "sizeDelta").
 - values: number, string, bool; enum member name; [x, y(, z(, w))] for vectors, colours, rects and quaternions;
   a string address for an asset (ScriptableObject `.asset`, TextAsset file, prefab, or a placeholder Sprite,
   AudioClip, Material... named after the file stem); {"ref": "path"} for an object in this layout: a path below
   the prefab's root ("" = the root) or, in a scene, starting with a root's name; the component is picked by the field's type;
   {"prefab": node} or {"prefab": "address"}: a prefab (a template that is never awakened, for Instantiate);
   a node object for a Component/GameObject field: a child made from that node (named after the field by default);
   an object of field values for a [Serializable] class (or an inline ScriptableObject, or an asset such as a Mesh);
   a number for a list or array: that many elements, each filled by the rule below (children "field_0", "field_1"...);
   an array for a list or array: its elements;
   UnityEvent: [{"target": "path", "method": "Name", "arg": value}] ("arg" optional; a method of a component of the
   target or of its GameObject). Instantiate copies them.
 - `.asset`: a JSON object of the ScriptableObject's serialized fields, same values.

 Every serialized field the layout does not give is filled as Unity would after loading, plus the rule for references:
 strings become "", lists and arrays empty, [Serializable] classes an instance (filled the same way); a Component
 field gets the child named after the field (without "m_") with that component, else for a game type the instance on
 this object or above it, else a new child so named; a GameObject/Transform field gets the child named after the field;
 art (Sprite, Texture2D, Material, AudioClip, fonts...) a blank placeholder named after the field; a ScriptableObject
 of the game stays null. ISerializationCallbackReceiver.OnAfterDeserialize runs on what was filled.
*/
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;

namespace UnityEngine.AddressableAssets
{
    internal static class LayoutLoader
    {
        static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
        static readonly Dictionary<string, ScriptableObject> assets = new Dictionary<string, ScriptableObject>();
        static GameObject templates;

#pragma warning disable CA2255 // the Stubs assembly sets the build-scene hook when it loads
        [ModuleInitializer]
        internal static void Init()
        {
            SceneManager.BuildSceneLoader = name => BuildScene("Scenes/" + name + ".unity");
            Engine.Resetting += () =>
            {
                prefabs.Clear();
                assets.Clear();
            };
        }

        // ---- entry points (Addressables) ----

        internal static object LoadAsset(string address, Type type)
        {
            if (type == typeof(TextAsset)) return LoadText(address);
            if (IsGameAsset(type)) return LoadScriptableObject(address, type);
            if (IsArt(type)) return Placeholder(type, Stem(address));
            throw new InvalidOperationException($"Addressables: cannot load '{address}' as {type.Name}");
        }

        internal static GameObject Instantiate(string address, Transform parent, bool instantiateInWorldSpace)
        {
            return Object.Instantiate(LoadPrefab(address), parent, instantiateInWorldSpace);
        }

        internal static Scene LoadScene(string address)
        {
            var scene = BuildScene(address);
            Engine.Print("scene", "loaded " + scene.name);
            return scene;
        }

        // Builds the scene's roots in a new scene (the active one while they are made); Awake/OnEnable follow.
        static Scene BuildScene(string address)
        {
            var json = ReadJson(address);
            var scene = SceneManager.CreateScene(Stem(address));
            var previous = SceneManager.sceneCount > 1 ? SceneManager.GetActiveScene() : scene;
            SceneManager.SetActiveScene(scene);
            var batch = Engine.BatchCreate();
            try
            {
                Reading(address, () =>
                {
                    var build = new Build(address, true);
                    var nodes = json.ValueKind == JsonValueKind.Array ? json.EnumerateArray().ToArray() : new[] { json };
                    foreach (var node in nodes) build.roots.Add(build.Create(node, null, Stem(address)));
                    build.FillAll();
                    return build;
                });
            }
            finally
            {
                SceneManager.SetActiveScene(previous);
                batch.Dispose();
            }
            return scene;
        }

        // ---- files ----

        static string FileOf(string address) => Path.Combine(Engine.AddressablesRoot, address);
        static string Stem(string address) => Path.GetFileNameWithoutExtension(address);

        static Exception Missing(string address) =>
            new FileNotFoundException($"Addressables: nothing at address '{address}' (no file {FileOf(address)})");

        static JsonElement ReadJson(string address)
        {
            if (!File.Exists(FileOf(address))) throw Missing(address);
            var options = new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true };
            using (var doc = JsonDocument.Parse(File.ReadAllText(FileOf(address)), options))
                return doc.RootElement.Clone();
        }

        static TextAsset LoadText(string address)
        {
            if (!File.Exists(FileOf(address))) throw Missing(address);
            return new TextAsset(File.ReadAllText(FileOf(address))) { name = Stem(address) };
        }

        static ScriptableObject LoadScriptableObject(string address, Type type)
        {
            if (assets.TryGetValue(address, out var so) && so != null && type.IsInstanceOfType(so)) return so;
            so = ScriptableObject.CreateInstance(type);
            so.name = Stem(address);
            var json = ReadJson(address);
            Reading(address, () => new Build(address).Fill(so, type, json, null));
            assets[address] = so;
            return so;
        }

        // A prefab is a template under an inactive root kept across scenes: it is never awakened, and Instantiate copies it.
        static GameObject LoadPrefab(string address)
        {
            if (prefabs.TryGetValue(address, out var template) && template != null) return template;
            template = MakeTemplate(ReadJson(address), Stem(address), address);
            prefabs[address] = template;
            return template;
        }

        static GameObject MakeTemplate(JsonElement node, string name, string address)
        {
            if (templates == null)
            {
                templates = new GameObject("Addressables prefabs");
                templates.SetActive(false);
                Object.DontDestroyOnLoad(templates);
            }
            using (Engine.BatchCreate())
                return Reading(address, () =>
                {
                    var build = new Build(address);
                    var root = build.Create(node, templates.transform, name);
                    build.roots.Add(root);
                    build.FillAll();
                    return root;
                });
        }

        // Errors while reading a layout name it.
        static T Reading<T>(string address, Func<T> read)
        {
            try
            {
                return read();
            }
            catch (Exception e) when (!e.Message.Contains(address))
            {
                throw new InvalidOperationException($"layout {address}: {e.Message}", e);
            }
        }

        // ---- types ----

        static readonly Assembly stubs = typeof(Object).Assembly;

        static bool IsGameType(Type t) => t.Assembly != stubs;
        static bool IsGameAsset(Type t) => typeof(ScriptableObject).IsAssignableFrom(t) && IsGameType(t);
        static bool IsArt(Type t) => typeof(Object).IsAssignableFrom(t) && !typeof(Component).IsAssignableFrom(t)
            && t != typeof(GameObject) && !IsGameAsset(t);

        static Object Placeholder(Type type, string name)
        {
            var o = typeof(ScriptableObject).IsAssignableFrom(type) ? ScriptableObject.CreateInstance(type)
                : type == typeof(Texture2D) ? new Texture2D(1, 1) : (Object)Activator.CreateInstance(type, true);
            o.name = name;
            return o;
        }

        static Type FindType(string name)
        {
            var t = Type.GetType(name);
            if (t != null) return t;
            Assembly.Load("Assembly-CSharp"); // the game's scripts, as Unity's player names them
            foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
                if ((t = a.GetType(name)) != null) return t;
            throw new InvalidOperationException($"no type '{name}'");
        }

        // As Unity's deserializer: a class with no parameterless constructor is made without one.
        static object New(Type t)
        {
            try { return Activator.CreateInstance(t, true); }
            catch (MissingMethodException) { return RuntimeHelpers.GetUninitializedObject(t); }
        }

        static bool IsList(Type t, out Type element)
        {
            element = t.IsArray ? t.GetElementType()
                : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;
            return element != null;
        }

        static object MakeList(Type t, Type element, List<object> items)
        {
            if (t.IsArray)
            {
                var array = Array.CreateInstance(element, items.Count);
                for (int i = 0; i < items.Count; i++) array.SetValue(items[i], i);
                return array;
            }
            var list = (IList)Activator.CreateInstance(t);
            foreach (var item in items) list.Add(item);
            return list;
        }

        static string FieldName(string field) => field.StartsWith("m_") ? field.Substring(2) : field;

        // ---- one layout being built ----

        sealed class Build
        {
            readonly string address;
            readonly bool isScene;
            internal readonly List<GameObject> roots = new List<GameObject>();
            readonly Queue<(Component component, Dictionary<string, JsonElement> fields)> toFill = new Queue<(Component, Dictionary<string, JsonElement>)>();
            readonly List<(GameObject go, Dictionary<string, JsonElement> fields)> nodes = new List<(GameObject, Dictionary<string, JsonElement>)>();

            readonly HashSet<Component> queued = new HashSet<Component>();
            int enqueuedNodes;

            internal Build(string address, bool isScene = false)
            {
                this.address = address;
                this.isScene = isScene;
            }

            Exception Error(string text) => new InvalidOperationException(text);

            // Makes the node's object, components and children; their fields are filled by FillAll once the tree exists.
            internal GameObject Create(JsonElement node, Transform parent, string defaultName, Type required = null)
            {
                string name = node.TryGetProperty("name", out var n) ? n.GetString() : defaultName;
                var types = new List<Type>();
                if (node.TryGetProperty("components", out var cs))
                    foreach (var c in cs.EnumerateArray()) types.Add(FindType(c.GetString()));
                if (required != null && required != typeof(GameObject) && !types.Any(required.IsAssignableFrom)) types.Add(required);
                if (parent is RectTransform) types.Insert(0, typeof(RectTransform));
                var go = new GameObject(name, types.ToArray());
                if (parent != null) go.transform.SetParent(parent, false);
                if (node.TryGetProperty("active", out var active)) go.SetActive(active.GetBoolean());
                var fields = new Dictionary<string, JsonElement>();
                if (node.TryGetProperty("fields", out var fs))
                    foreach (var f in fs.EnumerateObject()) fields[f.Name] = f.Value;
                nodes.Add((go, fields));
                if (node.TryGetProperty("children", out var children))
                    foreach (var child in children.EnumerateArray()) Create(child, go.transform, "GameObject");
                return go;
            }

            internal void FillAll()
            {
                EnqueueNodes();
                while (toFill.Count > 0)
                {
                    var (c, fields) = toFill.Dequeue();
                    Fill(c, c.GetType(), fields, c.gameObject);
                }
            }

            // Queues the components of the nodes made since the last call, with the fields their node gives.
            void EnqueueNodes()
            {
                for (; enqueuedNodes < nodes.Count; enqueuedNodes++)
                {
                    var (go, fields) = nodes[enqueuedNodes];
                    var components = go.GetComponents<Component>();
                    var given = components.ToDictionary(c => c, c => new Dictionary<string, JsonElement>());
                    foreach (var pair in fields)
                    {
                        var owner = components.FirstOrDefault(c => SerializedFields.Of(c.GetType()).Any(f => f.Name == pair.Key));
                        if (owner != null) given[owner][pair.Key] = pair.Value;
                        else SetProperty(components, pair.Key, pair.Value);
                    }
                    foreach (var c in components) Enqueue(c, given[c]);
                }
            }

            void Enqueue(Component c, Dictionary<string, JsonElement> fields)
            {
                if (!(c is Transform) && queued.Add(c)) toFill.Enqueue((c, fields));
            }

            void SetProperty(Component[] components, string name, JsonElement value)
            {
                foreach (var c in components)
                {
                    var p = c.GetType().GetProperty(name, BindingFlags.Instance | BindingFlags.Public);
                    if (p == null || !p.CanWrite) continue;
                    p.SetValue(c, Value(value, p.PropertyType, c.gameObject, name));
                    return;
                }
                throw Error($"no field or property '{name}' on '{components[0].name}'");
            }

            internal object Fill(object target, Type type, JsonElement json, GameObject owner)
            {
                var fields = new Dictionary<string, JsonElement>();
                foreach (var f in json.EnumerateObject()) fields[f.Name] = f.Value;
                Fill(target, type, fields, owner);
                return target;
            }

            // Sets the given fields, fills the others by the rule, then OnAfterDeserialize.
            void Fill(object target, Type type, Dictionary<string, JsonElement> given, GameObject owner)
            {
                var serialized = SerializedFields.Of(type);
                foreach (var key in given.Keys)
                    if (!serialized.Any(f => f.Name == key)) throw Error($"{type.Name} has no serialized field '{key}'");
                foreach (var f in serialized)
                {
                    if (given.TryGetValue(f.Name, out var json))
                        f.SetValue(target, Value(json, f.FieldType, owner, FieldName(f.Name)));
                    else if (IsGameType(type))
                        f.SetValue(target, Default(f.FieldType, f.GetValue(target), owner, FieldName(f.Name), true));
                }
                if (target is ISerializationCallbackReceiver receiver) receiver.OnAfterDeserialize();
            }

            // The value Unity would hold for a field the layout does not give, with the rule for references.
            object Default(Type t, object current, GameObject owner, string name, bool mayUseAncestor)
            {
                if (t == typeof(string)) return current ?? "";
                if (IsList(t, out var element)) return current ?? MakeList(t, element, new List<object>());
                if (typeof(Object).IsAssignableFrom(t))
                    return current is Object o && o != null ? o : DefaultObject(t, owner, name, mayUseAncestor);
                if (t.IsClass && SerializedFields.IsSerializable(t))
                {
                    var instance = current ?? New(t);
                    if (IsGameType(t)) Fill(instance, t, new Dictionary<string, JsonElement>(), owner);
                    return instance;
                }
                return current ?? (t.IsValueType ? Activator.CreateInstance(t) : null);
            }

            Object DefaultObject(Type t, GameObject owner, string name, bool mayUseAncestor)
            {
                if (IsArt(t)) return Placeholder(t, name);
                if (IsGameAsset(t) || owner == null) return null;
                var child = owner.transform.Find(name)?.gameObject;
                if (child == null && typeof(Component).IsAssignableFrom(t) && !(typeof(Transform).IsAssignableFrom(t)))
                {
                    if (mayUseAncestor && IsGameType(t))
                        for (var p = owner.transform; p != null; p = p.parent)
                        {
                            var found = p.GetComponent(t);
                            if (found != null) return found;
                        }
                    if (t.IsAbstract) return null;
                }
                if (child == null) child = NewChild(owner, name, t);
                return Pick(child, t, true);
            }

            GameObject NewChild(GameObject owner, string name, Type t)
            {
                var types = new List<Type>();
                if (owner.transform is RectTransform) types.Add(typeof(RectTransform));
                var go = new GameObject(name, types.ToArray());
                go.transform.SetParent(owner.transform, false);
                return go;
            }

            // The object or component of type t on go; a missing component is added (and filled) when allowed.
            Object Pick(GameObject go, Type t, bool add)
            {
                if (t == typeof(GameObject)) return go;
                var c = go.GetComponent(t);
                if (c == null && add && !t.IsAbstract)
                {
                    c = go.AddComponent(t);
                    Enqueue(c, new Dictionary<string, JsonElement>());
                }
                if (c == null) throw Error($"'{go.name}' has no {t.Name}");
                return c;
            }

            // A path below the prefab's root ("" = the root), or in a scene a path starting with a root's name.
            GameObject Find(string path)
            {
                GameObject found;
                if (!isScene) found = path == "" ? roots[0] : roots[0].transform.Find(path)?.gameObject;
                else
                {
                    int slash = path.IndexOf('/');
                    var root = roots.FirstOrDefault(r => r.name == (slash < 0 ? path : path.Substring(0, slash)));
                    found = root == null || slash < 0 ? root : root.transform.Find(path.Substring(slash + 1))?.gameObject;
                }
                return found ?? throw Error($"no object at '{path}'");
            }

            // A layout value converted to the field's type.
            internal object Value(JsonElement v, Type t, GameObject owner, string name)
            {
                if (v.ValueKind == JsonValueKind.Null) return t.IsValueType ? Activator.CreateInstance(t) : null;
                if (t == typeof(string)) return v.ValueKind == JsonValueKind.String ? v.GetString() : v.GetRawText();
                if (t == typeof(bool)) return v.GetBoolean();
                if (t.IsEnum) return v.ValueKind == JsonValueKind.Number ? Enum.ToObject(t, v.GetInt64()) : Enum.Parse(t, v.GetString());
                if (t.IsPrimitive) return Convert.ChangeType(v.GetDouble(), t, CultureInfo.InvariantCulture);
                if (IsList(t, out var element)) return ListValue(v, t, element, owner, name);
                if (t.IsValueType && v.ValueKind == JsonValueKind.Array) return StructValue(v, t);
                if (t == typeof(UnityEvent)) return EventValue(v, owner);
                if (typeof(Object).IsAssignableFrom(t)) return ObjectValue(v, t, owner, name);
                if (v.ValueKind == JsonValueKind.Object)
                {
                    var instance = New(t);
                    Fill(instance, t, v, owner);
                    return instance;
                }
                throw Error($"cannot read {v.GetRawText()} as {t.Name} ('{name}')");
            }

            object ListValue(JsonElement v, Type t, Type element, GameObject owner, string name)
            {
                var items = new List<object>();
                if (v.ValueKind == JsonValueKind.Number)
                    for (int i = 0; i < v.GetInt32(); i++) items.Add(Default(element, null, owner, name + "_" + i, false));
                else
                {
                    int i = 0;
                    foreach (var e in v.EnumerateArray()) items.Add(Value(e, element, owner, name + "_" + i++));
                }
                return MakeList(t, element, items);
            }

            object StructValue(JsonElement v, Type t)
            {
                var numbers = v.EnumerateArray().Select(e => e.GetDouble()).ToArray();
                var ctor = t.GetConstructors().FirstOrDefault(c => c.GetParameters().Length == numbers.Length
                    && c.GetParameters().All(p => p.ParameterType.IsPrimitive));
                if (ctor == null) throw Error($"no {t.Name} from {v.GetRawText()}");
                var args = ctor.GetParameters().Select((p, i) => Convert.ChangeType(numbers[i], p.ParameterType, CultureInfo.InvariantCulture)).ToArray();
                return ctor.Invoke(args);
            }

            // Persistent listeners: a method with no parameter or one (given by "arg") on a component of the target, or on the GameObject.
            UnityEvent EventValue(JsonElement v, GameObject owner)
            {
                var e = new UnityEvent();
                foreach (var call in v.EnumerateArray())
                {
                    var go = Find(call.GetProperty("target").GetString());
                    string method = call.GetProperty("method").GetString();
                    bool hasArg = call.TryGetProperty("arg", out var arg);
                    var targets = go.GetComponents<Component>().Cast<object>().Append(go);
                    var found = targets.Select(o => (o, m: o.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                            .FirstOrDefault(m => m.Name == method && m.GetParameters().Length == (hasArg ? 1 : 0))))
                        .FirstOrDefault(x => x.m != null);
                    if (found.m == null) throw Error($"no method {method} on '{go.name}'");
                    var args = hasArg ? new[] { Value(arg, found.m.GetParameters()[0].ParameterType, owner, method) } : null;
                    var (target, m) = found;
                    e.AddPersistent((Object)target, m, args);
                }
                return e;
            }

            object ObjectValue(JsonElement v, Type t, GameObject owner, string name)
            {
                if (v.ValueKind == JsonValueKind.String)
                {
                    string address = v.GetString();
                    if (t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t)) return Pick(LoadPrefab(address), t, false);
                    return LoadAsset(address, t);
                }
                if (v.ValueKind != JsonValueKind.Object) throw Error($"cannot read {v.GetRawText()} as {t.Name} ('{name}')");
                if (v.TryGetProperty("ref", out var path)) return Pick(Find(path.GetString()), t, false);
                if (v.TryGetProperty("prefab", out var prefab))
                {
                    var template = prefab.ValueKind == JsonValueKind.String ? LoadPrefab(prefab.GetString()) : MakeTemplate(prefab, name, address);
                    return Pick(template, t, false);
                }
                if (IsArt(t))
                {
                    // an asset made in place, e.g. a mesh with its blend shapes: {"blendShapeNames": [...]}
                    var art = Placeholder(t, name);
                    foreach (var p in v.EnumerateObject())
                    {
                        var f = t.GetField(p.Name, BindingFlags.Instance | BindingFlags.Public);
                        if (f == null) throw Error($"no field '{p.Name}' on {t.Name}");
                        f.SetValue(art, Value(p.Value, f.FieldType, owner, p.Name));
                    }
                    return art;
                }
                if (IsGameAsset(t))
                {
                    var so = ScriptableObject.CreateInstance(t);
                    so.name = name;
                    Fill(so, t, v, null);
                    return so;
                }
                if (owner == null) throw Error($"a node for '{name}' outside a tree");
                var child = Create(v, owner.transform, name, t);
                EnqueueNodes();
                return Pick(child, t, false);
            }
        }
    }
}
