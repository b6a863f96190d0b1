using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using FigmaToUnityUiToolKit.Editor.Internal.Parser;
using FigmaToUnityUiToolKit.Internal;
using FigmaToUnityUiToolKit.Tool;
using Newtonsoft.Json.Linq;
using UnityEditor;
using UnityEditor.Localization;
using UnityEditor.UIElements;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UIElements;
using Xunit;

// The stand-in keeps the open project, the scene and the settings in static state.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FigmaToUnityUiToolKit.Tests;

/// <summary>
/// Base of the tests: captures the console (dialogs and logs), pins the UI culture to English and
/// makes small project folders under the temp dir.
/// </summary>
public abstract class EditorTest : IDisposable
{
    /// <summary>
    /// Must equal the window's [MenuItem] path exactly, because ExecuteMenuItem compares the whole
    /// string and returns false on any difference.
    /// </summary>
    const string MenuPath = "Window/RalriTec studio/UX Importer for UUIT";
    static readonly string Src = FindSrc();
    /// <summary>
    /// Field initializers run before the constructor body, so the original writer and culture are
    /// saved before they are replaced.
    /// </summary>
    readonly TextWriter console = Console.Out;
    readonly CultureInfo culture = CultureInfo.CurrentUICulture;
    /// <summary>
    /// One root per test instance; the "N" format gives 32 hex digits with no hyphens.
    /// </summary>
    readonly string tempRoot = Path.Combine(Path.GetTempPath(), "figma-tests-" + Guid.NewGuid().ToString("N"));
    protected readonly StringWriter Output = new();

    protected EditorTest()
    {
        Console.SetOut(Output);
        // The stub's Application.systemLanguage reads CurrentUICulture, so en-US makes it report
        // English on any machine.
        CultureInfo.CurrentUICulture = CultureInfo.GetCultureInfo("en-US");
    }

    public void Dispose()
    {
        Console.SetOut(console);
        CultureInfo.CurrentUICulture = culture;
        // Leaves the project folder before deleting it, because OpenProject made that folder the
        // process's current directory.
        Directory.SetCurrentDirectory(Path.GetTempPath());
        if (Directory.Exists(tempRoot)) Directory.Delete(tempRoot, true);
    }

    static string FindSrc()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(dir.FullName, "FigmaToUnityUiToolKit.sln"))) dir = dir.Parent;
        return Path.Combine(dir.FullName, "src");
    }

    /// <summary>
    /// The default Figma document: frame "Home" holding two texts (font families Inter, found in
    /// Assets/Fonts, and Roboto, found nowhere) and an image layer whose PNG is Images/1_4.png.
    /// </summary>
    protected static readonly string HomeJson = Figma(
        Layer("1:1", "Home", "FRAME", depth: 1, children: ["1:2", "1:3", "1:4"]),
        Text("1:2", "Title", "Hello", "Inter"),
        Text("1:3", "Caption", "World", "Roboto"),
        Image("1:4", "Logo"));

    /// <summary>Writes a project folder named "My Game" (Assets/Figma/Home.json, its Images/1_4.png, two fonts, UI and Localization folders) and opens it.</summary>
    protected string NewProject(string json = null)
    {
        // The extra GUID folder lets every project be named "My Game", the name the stub's
        // productName reads from the folder, while still starting from an empty folder.
        var path = Path.Combine(tempRoot, Guid.NewGuid().ToString("N"), "My Game");
        foreach (var dir in new[] { "Packages", "Assets/Figma/Images", "Assets/Fonts", "Assets/UI", "Assets/Localization" })
            Directory.CreateDirectory(Path.Combine(path, dir));
        WriteManifest(path);
        File.WriteAllText(Path.Combine(path, "Assets/Figma/Home.json"), json ?? HomeJson);
        // Writes a four-byte file, enough to exist as the PNG of layer 1:4.
        File.WriteAllBytes(Path.Combine(path, "Assets/Figma/Images/1_4.png"), [0x89, (byte)'P', (byte)'N', (byte)'G']);
        // Empty font files: Inter-Regular matches the Inter family of HomeJson, Roboto has no
        // file, and Default.ttf serves as the default font.
        File.WriteAllBytes(Path.Combine(path, "Assets/Fonts/Inter-Regular.ttf"), []);
        File.WriteAllBytes(Path.Combine(path, "Assets/Fonts/Default.ttf"), []);
        EditorApplication.OpenProject(path);
        return path;
    }

    protected static void WriteManifest(string project, params (string Id, string Folder)[] more)
    {
        // Points the package at the repository's src folder through a "file:" dependency; each
        // extra pair adds one more package id mapped to its folder.
        var deps = new JObject { ["com.renlaro-games.figma-to-unity-ui-toolkit"] = "file:" + Src };
        foreach (var (id, folder) in more) deps[id] = "file:" + folder;
        File.WriteAllText(Path.Combine(project, "Packages/manifest.json"), new JObject { ["dependencies"] = deps }.ToString());
    }

    // ---- Figma JSON ----

    protected static string Figma(params object[] layers) => new JObject { ["flattenLayers"] = JArray.FromObject(layers) }.ToString();

    protected static JObject Layer(string id, string name, string type, int? depth = null, string parent = null, string[] children = null, object parameters = null)
    {
        // For example, Layer("1:1", "Home", "FRAME", depth: 1, children: ["1:2"]) gives
        // {"id":"1:1","name":"Home","type":"FRAME","depthLevel":1,"childrenNames":[{"id":"1:2"}]};
        // any optional argument left null adds no key.
        var layer = new JObject { ["id"] = id, ["name"] = name, ["type"] = type };
        if (depth != null) layer["depthLevel"] = depth;
        if (parent != null) layer["parentID"] = parent;
        if (children != null) layer["childrenNames"] = new JArray(children.Select(c => new JObject { ["id"] = c }));
        // Merging the anonymous object adds its nested properties, such as
        // nodeParameters_TextNode, under their own names.
        if (parameters != null) layer.Merge(JObject.FromObject(parameters));
        return layer;
    }

    /// <summary>
    /// Text and Image layers always take "1:1", the Home frame, as their parent.
    /// </summary>
    protected static JObject Text(string id, string name, string characters, string family) => Layer(id, name, "TEXT", parent: "1:1",
        parameters: new { nodeParameters_TextNode = new { nonResizableTextMixin = new { characters, fontName = new { family } } } });

    protected static JObject Image(string id, string name) => Layer(id, name, "RECTANGLE", parent: "1:1",
        parameters: new { nodeParameters_VisualNode = new { isVisualNode = true } });

    /// <summary>A frame whose only style is its width.</summary>
    protected static JObject Frame(string id, string name, float width) => Layer(id, name, "FRAME", depth: 1,
        parameters: new { nodeParameters_FrameNode = new { defaultFrameMixin = new { baseFrameMixin = new { layoutMixin = new { dimensionAndPositionMixin = new { width } } } } } });

    /// <summary>Runs the parse and the UXML/USS generation as an export of Assets/Figma/Home.json into Assets/UI does.</summary>
    protected static (XDocument Uxml, string Uss) Generate(string json)
    {
        // All the names are fixed; only DefaultFont is loaded from the open project, so NewProject
        // has to run before Generate.
        var dataHub = new DataHubParams
        {
            DataHub = ScriptableObject.CreateInstance<DataHub>(),
            ImportJsonPath = "Assets/Figma/Home.json",
            ExportPath = "Assets/UI",
            AddressablesGroupName = "Group",
            LocalizationStringTableName = "Strings",
            LocalizationFontTableName = "Fonts",
            LocalizationExportPath = "Assets/Localization",
            DefaultFont = AssetDatabase.LoadAssetAtPath<Font>("Assets/Fonts/Default.ttf"),
        };
        var (uxml, uss) = JsonParser.GenerateUnityUxmlUss(JsonParser.ParseJson(json), dataHub);
        // The generated UXML is parsed here, so output that is not well-formed XML makes this
        // throw.
        return (XDocument.Parse(uxml), uss);
    }

    /// <summary>
    /// Single throws unless exactly one element carries that name attribute.
    /// </summary>
    protected static XElement Element(XDocument uxml, string name) => uxml.Descendants().Single(e => (string)e.Attribute("name") == name);

    // ---- the editor's part ----

    protected static void AddLocales(params string[] codes)
    {
        foreach (var code in codes) LocalizationEditorSettings.AddLocale(Locale.CreateLocale(code));
    }

    protected static GameObject SceneObject(string name, bool dataHubRoot = true)
    {
        var go = new GameObject(name);
        // Adds a DataHubRoot component unless dataHubRoot is false, which leaves a plain object
        // with the same name.
        if (dataHubRoot) go.AddComponent(typeof(DataHubRoot));
        return go;
    }

    /// <summary>Opens the window through its menu item, as the editor does.</summary>
    protected static FigmaDesignToUITK OpenWindow()
    {
        Assert.True(EditorApplication.ExecuteMenuItem(MenuPath));
        // openWindows lists the oldest window first, and the stub's GetWindow reuses an open
        // window of the same type, so opening the window again returns the same instance.
        return (FigmaDesignToUITK)EditorWindow.openWindows.Last();
    }

    protected static VisualElement Window => EditorWindow.openWindows.Last().rootVisualElement;
    protected static ObjectField Field(string name) => Window.Q<ObjectField>(name);
    protected static Button Button(string name) => Window.Q<Button>(name);
    /// <summary>
    /// A null path clears the field; any other path is loaded from the open project.
    /// </summary>
    protected static void Set(string field, string assetPath) => Field(field).value = assetPath == null ? null : AssetDatabase.LoadAssetAtPath<UnityEngine.Object>(assetPath);

    /// <summary>Fills the four inputs of an export of Home.json into Assets/UI, with Default.ttf as default font.</summary>
    protected static void FillExportForm()
    {
        Set("Ux-ImportJson", "Assets/Figma/Home.json");
        Set("Ux-OutputDirectory", "Assets/UI");
        Set("Ux-OutputLocalization", "Assets/Localization");
        Set("Ux-DefaultFont", "Assets/Fonts/Default.ttf");
    }

    /// <summary>
    /// Single requires exactly one DropdownMenuAction with that name in the menu.
    /// </summary>
    protected static void Choose(ToolbarMenu menu, string entry) =>
        menu.menu.MenuItems().OfType<DropdownMenuAction>().Single(a => a.name == entry).Execute();

    /// <summary>
    /// Only fields declared on the runtime type are searched, so a private field of a base class
    /// makes GetField return null and the call throw.
    /// </summary>
    protected static object Private(object target, string field) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
}
