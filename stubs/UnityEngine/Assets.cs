// Stand-in for the Unity engine (UnityEngine, UnityEngine.AddressableAssets,
// UnityEngine.ResourceManagement, UnityEngine.Networking): asset bundles read from the stand-in's
// plain JSON bundle format, JsonUtility (handed on to Newtonsoft.Json), addressable assets kept in
// a key table, and single-player networking (the host is always the server).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceLocations;

namespace UnityEngine
{
    /// <summary>
    /// A bundle file here is JSON: { "assets": [ { "name", "type", ... } ] }. Types: GameObject
    /// (with "object": a node of name, position, rotation, scale, active, layer, components and
    /// children), Material (with "properties"), Texture2D, Sprite, Mesh, RuntimeAnimatorController.
    /// A component is { "type": full type name, field or property: value }; a string value names a
    /// transform of the same prefab ("Name=transform" in a name-and-transform pair list) or another asset of the bundle, and [x, y, z] is a vector.
    /// </summary>
    public class AssetBundle : Object
    {
        private readonly Dictionary<string, JObject> entries = new Dictionary<string, JObject>();
        private readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

        public static AssetBundle LoadFromFile(string path)
        {
            if (!File.Exists(path)) return null;
            var bundle = new AssetBundle { name = Path.GetFileName(path) };
            var root = JObject.Parse(File.ReadAllText(path));
            foreach (JObject entry in root["assets"] ?? new JArray())
                bundle.entries[(string)entry["name"]] = entry;
            return bundle;
        }

        public bool Contains(string name) => entries.ContainsKey(name);

        public T LoadAsset<T>(string name) where T : Object => LoadAsset(name) as T;

        public Object LoadAsset(string name)
        {
            if (name == null || !entries.TryGetValue(name, out var entry)) return null;
            if (loaded.TryGetValue(name, out var done)) return done;
            Object asset;
            switch ((string)entry["type"])
            {
                case "GameObject":
                    asset = BuildPrefab((JObject)entry["object"] ?? new JObject { ["name"] = name });
                    break;
                case "Material":
                    asset = new Material(name, (entry["properties"] ?? new JArray { "_Color", "_MainTex" }).Select(p => (string)p));
                    break;
                case "Texture2D":
                    asset = new Texture2D(2, 2) { name = name };
                    break;
                case "Sprite":
                    asset = new Sprite { name = name, texture = new Texture2D(2, 2) };
                    break;
                case "Mesh":
                    asset = MakeMesh(name, entry["size"]);
                    break;
                case "RuntimeAnimatorController":
                    asset = new RuntimeAnimatorController { name = name };
                    break;
                default:
                    return null;
            }
            asset.name = name;
            loaded[name] = asset;
            return asset;
        }

        private static Mesh MakeMesh(string name, JToken size)
        {
            var s = size != null ? Vec(size) : Vector3.one;
            return new Mesh { name = name, bounds = new Bounds(Vector3.zero, s) };
        }

        private static Vector3 Vec(JToken t) => new Vector3((float)t[0], (float)t[1], (float)t[2]);

        private GameObject BuildPrefab(JObject node)
        {
            var nodes = new List<(GameObject, JObject)>();
            var root = BuildNode(node, null, nodes);
            foreach (var (go, json) in nodes)
                foreach (JObject c in json["components"] ?? new JArray())
                    AddComponent(go, root, c);
            return root;
        }

        private static GameObject BuildNode(JObject node, Transform parent, List<(GameObject, JObject)> nodes)
        {
            var go = new GameObject((string)node["name"] ?? "GameObject", false);
            if (parent != null) { go.transform.parentTransform = parent; parent.children.Add(go.transform); }
            if (node["position"] != null) go.transform.localPosition = Vec(node["position"]);
            if (node["rotation"] != null) go.transform.localRotation = Quaternion.Euler(Vec(node["rotation"]));
            if (node["scale"] != null) go.transform.localScale = Vec(node["scale"]);
            if (node["layer"] != null) go.layer = (int)node["layer"];
            if (node["active"] != null) go.SetActive((bool)node["active"]);
            nodes.Add((go, node));
            foreach (JObject child in node["children"] ?? new JArray()) BuildNode(child, go.transform, nodes);
            return go;
        }

        private void AddComponent(GameObject go, GameObject root, JObject json)
        {
            var typeName = (string)json["type"];
            var type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(typeName)).FirstOrDefault(t => t != null)
                ?? throw new InvalidDataException("bundle " + name + ": unknown component type " + typeName);
            var c = go.GetComponent(type) is Transform ? go.transform : go.AddComponentInternal(type);
            foreach (var prop in json.Properties())
            {
                if (prop.Name == "type") continue;
                var field = type.GetField(prop.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                var property = field == null ? type.GetProperty(prop.Name, BindingFlags.Instance | BindingFlags.Public) : null;
                var target = field?.FieldType ?? property?.PropertyType
                    ?? throw new InvalidDataException("bundle " + name + ": " + typeName + " has no member " + prop.Name);
                var value = Convert(prop.Value, target, root);
                if (field != null) field.SetValue(c, value); else property.SetValue(c, value);
            }
        }

        private object Convert(JToken token, Type target, GameObject root)
        {
            if (target == typeof(Vector3)) return Vec(token);
            if (target == typeof(Mesh)) return MakeMesh("mesh", token);
            if (token.Type == JTokenType.String && typeof(Object).IsAssignableFrom(target))
            {
                var wanted = (string)token;
                if (target == typeof(Transform) || target == typeof(GameObject) || typeof(Component).IsAssignableFrom(target))
                {
                    var t = root.GetComponentsInChildren<Transform>(true).FirstOrDefault(x => x.name == wanted);
                    if (t == null) return null;
                    return target == typeof(Transform) ? (object)t : target == typeof(GameObject) ? t.gameObject : t.gameObject.GetComponent(target);
                }
                return LoadAsset(wanted);
            }
            if (target.IsArray && token is JArray array)
            {
                var et = target.GetElementType();
                var result = Array.CreateInstance(et, array.Count);
                var nameField = et.GetField("name");
                var transformField = et.GetField("transform");
                for (int i = 0; i < array.Count; i++)
                {
                    object item;
                    if (et.IsValueType && nameField != null && transformField != null && array[i].Type == JTokenType.String)
                    {
                        // A name-and-transform pair: "Name" or "Name=transform name" of this prefab.
                        var parts = ((string)array[i]).Split('=');
                        item = Activator.CreateInstance(et);
                        nameField.SetValue(item, parts[0]);
                        transformField.SetValue(item, Convert(parts[parts.Length - 1], typeof(Transform), root));
                    }
                    else item = Convert(array[i], et, root);
                    result.SetValue(item, i);
                }
                return result;
            }
            return token.ToObject(target);
        }
    }

    public static class JsonUtility
    {
        /// <summary>
        /// Newtonsoft.Json fills public properties and dictionaries and ignores Unity's
        /// serialization attributes, so it can read JSON that Unity's JsonUtility would leave
        /// partly unfilled, since that class only fills serializable fields.
        /// </summary>
        public static T FromJson<T>(string json) => JsonConvert.DeserializeObject<T>(json);
    }
}

namespace UnityEngine.ResourceManagement.ResourceLocations
{
    public interface IResourceLocation { string PrimaryKey { get; } }
}

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    /// <summary>An asset load that the stand-in has always finished at once.</summary>
    public struct AsyncOperationHandle<T> : IEnumerator
    {
        public T Result { get; }
        public AsyncOperationHandle(T result) { Result = result; }
        public bool IsDone => true;
        public T WaitForCompletion() => Result;
        object IEnumerator.Current => null;
        bool IEnumerator.MoveNext() => false;
        void IEnumerator.Reset() { }
    }
}

namespace UnityEngine.AddressableAssets
{
    public class AssetReference
    {
        public object RuntimeKey { get; }
        public AssetReference(string key) { RuntimeKey = key; }
        /// <summary>
        /// Any non-empty string is a valid key here, while the Addressables package also requires
        /// the key to parse as an asset GUID.
        /// </summary>
        public bool RuntimeKeyIsValid() => RuntimeKey is string s && s.Length > 0;
    }
    public class AssetReferenceGameObject : AssetReference { public AssetReferenceGameObject(string key) : base(key) { } }

    /// <summary>Addressable assets by key; the game's stand-in registers its stock assets here.</summary>
    public static class Addressables
    {
        private static readonly Dictionary<string, Object> table = new Dictionary<string, Object>();
        private class Location : IResourceLocation { public string PrimaryKey { get; set; } }

        public static void Register(string key, Object asset) => table[key] = asset;

        public static AsyncOperationHandle<T> LoadAssetAsync<T>(object key)
        {
            var k = key is IResourceLocation l ? l.PrimaryKey : key as string;
            return new AsyncOperationHandle<T>(k != null && table.TryGetValue(k, out var o) && o is T t ? t : default);
        }

        public static AsyncOperationHandle<IList<IResourceLocation>> LoadResourceLocationsAsync(object key, Type type)
        {
            IList<IResourceLocation> list = new List<IResourceLocation>();
            if (key is string k && table.TryGetValue(k, out var o) && (type == null || type.IsInstanceOfType(o)))
                list.Add(new Location { PrimaryKey = k });
            return new AsyncOperationHandle<IList<IResourceLocation>>(list);
        }
    }
}

namespace UnityEngine.Networking
{
    /// <summary>Single-player host: this process is always the server.</summary>
    public static class NetworkServer
    {
        /// <summary>
        /// This stays true without a server being started, whereas in UNet it is true only while a
        /// server is running.
        /// </summary>
        public static bool active = true;
        /// <summary>
        /// This does nothing here, while UNet's Spawn registers the object with the server and
        /// sends it to every connected client.
        /// </summary>
        public static void Spawn(GameObject o) { }
        public static void Destroy(GameObject o) => Object.Destroy(o);
    }

    /// <summary>Keeps written values in order for a NetworkReader made from it.</summary>
    public class NetworkWriter
    {
        /// <summary>
        /// The writer keeps boxed values in a list instead of a byte stream, so each read must name
        /// the same type in the same order as the write, or the cast throws.
        /// </summary>
        internal readonly List<object> values = new List<object>();
        public void Write(GameObject value) => values.Add(value);
        public void Write(bool value) => values.Add(value);
        public void Write(float value) => values.Add(value);
        public void Write(Vector3 value) => values.Add(value);
    }

    public class NetworkReader
    {
        private readonly List<object> values;
        private int next;
        /// <summary>
        /// The reader uses the writer's list and does not take its own copy.
        /// </summary>
        public NetworkReader(NetworkWriter writer) { values = writer.values; }
        public GameObject ReadGameObject() => (GameObject)values[next++];
        public bool ReadBoolean() => (bool)values[next++];
        public float ReadSingle() => (float)values[next++];
        public Vector3 ReadVector3() => (Vector3)values[next++];
    }
}
