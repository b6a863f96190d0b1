// The editor's part, typed: opens a project folder and runs the actions read from standard input,
// one a line, printing what the user would see. Unity itself is replaced by the stand-in in
// stubs/Unity; menu items and inspectors are found by their attributes in the loaded package.
using System;
using System.Linq;
using System.Reflection;
using UnityEditor;
using UnityEditor.Localization;
using UnityEditor.UIElements;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UIElements;
using Object = UnityEngine.Object;

// The single argument is the project folder; any other count prints the usage line and ends with
// exit code 1 before any project is opened.
if (args.Length != 1)
{
    Console.WriteLine("usage: dotnet run --project example -- <project folder>");
    return 1;
}
// The package is the editor's loaded plug-in; its classes are reached only through their attributes.
Assembly.Load("FigmaToUnityUiToolKit");
EditorApplication.OpenProject(args[0]);
// Holds the tree built by the latest inspect action. Find falls back to it, and it stays until the
// next inspect replaces it, even after windows open or close.
VisualElement inspector = null;

string line;
while ((line = Console.ReadLine()) != null)
{
    // Trimming first lets indented script lines work. An empty line, or one starting with '#', is
    // skipped without being echoed.
    line = line.Trim();
    if (line.Length == 0 || line.StartsWith('#')) continue;
    Console.WriteLine("> " + line);
    // Only the first space splits the line: "set Texture Assets/Ui/a b.png" gives the action "set"
    // and the rest "Texture Assets/Ui/a b.png", so targets may hold spaces.
    var parts = line.Split(' ', 2);
    var rest = parts.Length > 1 ? parts[1].Trim() : "";
    switch (parts[0])
    {
        case "locale":
            LocalizationEditorSettings.AddLocale(Locale.CreateLocale(rest));
            break;
        case "object":
            // The first word names the new GameObject. An optional second word is a component
            // class, matched by simple name against each type of each loaded assembly; the first
            // type deriving from Component wins.
            var words = rest.Split(' ', 2);
            var go = new GameObject(words[0]);
            if (words.Length > 1)
            {
                var type = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetTypes())
                    .FirstOrDefault(t => t.Name == words[1] && typeof(Component).IsAssignableFrom(t));
                if (type == null) Console.WriteLine($"no component '{words[1]}'");
                else go.AddComponent(type);
            }
            break;
        case "menu":
            if (!EditorApplication.ExecuteMenuItem(rest)) Console.WriteLine($"no menu item '{rest}'");
            break;
        case "set":
            var setWords = rest.Split(' ', 2);
            if (Find<ObjectField>(setWords[0]) is { } field)
            {
                var target = setWords.Length > 1 ? setWords[1].Trim() : "";
                // With no second word the field is set to null, which clears it. A scene object
                // with that name is tried before an asset path, so a GameObject named like a path
                // wins. The bool check below treats a missing or destroyed object as false.
                Object value = target == "" ? null
                    : (Object)GameObject.Find(target) ?? AssetDatabase.LoadAssetAtPath<Object>(target);
                if (target != "" && !value) Console.WriteLine($"no asset or scene object '{target}'");
                else field.value = value;
            }
            break;
        case "click":
            // When the button is missing, Find has already printed why, and the null-conditional
            // call skips the click.
            Find<Button>(rest)?.Click();
            break;
        case "choose":
            var chooseWords = rest.Split(' ', 2);
            if (Find<ToolbarMenu>(chooseWords[0]) is { } menu)
            {
                var entry = chooseWords.Length > 1 ? chooseWords[1].Trim() : "";
                // Only DropdownMenuAction items count, matched by exact name; the first match
                // runs.
                var action = menu.menu.MenuItems().OfType<DropdownMenuAction>().FirstOrDefault(a => a.name == entry);
                if (action == null) Console.WriteLine($"no entry '{entry}' in {chooseWords[0]}");
                else action.Execute();
            }
            break;
        case "play":
            EditorApplication.EnterPlaymode();
            break;
        case "stop":
            EditorApplication.ExitPlaymode();
            break;
        case "answer":
            // Any word other than "yes", including an empty one, queues a negative answer for the
            // next dialog.
            EditorUtility.QueueDialogAnswer(rest == "yes");
            break;
        case "inspect":
            var asset = AssetDatabase.LoadAssetAtPath<Object>(rest);
            var editor = asset ? Editor.CreateEditor(asset) : null;
            if (editor == null) { Console.WriteLine($"nothing to inspect at '{rest}'"); break; }
            inspector = editor.CreateInspectorGUI();
            Console.WriteLine($"[inspector] {rest}");
            Print(inspector, 1);
            break;
        case "show":
            var window = EditorWindow.openWindows.LastOrDefault();
            if (window == null) { Console.WriteLine("no window is open"); break; }
            Console.WriteLine($"[window] {window.titleContent.text}");
            Print(window.rootVisualElement, 1);
            break;
        default:
            Console.WriteLine($"unknown action '{parts[0]}'");
            break;
    }
}
return 0;

// An element of the open window, else of the last inspector.
T Find<T>(string name) where T : VisualElement
{
    // The window is searched before the inspector, so a name present in both resolves to the
    // window's element. With no window open, only the inspector is searched.
    var found = EditorWindow.openWindows.LastOrDefault()?.rootVisualElement.Q<T>(name) ?? inspector?.Q<T>(name);
    if (found == null) Console.WriteLine($"no {typeof(T).Name} '{name}'");
    return found;
}

// One line an element, as far as the user sees it: hidden elements are left out.
void Print(VisualElement element, int depth)
{
    foreach (var child in element.Children())
    {
        // Skipping before the recursive call leaves out the hidden element's whole subtree, not
        // only its own line.
        if (child.style.display.value == DisplayStyle.None) continue;
        var text = child switch
        {
            ObjectField f => $" \"{f.label}\" = {Describe(f.value)}",
            TextElement t => $" \"{t.text}\"",
            _ => ""
        };
        // enabledInHierarchy also reports children of a disabled parent as disabled, so each of
        // their lines shows "(disabled)".
        var state = child.enabledInHierarchy ? "" : " (disabled)";
        // Each level adds two spaces of indent. TrimEnd drops the trailing space left when an
        // element has no name, text or state.
        Console.WriteLine($"{new string(' ', depth * 2)}{child.GetType().Name} {child.name}{text}{state}".TrimEnd());
        Print(child, depth + 1);
    }
}

static string Describe(Object value)
{
    if (!value) return "None";
    var path = AssetDatabase.GetAssetPath(value);
    // An asset prints its path, such as "Assets/Ui/logo.png"; a scene object, whose asset path is
    // empty, prints its name.
    return path != "" ? path : value.name;
}
