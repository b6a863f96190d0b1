// Stand-in for the Unity editor API (UnityEngine): only the members this package calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }
        internal bool destroyed;   // set when its asset is deleted or the project is closed
        internal string assetPath; // Unity path of the asset file, null for non-assets
        internal bool dirty;

        static bool IsNull(Object o) => o is null || o.destroyed;
        public static bool operator ==(Object a, Object b) => IsNull(a) || IsNull(b) ? IsNull(a) && IsNull(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);
        public override bool Equals(object other) => other is null ? IsNull(this) : other is Object o && this == o;
        public override int GetHashCode() => base.GetHashCode();

        public static T FindAnyObjectByType<T>() where T : Object
        {
            foreach (var go in GameObject.scene)
            {
                if (!go) continue;
                if (go is T g) return g;
                foreach (var c in go.components) if (c && c is T t) return t;
            }
            return null;
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type)
        {
            var o = (ScriptableObject)Activator.CreateInstance(type, true);
            o.name ??= "";
            return o;
        }
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> scene = new();
        internal readonly List<Component> components = new();

        public GameObject(string name) { this.name = name; scene.Add(this); }

        /// <summary>The first scene object of that name, or null.</summary>
        public static GameObject Find(string name) => scene.FirstOrDefault(go => go && go.name == name);

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type componentType)
        {
            var c = (Component)Activator.CreateInstance(componentType, true);
            c.gameObject = this;
            c.name = name;
            components.Add(c);
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (var c in components) if (c && c is T t) return t;
            return default;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
    }

    public class MonoBehaviour : Component { }

    public class TextAsset : Object
    {
        public string text { get; internal set; }
    }

    public class Font : Object { }
    public class Texture2D : Object { }

    public class GUIContent
    {
        public string text { get; set; }
    }

    public static class Debug
    {
        /// <summary>
        /// Unity writes these to its Console window; this stub prints to standard output with a
        /// "[log] ", "[warning] " or "[error] " prefix, which tests read back.
        /// </summary>
        public static void Log(object message) => Console.WriteLine("[log] " + message);
        public static void LogWarning(object message) => Console.WriteLine("[warning] " + message);
        public static void LogError(object message) => Console.WriteLine("[error] " + message);
    }

    public static class Application
    {
        public static string dataPath => Path.Combine(Directory.GetCurrentDirectory(), "Assets").Replace('\\', '/');
        public static string productName => new DirectoryInfo(Directory.GetCurrentDirectory()).Name;

        public static SystemLanguage systemLanguage
        {
            get
            {
                // Unity reads the operating system's language; this stub derives it from the
                // current UI culture, and the invariant culture gives English.
                var culture = CultureInfo.CurrentUICulture;
                if (culture.Name == "") return SystemLanguage.English; // invariant culture
                switch (culture.TwoLetterISOLanguageName)
                {
                    case "ja": return SystemLanguage.Japanese;
                    case "en": return SystemLanguage.English;
                    case "es": return SystemLanguage.Spanish;
                    case "ko": return SystemLanguage.Korean;
                    case "pl": return SystemLanguage.Polish;
                    case "pt": return SystemLanguage.Portuguese;
                    case "de": return SystemLanguage.German;
                    case "fr": return SystemLanguage.French;
                    case "zh":
                        var n = culture.Name;
                        return n.StartsWith("zh-Hans", StringComparison.OrdinalIgnoreCase) || n.Equals("zh-CN", StringComparison.OrdinalIgnoreCase)
                            || n.Equals("zh-SG", StringComparison.OrdinalIgnoreCase) ? SystemLanguage.ChineseSimplified : SystemLanguage.ChineseTraditional;
                    default: return SystemLanguage.Unknown;
                }
            }
        }
    }

    public enum SystemLanguage
    {
        Chinese, English, French, German, Japanese, Korean, Polish, Portuguese, Spanish,
        ChineseSimplified, ChineseTraditional, Unknown
    }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public override string ToString() => $"({x}, {y})";
    }

    public struct LazyLoadReference<T> where T : Object
    {
        public T asset { get; set; }
        public LazyLoadReference(T asset) { this.asset = asset; }
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeReference : Attribute { }
}
