// Stand-in for the Unity editor API (UnityEditor): only the members this package calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UIElements;
using Object = UnityEngine.Object;

namespace UnityEditor
{
    /// <summary>Reflection helpers shared by the stand-in: loaded types and Unity's serialized-field rules.</summary>
    static class Reflect
    {
        static bool appLoaded;

        /// <summary>Types of every assembly of the application (those beside it are loaded first, as the editor has all project assemblies loaded).</summary>
        public static IEnumerable<Type> AllTypes() => TypesOf(Assemblies());

        /// <summary>Types of the assemblies built against the stand-in (the project's own), where menu items and editors live.</summary>
        public static IEnumerable<Type> ProjectTypes()
        {
            var unity = typeof(Object).Assembly;
            var unityName = unity.GetName().Name;
            return TypesOf(Assemblies().Where(a => a == unity || a.GetReferencedAssemblies().Any(r => r.Name == unityName)));
        }

        static IEnumerable<Assembly> Assemblies()
        {
            if (!appLoaded)
            {
                appLoaded = true;
                var names = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetName().Name).ToHashSet();
                foreach (var dll in Directory.EnumerateFiles(AppContext.BaseDirectory, "*.dll"))
                    if (!names.Contains(Path.GetFileNameWithoutExtension(dll)))
                        try { System.Runtime.Loader.AssemblyLoadContext.Default.LoadFromAssemblyPath(dll); } catch (Exception) { }
            }
            return AppDomain.CurrentDomain.GetAssemblies();
        }

        static IEnumerable<Type> TypesOf(IEnumerable<Assembly> assemblies) => assemblies.SelectMany(a =>
        {
            try { return a.GetTypes(); }
            catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
        });

        static readonly Dictionary<string, Type> found = new();
        public static Type FindType(string fullName)
        {
            if (fullName == null) return null;
            if (!found.TryGetValue(fullName, out var t) || t == null) found[fullName] = t = AllTypes().FirstOrDefault(x => x.FullName == fullName);
            return t;
        }

        /// <summary>Public instance fields and [SerializeField]/[SerializeReference] private ones, of the type and its bases.</summary>
        public static List<FieldInfo> SerializedFields(Type type)
        {
            var list = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(object) && t != typeof(Object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute)) || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    if (!f.IsPublic && !f.IsDefined(typeof(SerializeField)) && !f.IsDefined(typeof(SerializeReference))) continue;
                    if (list.All(x => x.Name != f.Name)) list.Add(f);
                }
            return list;
        }

        public static void Call(object target, string method)
        {
            for (var t = target.GetType(); t != null; t = t.BaseType)
            {
                var m = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, Type.EmptyTypes);
                if (m != null) { m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, null, null); return; }
            }
        }
    }

    public class DefaultAsset : Object { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class CustomEditor : Attribute
    {
        internal readonly Type inspectedType;
        public CustomEditor(Type inspectedType) { this.inspectedType = inspectedType; }
    }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class MenuItem : Attribute
    {
        public string menuItem;
        public bool validate;
        public int priority;
        public MenuItem(string itemName) : this(itemName, false, 1000) { }
        public MenuItem(string itemName, bool isValidateFunction, int priority) { menuItem = itemName; validate = isValidateFunction; this.priority = priority; }
    }

    public class Editor : ScriptableObject
    {
        public Object target { get; internal set; }
        public virtual VisualElement CreateInspectorGUI() => null;

        /// <summary>Finds the [CustomEditor] class for the target's type, or for its nearest base type.</summary>
        public static Editor CreateEditor(Object target)
        {
            // Unlike Unity, which falls back to a generic inspector Editor when no [CustomEditor]
            // matches, this stub returns null.
            if (!target) return null;
            var editors = Reflect.ProjectTypes().Where(t => typeof(Editor).IsAssignableFrom(t) && !t.IsAbstract).ToList();
            for (var type = target.GetType(); type != null; type = type.BaseType)
            {
                var match = editors.FirstOrDefault(e => e.GetCustomAttributes<CustomEditor>().Any(a => a.inspectedType == type));
                if (match == null) continue;
                var editor = (Editor)CreateInstance(match);
                editor.target = target;
                return editor;
            }
            return null;
        }
    }

    public class EditorWindow : ScriptableObject
    {
        static readonly List<EditorWindow> windows = new();
        /// <summary>Stand-in only: the windows the host has open, oldest first.</summary>
        public static IReadOnlyList<EditorWindow> openWindows => windows;

        VisualElement root;
        public VisualElement rootVisualElement => root ??= new VisualElement();
        public Vector2 minSize { get; set; }
        public GUIContent titleContent { get; set; } = new GUIContent();

        public static T GetWindow<T>(string title) where T : EditorWindow
        {
            var window = windows.OfType<T>().FirstOrDefault();
            if (window != null) { window.titleContent.text = title; return window; }
            window = CreateInstance<T>();
            window.titleContent.text = title;
            windows.Add(window);
            Reflect.Call(window, "OnEnable");
            Reflect.Call(window, "CreateGUI");
            return window;
        }

        internal static void CloseAll()
        {
            foreach (var w in windows.ToList()) { Reflect.Call(w, "OnDisable"); w.destroyed = true; }
            windows.Clear();
        }
    }

    public enum PlayModeStateChange { EnteredEditMode, ExitingEditMode, EnteredPlayMode, ExitingPlayMode }

    public static class EditorApplication
    {
        public static event Action<PlayModeStateChange> playModeStateChanged;
        public static bool isPlaying { get; private set; }

        public static void EnterPlaymode()
        {
            // Unity fires ExitingEditMode and then EnteredPlayMode and switches modes later in the
            // frame; this stub switches at once and raises only EnteredPlayMode, while
            // ExitPlaymode raises only EnteredEditMode.
            if (isPlaying) return;
            isPlaying = true;
            playModeStateChanged?.Invoke(PlayModeStateChange.EnteredPlayMode);
        }

        public static void ExitPlaymode()
        {
            if (!isPlaying) return;
            isPlaying = false;
            playModeStateChanged?.Invoke(PlayModeStateChange.EnteredEditMode);
        }

        /// <summary>Runs the static method carrying [MenuItem(menuItemPath)]; false when there is none.</summary>
        public static bool ExecuteMenuItem(string menuItemPath)
        {
            foreach (var t in Reflect.ProjectTypes())
                foreach (var m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.GetCustomAttributes<MenuItem>().Any(a => a.menuItem == menuItemPath && !a.validate))
                    {
                        m.Invoke(null, BindingFlags.DoNotWrapExceptions, null, null, null);
                        return true;
                    }
            return false;
        }

        /// <summary>Stand-in meaning: makes the folder the current directory and resets every in-memory editor state.</summary>
        public static void OpenProject(string projectPath)
        {
            EditorWindow.CloseAll();
            playModeStateChanged = null;
            isPlaying = false;
            foreach (var go in GameObject.scene) { go.destroyed = true; foreach (var c in go.components) c.destroyed = true; }
            GameObject.scene.Clear();
            Directory.SetCurrentDirectory(Path.GetFullPath(projectPath));
            AssetDatabase.Reset();
            UnityEditor.AddressableAssets.AddressableAssetSettingsDefaultObject.Reset();
            UnityEditor.Localization.LocalizationEditorSettings.Reset();
            EditorPrefs.Reload();
            EditorUtility.answers.Clear();
        }
    }

    /// <summary>Preferences kept as JSON in Library/EditorPrefs.json under the current project folder.</summary>
    public static class EditorPrefs
    {
        static JObject prefs;
        static string loadedFrom;
        static string PrefsPath => Path.Combine(Directory.GetCurrentDirectory(), "Library", "EditorPrefs.json");

        static JObject Prefs
        {
            get
            {
                if (prefs == null || loadedFrom != PrefsPath)
                {
                    loadedFrom = PrefsPath;
                    prefs = File.Exists(PrefsPath) ? JObject.Parse(File.ReadAllText(PrefsPath)) : new JObject();
                }
                return prefs;
            }
        }

        internal static void Reload() => prefs = null;

        static void Set(string key, JToken value)
        {
            Prefs[key] = value;
            Directory.CreateDirectory(Path.GetDirectoryName(PrefsPath));
            File.WriteAllText(PrefsPath, prefs.ToString());
        }

        public static int GetInt(string key, int defaultValue = 0) => Prefs[key]?.Type == JTokenType.Integer ? (int)Prefs[key] : defaultValue;
        public static void SetInt(string key, int value) => Set(key, value);
        public static string GetString(string key, string defaultValue = "") => Prefs[key]?.Type == JTokenType.String ? (string)Prefs[key] : defaultValue;
        public static void SetString(string key, string value) => Set(key, value);
    }

    public static class PlayerSettings
    {
        public static string productName => Application.productName;
    }

    public static class EditorUtility
    {
        internal static readonly Queue<bool> answers = new();

        /// <summary>Stand-in only: the answer the next two-button dialog gives (true = OK).</summary>
        public static void QueueDialogAnswer(bool ok) => answers.Enqueue(ok);

        public static void SetDirty(Object target) => AssetDatabase.MarkDirty(target);

        public static bool DisplayDialog(string title, string message, string ok)
        {
            // Unity shows a modal dialog and waits for the user; this stub only prints the message
            // and always answers OK.
            Console.WriteLine($"[dialog] {title}: {message}");
            return true;
        }

        public static bool DisplayDialog(string title, string message, string ok, string cancel)
        {
            Console.WriteLine($"[dialog] {title}: {message}");
            // Instead of waiting for a click, this stub returns the next queued answer, or true
            // when the queue is empty.
            return answers.Count == 0 || answers.Dequeue();
        }
    }

    /// <summary>Reads the target's serialized fields live, through reflection.</summary>
    public class SerializedObject
    {
        readonly Object target;
        public SerializedObject(Object obj) { target = obj; }

        /// <summary>Properties read the object's current values, so there is no snapshot to refresh.</summary>
        public void Update() { }

        public SerializedProperty FindProperty(string propertyPath) => SerializedProperty.ForField(target, propertyPath);
    }

    public class SerializedProperty
    {
        readonly Func<object> get;
        readonly Action<object> set;
        readonly Type type;

        SerializedProperty(Func<object> get, Action<object> set, Type type) { this.get = get; this.set = set; this.type = type; }

        internal static SerializedProperty ForField(object owner, string name)
        {
            if (owner == null) return null;
            var f = Reflect.SerializedFields(owner.GetType()).FirstOrDefault(x => x.Name == name);
            return f == null ? null : new SerializedProperty(() => f.GetValue(owner), v => f.SetValue(owner, v), f.FieldType);
        }

        Type ValueType => get()?.GetType() ?? type;
        public bool isArray => ValueType != typeof(string) && typeof(IList).IsAssignableFrom(ValueType);
        public int arraySize => isArray ? (get() as IList)?.Count ?? 0 : 0;

        public SerializedProperty GetArrayElementAtIndex(int index)
        {
            if (!isArray || get() is not IList list || index < 0 || index >= list.Count) return null;
            var t = ValueType;
            var elementType = t.IsArray ? t.GetElementType() : t.IsGenericType ? t.GetGenericArguments()[0] : typeof(object);
            return new SerializedProperty(() => ((IList)get())[index], v => ((IList)get())[index] = v, elementType);
        }

        public SerializedProperty FindPropertyRelative(string relativePropertyPath) => ForField(get(), relativePropertyPath);

        public object managedReferenceValue { get => get(); set => set(value); }
        public string stringValue { get => get() as string; set => set(value); }
    }
}
