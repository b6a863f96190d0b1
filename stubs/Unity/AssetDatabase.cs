// Stand-in for the Unity editor API (UnityEditor.AssetDatabase): only the members this package calls, working on the real files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using UnityEngine;
using UnityEngine.UIElements;
using Object = UnityEngine.Object;

namespace UnityEditor
{
    public static class AssetDatabase
    {
        static readonly Dictionary<string, Object> loaded = new();            // asset path -> the one instance
        static readonly Dictionary<string, (DateTime, long)> stamps = new();   // asset path -> file state when read or written
        static readonly Dictionary<string, string> guidPaths = new();          // guid -> asset path

        internal static void Reset()
        {
            foreach (var o in loaded.Values) o.destroyed = true;
            loaded.Clear(); stamps.Clear(); guidPaths.Clear();
        }

        static string Norm(string path) => (path ?? "").Replace('\\', '/').TrimEnd('/');

        /// <summary>Local packages of Packages/manifest.json: id -> full folder path.</summary>
        static Dictionary<string, string> LocalPackages()
        {
            var result = new Dictionary<string, string>();
            var manifest = Path.GetFullPath("Packages/manifest.json");
            if (!File.Exists(manifest)) return result;
            if (JObject.Parse(File.ReadAllText(manifest))["dependencies"] is not JObject deps) return result;
            foreach (var p in deps.Properties())
                if (p.Value.Type == JTokenType.String && ((string)p.Value).StartsWith("file:"))
                    result[p.Name] = Path.GetFullPath(Path.Combine(Path.GetFullPath("Packages"), ((string)p.Value).Substring(5)));
            return result;
        }

        /// <summary>Full file system path of a Unity asset path; null for an empty path.</summary>
        internal static string FullPath(string path)
        {
            var p = Norm(path);
            if (p == "") return null;
            if (p.StartsWith("Packages/"))
            {
                var parts = p.Split('/', 3);
                if (LocalPackages().TryGetValue(parts[1], out var folder))
                    return parts.Length > 2 ? Path.Combine(folder, parts[2]) : folder;
            }
            return Path.GetFullPath(p);
        }

        static bool Exists(string full) => full != null && (File.Exists(full) || Directory.Exists(full));
        static (DateTime, long) Stamp(string full) => File.Exists(full) ? (File.GetLastWriteTimeUtc(full), new FileInfo(full).Length) : default;

        /// <summary>The asset class a file loads as, found without loading it.</summary>
        static Type KindOf(string full)
        {
            if (Directory.Exists(full)) return typeof(DefaultAsset);
            if (!File.Exists(full)) return null;
            switch (Path.GetExtension(full).ToLowerInvariant())
            {
                case ".json": case ".txt": case ".bytes": case ".csv": case ".xml": return typeof(TextAsset);
                case ".uxml": return typeof(VisualTreeAsset);
                case ".uss": return typeof(StyleSheet);
                case ".ttf": case ".otf": return typeof(Font);
                case ".png": case ".jpg": case ".jpeg": return typeof(Texture2D);
                case ".asset":
                    // The stub reads .asset files as JSON and takes their class from "$type". The
                    // real editor stores them as YAML, so a file written by one is not read by the
                    // other.
                    try { return Reflect.FindType((string)JObject.Parse(File.ReadAllText(full))["$type"]); }
                    catch (JsonException) { return null; }
                default: return typeof(DefaultAsset);
            }
        }

        static Object Load(string p)
        {
            var full = FullPath(p);
            var kind = full == null ? null : KindOf(full);
            if (kind == null || !typeof(Object).IsAssignableFrom(kind) || kind.IsAbstract) return null;
            var o = (Object)Activator.CreateInstance(kind, true);
            o.name = Directory.Exists(full) ? Path.GetFileName(full) : Path.GetFileNameWithoutExtension(full);
            o.assetPath = p;
            loaded[p] = o; // registered before reading, so assets that reference each other load once
            Import(p, o, full);
            return o;
        }

        static void Import(string p, Object o, string full)
        {
            if (o is TextAsset t) t.text = File.ReadAllText(full);
            else if (o is VisualTreeAsset v) v.uxml = File.ReadAllText(full);
            else if (IsSerialized(p)) AssetFile.Read(o, File.ReadAllText(full));
            stamps[p] = Stamp(full);
        }

        static bool IsSerialized(string p) => p.EndsWith(".asset", StringComparison.OrdinalIgnoreCase);

        static void Write(Object o)
        {
            var full = FullPath(o.assetPath);
            Directory.CreateDirectory(Path.GetDirectoryName(full));
            File.WriteAllText(full, AssetFile.Write(o));
            o.dirty = false;
            stamps[o.assetPath] = Stamp(full);
        }

        internal static void MarkDirty(Object o) { if (o && o.assetPath != null) o.dirty = true; }

        /// <summary>Writes an asset's file now (used where the editor saves a changed collection itself).</summary>
        internal static void Save(Object o) { if (o && o.assetPath != null && IsSerialized(o.assetPath)) Write(o); }

        public static T LoadAssetAtPath<T>(string assetPath) where T : Object
        {
            var p = Norm(assetPath);
            if (p == "") return null;
            if (!loaded.TryGetValue(p, out var o) || !o) o = Load(p);
            return o as T;
        }

        public static string GetAssetPath(Object assetObject) => assetObject ? assetObject.assetPath ?? "" : "";

        public static string AssetPathToGUID(string path)
        {
            var p = Norm(path);
            if (!Exists(FullPath(p))) return "";
            // The GUID here is the lowercase hex MD5 of the normalised path, so it changes
            // whenever the path does, and no .meta file is read or written. The real editor keeps
            // each asset's GUID in its .meta file, where it survives moves.
            var guid = Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(p)));
            guidPaths[guid] = p;
            return guid;
        }

        public static string GUIDToAssetPath(string guid)
        {
            if (string.IsNullOrEmpty(guid)) return "";
            if (!guidPaths.TryGetValue(guid, out var p))
                foreach (var each in AllPaths()) if (AssetPathToGUID(each) == guid) { p = each; break; }
            return p != null && Exists(FullPath(p)) ? p : "";
        }

        /// <summary>Every asset path under Assets/ and under each local package's Packages/&lt;id&gt;/ folder.</summary>
        static IEnumerable<string> AllPaths()
        {
            IEnumerable<string> Walk(string unityPath, string full)
            {
                if (!Directory.Exists(full)) yield break;
                foreach (var entry in Directory.EnumerateFileSystemEntries(full).OrderBy(e => e, StringComparer.Ordinal))
                {
                    var n = Path.GetFileName(entry);
                    if (n.StartsWith(".") || n.EndsWith("~") || n.EndsWith(".meta")) continue;
                    yield return unityPath + "/" + n;
                    foreach (var sub in Walk(unityPath + "/" + n, entry)) yield return sub;
                }
            }
            // The stub searches only Assets and the packages given as file: paths in
            // Packages/manifest.json. The real FindAssets also covers every other package
            // installed in the project.
            var roots = new[] { ("Assets", Path.GetFullPath("Assets")) }.Concat(LocalPackages().Select(kv => ("Packages/" + kv.Key, kv.Value)));
            return roots.SelectMany(r => Walk(r.Item1, r.Item2));
        }

        /// <summary>"t:Type" picks the asset class (or a base of it); other words must each appear in the asset's name.</summary>
        public static string[] FindAssets(string filter)
        {
            var words = (filter ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries);
            var types = words.Where(w => w.StartsWith("t:", StringComparison.OrdinalIgnoreCase)).Select(w => w.Substring(2)).ToList();
            var names = words.Where(w => !w.StartsWith("t:", StringComparison.OrdinalIgnoreCase)).ToList();
            var result = new List<string>();
            foreach (var p in AllPaths())
            {
                var full = FullPath(p);
                var assetName = Directory.Exists(full) ? Path.GetFileName(full) : Path.GetFileNameWithoutExtension(full);
                if (!names.All(n => assetName.Contains(n, StringComparison.OrdinalIgnoreCase))) continue;
                if (types.Count > 0)
                {
                    var kind = loaded.TryGetValue(p, out var o) && o ? o.GetType() : KindOf(full);
                    bool IsKind(string typeName) { for (var t = kind; t != null; t = t.BaseType) if (t.Name.Equals(typeName, StringComparison.OrdinalIgnoreCase)) return true; return false; }
                    if (!types.Any(IsKind)) continue;
                }
                result.Add(AssetPathToGUID(p));
            }
            return result.ToArray();
        }

        public static bool IsValidFolder(string path) => Norm(path) != "" && Directory.Exists(FullPath(path));

        public static void CreateAsset(Object asset, string path)
        {
            var p = Norm(path);
            if (!asset) throw new ArgumentNullException(nameof(asset));
            if (asset.assetPath != null) { Debug.LogError($"Couldn't create asset: the object is already an asset at '{asset.assetPath}'"); return; }
            if (loaded.TryGetValue(p, out var old) && old != asset) old.destroyed = true;
            asset.name = Path.GetFileNameWithoutExtension(p);
            asset.assetPath = p;
            loaded[p] = asset;
            Write(asset);
        }

        public static void SaveAssets()
        {
            foreach (var o in loaded.Values.ToList())
                if (o && o.dirty) { if (IsSerialized(o.assetPath)) Write(o); else o.dirty = false; }
        }

        /// <summary>Re-reads changed files of loaded assets and destroys the assets whose files are gone.</summary>
        public static void Refresh()
        {
            // The stub checks only assets that are already loaded; files added since are not
            // imported here but load on their first LoadAssetAtPath. The real Refresh imports new
            // and changed files across the whole project.
            foreach (var (p, o) in loaded.ToList())
            {
                var full = FullPath(p);
                if (!o || !Exists(full)) { o.destroyed = true; loaded.Remove(p); stamps.Remove(p); }
                else if (File.Exists(full) && stamps.TryGetValue(p, out var s) && s != Stamp(full)) Import(p, o, full);
            }
        }

        public static bool DeleteAsset(string path)
        {
            var p = Norm(path);
            var full = FullPath(p);
            if (!Exists(full)) return false;
            if (Directory.Exists(full)) Directory.Delete(full, true); else File.Delete(full);
            if (File.Exists(full + ".meta")) File.Delete(full + ".meta");
            foreach (var key in loaded.Keys.Where(k => k == p || k.StartsWith(p + "/")).ToList())
            {
                loaded[key].destroyed = true;
                loaded.Remove(key);
                stamps.Remove(key);
            }
            return true;
        }
    }

    /// <summary>The .asset file format: {"$type": full type name, "fields": {serialized fields}}. Asset references are written as {guid, path}.</summary>
    static class AssetFile
    {
        class Resolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType) => Reflect.SerializedFields(objectType).Cast<MemberInfo>().ToList();

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var p = base.CreateProperty(member, memberSerialization);
                p.Readable = p.Writable = true;
                p.Ignored = false;
                if (member.IsDefined(typeof(SerializeReference))) p.TypeNameHandling = p.ItemTypeNameHandling = TypeNameHandling.Auto;
                return p;
            }

            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                var c = base.CreateObjectContract(objectType);
                if (!objectType.IsAbstract && !objectType.IsInterface)
                {
                    var ctor = objectType.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
                    c.DefaultCreator = ctor != null ? () => ctor.Invoke(null) : () => RuntimeHelpers.GetUninitializedObject(objectType);
                    c.DefaultCreatorNonPublic = false;
                }
                return c;
            }
        }

        class AssetReference : JsonConverter
        {
            public override bool CanConvert(Type objectType) => typeof(Object).IsAssignableFrom(objectType);

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                var o = value as Object;
                if (!o || o.assetPath == null) { writer.WriteNull(); return; } // scene and non-asset objects
                new JObject { ["guid"] = AssetDatabase.AssetPathToGUID(o.assetPath), ["path"] = o.assetPath }.WriteTo(writer);
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                if (JToken.Load(reader) is not JObject token) return null;
                var asset = AssetDatabase.LoadAssetAtPath<Object>((string)token["path"]);
                if (!asset) asset = AssetDatabase.LoadAssetAtPath<Object>(AssetDatabase.GUIDToAssetPath((string)token["guid"]));
                return objectType.IsInstanceOfType(asset) ? asset : null;
            }
        }

        static readonly Resolver resolver = new();
        static readonly JsonSerializer plain = JsonSerializer.Create(new JsonSerializerSettings { ContractResolver = resolver, Converters = { new AssetReference() } });
        static readonly JsonSerializer typed = JsonSerializer.Create(new JsonSerializerSettings { ContractResolver = resolver, Converters = { new AssetReference() }, TypeNameHandling = TypeNameHandling.Auto });

        static JsonSerializer For(FieldInfo f) => f.IsDefined(typeof(SerializeReference)) ? typed : plain;

        public static string Write(Object o)
        {
            var fields = new JObject();
            foreach (var f in Reflect.SerializedFields(o.GetType()))
            {
                var w = new JTokenWriter();
                For(f).Serialize(w, f.GetValue(o), f.FieldType);
                fields[f.Name] = w.Token ?? JValue.CreateNull();
            }
            return new JObject { ["$type"] = o.GetType().FullName, ["fields"] = fields }.ToString(Formatting.Indented);
        }

        public static void Read(Object o, string json)
        {
            if (JObject.Parse(json)["fields"] is not JObject fields) return;
            foreach (var f in Reflect.SerializedFields(o.GetType()))
                if (fields.TryGetValue(f.Name, out var token))
                    f.SetValue(o, For(f).Deserialize(token.CreateReader(), f.FieldType));
        }
    }
}
