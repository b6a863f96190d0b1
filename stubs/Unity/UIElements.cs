// Stand-in for the Unity editor API (UnityEngine.UIElements, UnityEditor.UIElements): only the members this package calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using UnityEngine;

namespace UnityEngine.UIElements
{
    public enum DisplayStyle { Flex, None }

    public struct StyleEnum<T> where T : struct, IConvertible
    {
        public T value { get; set; }
        public StyleEnum(T v) { value = v; }
        public static implicit operator StyleEnum<T>(T v) => new(v);
    }

    public struct StyleFloat
    {
        public float value { get; set; }
        public StyleFloat(float v) { value = v; }
        public static implicit operator StyleFloat(float v) => new(v);
    }

    public interface IStyle
    {
        StyleEnum<DisplayStyle> display { get; set; }
        StyleEnum<TextAnchor> unityTextAlign { get; set; }
        StyleFloat flexGrow { get; set; }
    }

    class InlineStyle : IStyle
    {
        public StyleEnum<DisplayStyle> display { get; set; }
        public StyleEnum<TextAnchor> unityTextAlign { get; set; }
        public StyleFloat flexGrow { get; set; }
    }

    public class VisualElementStyleSheetSet
    {
        readonly List<StyleSheet> sheets = new();
        public void Add(StyleSheet styleSheet) { if (!sheets.Contains(styleSheet)) sheets.Add(styleSheet); }
        public int count => sheets.Count;
    }

    public class VisualElement
    {
        readonly List<VisualElement> children = new();
        readonly HashSet<string> classes = new();
        public string name { get; set; }
        public VisualElement parent { get; private set; }
        public IStyle style { get; } = new InlineStyle();
        public VisualElementStyleSheetSet styleSheets { get; } = new();
        public bool enabledSelf { get; private set; } = true;
        public bool enabledInHierarchy => enabledSelf && (parent == null || parent.enabledInHierarchy);
        public int childCount => children.Count;

        public void Add(VisualElement child)
        {
            child.parent?.children.Remove(child);
            child.parent = this;
            children.Add(child);
        }
        public void Clear()
        {
            foreach (var c in children) c.parent = null;
            children.Clear();
        }
        public IEnumerable<VisualElement> Children() => children;
        public void AddToClassList(string className) => classes.Add(className);
        public bool ClassListContains(string cls) => classes.Contains(cls);
        public void SetEnabled(bool value) => enabledSelf = value;

        public VisualElement Q(string name = null) => Q<VisualElement>(name);
        public T Q<T>(string name = null) where T : VisualElement
        {
            foreach (var c in children)
            {
                if (c is T t && (name == null || c.name == name)) return t;
                var found = c.Q<T>(name);
                if (found != null) return found;
            }
            return null;
        }
    }

    public class TemplateContainer : VisualElement { }
    public class TextElement : VisualElement { public string text { get; set; } = ""; }
    public class Label : TextElement { public Label(string text = "") { this.text = text; } }
    public class Image : VisualElement { }

    public class Button : TextElement
    {
        public event Action clicked;
        /// <summary>Stand-in only: a user click. A disabled button does nothing, as in the editor.</summary>
        public void Click() { if (enabledInHierarchy) clicked?.Invoke(); }
    }

    public class StyleSheet : Object { }

    public class VisualTreeAsset : Object
    {
        internal string uxml; // file text, read on load and again on AssetDatabase.Refresh

        public TemplateContainer CloneTree()
        {
            var container = new TemplateContainer();
            CloneTree(container);
            return container;
        }

        public void CloneTree(VisualElement target)
        {
            var root = XDocument.Parse(uxml).Root;
            foreach (var e in root.Elements()) Build(e, target);
        }

        static void Build(XElement x, VisualElement parent)
        {
            var tag = x.Name.LocalName;
            tag = tag.Substring(tag.LastIndexOf('.') + 1);
            // Style and Template elements are dropped here, so style sheets named in the file are
            // never attached and templates are never expanded, unlike Unity, which applies both.
            if (tag == "Style" || tag == "Template") return;
            // Any tag not in this list becomes a plain VisualElement, including ones Unity knows,
            // such as TextField.
            VisualElement ve = tag switch
            {
                "Label" => new Label(),
                "Button" => new Button(),
                "TextElement" => new TextElement(),
                "Image" => new Image(),
                "TemplateContainer" => new TemplateContainer(),
                "ObjectField" => new UnityEditor.UIElements.ObjectField(),
                "ToolbarMenu" => new UnityEditor.UIElements.ToolbarMenu(),
                _ => new VisualElement()
            };
            // Only the name, text, label and class attributes are read; any other attribute, such
            // as an inline style, is ignored.
            ve.name = (string)x.Attribute("name");
            if (ve is TextElement te && x.Attribute("text") != null) te.text = (string)x.Attribute("text");
            if (ve is UnityEditor.UIElements.ObjectField f && x.Attribute("label") != null) f.label = (string)x.Attribute("label");
            foreach (var cls in ((string)x.Attribute("class") ?? "").Split((char[])null, StringSplitOptions.RemoveEmptyEntries))
                ve.AddToClassList(cls);
            parent.Add(ve);
            foreach (var child in x.Elements()) Build(child, ve);
        }
    }

    public class ChangeEvent<T>
    {
        public T previousValue { get; }
        public T newValue { get; }
        internal ChangeEvent(T previousValue, T newValue) { this.previousValue = previousValue; this.newValue = newValue; }
    }

    public delegate void EventCallback<in TEventType>(TEventType evt);

    public interface INotifyValueChanged<T>
    {
        T value { get; set; }
        void SetValueWithoutNotify(T newValue);
    }

    public static class INotifyValueChangedExtensions
    {
        public static bool RegisterValueChangedCallback<T>(this INotifyValueChanged<T> control, EventCallback<ChangeEvent<T>> callback)
        {
            // Unity registers the callback on any control that is a callback event handler, but
            // this stub accepts only a BaseField of the same value type and returns false for
            // anything else.
            if (control is not BaseField<T> field) return false;
            field.callbacks.Add(callback);
            return true;
        }
    }

    public class BaseField<TValueType> : VisualElement, INotifyValueChanged<TValueType>
    {
        internal readonly List<EventCallback<ChangeEvent<TValueType>>> callbacks = new();
        TValueType current;
        public string label { get; set; }

        public TValueType value
        {
            get => current;
            set
            {
                if (EqualityComparer<TValueType>.Default.Equals(current, value)) return;
                var evt = new ChangeEvent<TValueType>(current, value);
                current = value;
                foreach (var cb in callbacks.ToList()) cb(evt);
            }
        }

        public void SetValueWithoutNotify(TValueType newValue) => current = newValue;
    }

    public abstract class DropdownMenuItem { }

    public class DropdownMenuAction : DropdownMenuItem
    {
        public enum Status { None, Normal, Disabled, Checked, Hidden }
        readonly Action<DropdownMenuAction> action;
        readonly Func<DropdownMenuAction, Status> statusCallback;
        public string name { get; }
        public Status status => statusCallback?.Invoke(this) ?? Status.Normal;

        public DropdownMenuAction(string actionName, Action<DropdownMenuAction> actionCallback, Func<DropdownMenuAction, Status> actionStatusCallback)
        {
            name = actionName; action = actionCallback; statusCallback = actionStatusCallback;
        }
        public void Execute() => action?.Invoke(this);
    }

    public class DropdownMenu
    {
        readonly List<DropdownMenuItem> items = new();
        public List<DropdownMenuItem> MenuItems() => items;
        public void AppendAction(string actionName, Action<DropdownMenuAction> action, Func<DropdownMenuAction, DropdownMenuAction.Status> actionStatusCallback)
            => items.Add(new DropdownMenuAction(actionName, action, actionStatusCallback));
    }
}

namespace UnityEditor.UIElements
{
    using UnityEngine.UIElements;

    public class ObjectField : BaseField<UnityEngine.Object>
    {
        public Type objectType { get; set; } = typeof(UnityEngine.Object);
    }

    public class ToolbarMenu : TextElement
    {
        public DropdownMenu menu { get; } = new();
    }
}
