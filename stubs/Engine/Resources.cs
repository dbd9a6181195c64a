// Stand-in for Unity's Resources, PlayerPrefs and Application (UnityEngine): data, views and
// saves are JSON files; art and sound are blank placeholders.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine.U2D;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        public string text;
    }

    public static class Resources
    {
        static readonly Dictionary<(Type, string), Object> cache = new Dictionary<(Type, string), Object>();
        static Dictionary<string, Type> componentTypes;

        internal static void Clear() => cache.Clear();

        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));

        /// <summary>
        /// Sprites, atlases, materials and audio clips always come back as blank new assets, even
        /// when no file exists; Unity's Resources.Load returns null for a path it cannot find.
        /// </summary>
        public static Object Load(string path, Type type)
        {
            if (cache.TryGetValue((type, path), out var cached)) return cached;
            var name = Path.GetFileName(path);
            Object asset = null;
            var file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".json");
            if (type == typeof(Sprite) || type == typeof(SpriteAtlas) || type == typeof(Material) || type == typeof(AudioClip))
                asset = (Object)Activator.CreateInstance(type);
            else if (!File.Exists(file))
                return null;
            else if (type == typeof(TextAsset))
                asset = new TextAsset { text = File.ReadAllText(file) };
            else if (type == typeof(GameObject))
                asset = Build(name, JObject.Parse(File.ReadAllText(file)), null);
            else if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                asset = (Object)Activator.CreateInstance(type);
                foreach (var p in JObject.Parse(File.ReadAllText(file)).Properties())
                {
                    var field = type.GetField(p.Name);
                    field.SetValue(asset, Convert(p.Value, field.FieldType));
                }
            }
            if (asset != null) asset.name = name;
            return cache[(type, path)] = asset;
        }

        // A prefab file: tag, layer, active, position, rotation (Euler), scale, components by
        // type name with field values, children by name.
        static GameObject Build(string name, JObject json, Transform parent)
        {
            var go = new GameObject(name, true);
            go.tag = (string)json["tag"] ?? go.tag;
            go.layer = (int?)json["layer"] ?? 0;
            go.SetActiveQuiet((bool?)json["active"] ?? true);
            var t = go.transform;
            if (parent) t.SetParent(parent, false);
            if (json["position"] != null) t.localPosition = json["position"].ToObject<Vector3>();
            if (json["rotation"] != null) t.localRotation = Quaternion.Euler(json["rotation"].ToObject<Vector3>());
            if (json["scale"] != null) t.localScale = json["scale"].ToObject<Vector3>();
            foreach (var c in (json["components"] as JObject)?.Properties() ?? Enumerable.Empty<JProperty>())
            {
                var component = go.AddComponent(ComponentType(c.Name));
                foreach (var v in ((JObject)c.Value).Properties())
                {
                    var field = Prefabs.SerializedFields(component.GetType()).First(f => f.Name == v.Name);
                    field.SetValue(component, Convert(v.Value, field.FieldType));
                }
            }
            foreach (var child in (json["children"] as JObject)?.Properties() ?? Enumerable.Empty<JProperty>())
                Build(child.Name, (JObject)child.Value, t);
            if (!parent) Prefabs.Fill(go);
            return go;
        }

        // A reference to another asset is written as its path.
        static object Convert(JToken value, Type type)
        {
            if (type.IsArray && typeof(Object).IsAssignableFrom(type.GetElementType()))
            {
                var items = value.Select(v => Convert(v, type.GetElementType())).ToArray();
                var array = Array.CreateInstance(type.GetElementType(), items.Length);
                Array.Copy(items, array, items.Length);
                return array;
            }
            if (typeof(Object).IsAssignableFrom(type)) return Load((string)value, type);
            return value.ToObject(type);
        }

        static Type ComponentType(string name)
        {
            componentTypes ??= typeof(Object).Assembly.GetTypes().Where(t => typeof(Component).IsAssignableFrom(t))
                .GroupBy(t => t.Name).ToDictionary(g => g.Key, g => g.First());
            return componentTypes[name];
        }
    }

    public static class Application
    {
        /// <summary>
        /// This path is settable here, read from GAME_DATA or else from a save folder under the
        /// working directory; Unity's persistentDataPath is read-only and set by the platform.
        /// </summary>
        public static string persistentDataPath { get; set; } =
            Environment.GetEnvironmentVariable("GAME_DATA") ?? Path.GetFullPath("save");
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, object> values;
        static string loadedFrom;

        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        static Dictionary<string, object> Values
        {
            get
            {
                // Unity has one fixed store; here, a change to persistentDataPath switches to that
                // folder's file on the next read.
                if (values == null || loadedFrom != FilePath)
                {
                    loadedFrom = FilePath;
                    values = File.Exists(FilePath)
                        ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(FilePath))
                        : new Dictionary<string, object>();
                }
                return values;
            }
        }

        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out var v) ? v.ToString() : defaultValue;
        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out var v) ? System.Convert.ToInt32(v) : defaultValue;
        public static void SetString(string key, string value) => Set(key, value);
        public static void SetInt(string key, int value) => Set(key, value);

        public static void DeleteAll()
        {
            Values.Clear();
            Save();
        }

        /// <summary>
        /// Every set writes the whole file at once; Unity keeps changes in memory until
        /// PlayerPrefs.Save or a normal quit.
        /// </summary>
        static void Set(string key, object value)
        {
            Values[key] = value;
            Save();
        }

        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values));
        }
    }
}
