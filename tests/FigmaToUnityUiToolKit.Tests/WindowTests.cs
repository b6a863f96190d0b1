/*
 * Drives the importer window through its UI: opening it, setting fields, clicking buttons, and
 * reading the dialog and log lines captured in Output. The tests cover which UI root is picked,
 * when the export and cancel buttons are enabled, and what survives a project reopen. They also
 * cover a full export of files, Addressables group, string tables and DataHub references,
 * cancelling with the confirmation answered no and yes, and the play-mode message. The rest check
 * the error dialogs for missing input, unparsable JSON and a root without DataHubRoot. Group and
 * Outputs name what an export creates and a confirmed cancel removes.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using FigmaToUnityUiToolKit.Internal;
using FigmaToUnityUiToolKit.Tool;
using UnityEditor;
using UnityEditor.AddressableAssets;
using UnityEditor.Localization;
using UnityEditor.UIElements;
using UnityEngine.Localization;
using UnityEngine.Localization.Tables;
using UnityEngine.UIElements;
using Xunit;

namespace FigmaToUnityUiToolKit.Tests;

/// <summary>The importer window, driven as the example does: menu item, fields, buttons.</summary>
public class WindowTests : EditorTest
{
    /// <summary>
    /// Name of the Addressables group and of the string table collection an export creates.
    /// </summary>
    const string Group = "Hom-MyGame-Home";
    static readonly string[] Outputs = ["Assets/UI/Home.uxml", "Assets/UI/Home.uss", "Assets/UI/Home.asset"];

    [Fact]
    public void OpeningBuildsTheFormPicksTheFirstDataHubRootAndRestoresTheSavedPaths()
    {
        var project = NewProject();
        // Plain has no DataHubRoot, so the window skips it and picks First, the first created
        // object that has one.
        SceneObject("Plain", dataHubRoot: false);
        var first = SceneObject("First");
        SceneObject("Second");
        OpenWindow();

        Assert.Equal("Input Settings", Window.Q<Label>("Ux-InputSetting").text);
        Assert.Equal("Import JSON", Field("Ux-ImportJson").label);
        Assert.Equal("Read Figma JSON and Export Files", Button("Ux-LoadJsonAndExport").text);
        Assert.Same(first, Field("Ux-OutputFigmaUIRoot").value);

        // Export needs JSON, output, localization folder and UI root; cancel needs JSON and output.
        Set("Ux-OutputDirectory", "Assets/UI");
        Set("Ux-OutputLocalization", "Assets/Localization");
        Set("Ux-DefaultFont", "Assets/Fonts/Default.ttf");
        // All fields but the JSON are set, so both buttons stay off until the JSON is chosen.
        AssertButtons(export: false, cancel: false);
        Set("Ux-ImportJson", "Assets/Figma/Home.json");
        AssertButtons(export: true, cancel: true);
        Set("Ux-OutputDirectory", null);
        AssertButtons(export: false, cancel: false);
        Set("Ux-OutputDirectory", "Assets/UI");
        Set("Ux-OutputLocalization", null);
        // Clearing only the localization folder disables export but leaves cancel available.
        AssertButtons(export: false, cancel: true);
        Set("Ux-OutputLocalization", "Assets/Localization");
        Field("Ux-OutputFigmaUIRoot").value = null;
        AssertButtons(export: false, cancel: true);

        // Reopening and building a new window shows the paths were saved, not held in the old
        // window.
        EditorApplication.OpenProject(project);
        OpenWindow();
        Assert.Equal("Assets/Figma/Home.json", AssetDatabase.GetAssetPath(Field("Ux-ImportJson").value));
        Assert.Equal("Assets/UI", AssetDatabase.GetAssetPath(Field("Ux-OutputDirectory").value));
        Assert.Equal("Assets/Fonts/Default.ttf", AssetDatabase.GetAssetPath(Field("Ux-DefaultFont").value));
    }

    static void AssertButtons(bool export, bool cancel)
    {
        // enabledInHierarchy is false when the button or any ancestor is disabled.
        Assert.Equal(export, Button("Ux-LoadJsonAndExport").enabledInHierarchy);
        Assert.Equal(cancel, Button("Ux-CancelImport").enabledInHierarchy);
    }

    [Fact]
    public void ExportWritesTheFilesTheDataHubTheGroupAndTheTables()
    {
        var project = NewProject();
        AddLocales("en", "ja");
        var root = SceneObject("UIRoot").GetComponent<DataHubRoot>();
        OpenWindow();
        FillExportForm();

        Button("Ux-LoadJsonAndExport").Click();

        Assert.Contains("[dialog] Success: Figma JSON has been successfully imported and exported.", Output.ToString());
        Assert.All(Outputs, path => Assert.True(File.Exists(path), path));
        var group = AddressableAssetSettingsDefaultObject.Settings.FindGroup(Group);
        // The group holds the image of layer 1_4 and both fonts the texts use, the default and
        // Inter.
        Assert.Equal(["Assets/Figma/Images/1_4.png", "Assets/Fonts/Default.ttf", "Assets/Fonts/Inter-Regular.ttf"],
            group.entries.Select(e => e.AssetPath).Order(System.StringComparer.Ordinal));
        var strings = LocalizationEditorSettings.GetStringTableCollections().Single(c => c.TableCollectionName == Group);
        foreach (var code in new[] { "en", "ja" })
        {
            var table = (StringTable)strings.GetTable(new LocaleIdentifier(code));
            // Each locale's table gets the Figma text as its value, so English and Japanese read
            // the same.
            Assert.Equal(["Hello", "World"], new[] { "1_2", "1_3" }.Select(key => table.GetEntry(key).Value));
        }
        // The root's private fields now point at the exported DataHub and UXML.
        Assert.Same(AssetDatabase.LoadAssetAtPath<DataHub>("Assets/UI/Home.asset"), Private(root, "_dataHub"));
        Assert.Same(AssetDatabase.LoadAssetAtPath<VisualTreeAsset>("Assets/UI/Home.uxml"), Private(root, "_uxml"));

        EditorApplication.OpenProject(project); // the DataHub is read back from its file
        // The connectors are stored as managed references in overlayManagementOptions: one asset
        // connector for the image and one text set per text.
        var connectors = new SerializedObject(AssetDatabase.LoadAssetAtPath<DataHub>("Assets/UI/Home.asset")).FindProperty("overlayManagementOptions");
        Assert.Equal(["DataConnector_AddressableAsset 1_4", "DataConnector_TextSet 1_2", "DataConnector_TextSet 1_3"],
            Enumerable.Range(0, connectors.arraySize).Select(i => (DataConnector)connectors.GetArrayElementAtIndex(i).managedReferenceValue)
                .Select(c => $"{c.GetType().Name} {c.Name}").Order(System.StringComparer.Ordinal));
    }

    [Fact]
    public void CancelExportAnsweredNoKeepsEverythingAndAnsweredYesDeletesAllTheExportMade()
    {
        NewProject();
        AddLocales("en");
        var root = SceneObject("UIRoot").GetComponent<DataHubRoot>();
        OpenWindow();
        FillExportForm();
        Button("Ux-LoadJsonAndExport").Click();
        var settings = AddressableAssetSettingsDefaultObject.Settings;

        // The queued answer replies to the confirmation dialog the cancel button opens; no leaves
        // the files, group, two table collections and root reference in place.
        EditorUtility.QueueDialogAnswer(false);
        Button("Ux-CancelImport").Click();
        Assert.All(Outputs, path => Assert.True(File.Exists(path), path));
        Assert.NotNull(settings.FindGroup(Group));
        Assert.Equal(2, LocalizationEditorSettings.GetStringTableCollections().Count + LocalizationEditorSettings.GetAssetTableCollections().Count);
        Assert.NotNull(Private(root, "_dataHub"));
        Assert.DoesNotContain("canceled", Output.ToString());

        // Yes removes the output files, the group, both kinds of table collections, the files in
        // the localization folder and both root references.
        EditorUtility.QueueDialogAnswer(true);
        Button("Ux-CancelImport").Click();
        Assert.Contains("[dialog] Success: Export was canceled and related files have been deleted.", Output.ToString());
        Assert.All(Outputs, path => Assert.False(File.Exists(path), path));
        Assert.Null(settings.FindGroup(Group));
        Assert.Empty(LocalizationEditorSettings.GetStringTableCollections());
        Assert.Empty(LocalizationEditorSettings.GetAssetTableCollections());
        Assert.Empty(Directory.GetFiles("Assets/Localization"));
        Assert.Null(Private(root, "_dataHub"));
        Assert.Null(Private(root, "_uxml"));
    }

    [Fact]
    public void LanguageFollowsTheSystemUntilOneIsChosenAndTheChoiceIsRemembered()
    {
        // Set before the project is created so no language has been chosen and the window follows
        // the Japanese UI culture.
        CultureInfo.CurrentUICulture = CultureInfo.GetCultureInfo("ja-JP");
        var project = NewProject();
        OpenWindow();
        var menu = Window.Q<ToolbarMenu>("Ux-LanguageSelect");
        Assert.Equal("言語", menu.text);
        Assert.Equal("JSON取込", Field("Ux-ImportJson").label);
        // Each language is listed by its own name.
        Assert.Equal(["English", "Español", "日本語", "한국어", "Polski", "Português", "简体中文"],
            menu.menu.MenuItems().OfType<DropdownMenuAction>().Select(a => a.name));

        Choose(menu, "Español");
        AssertSpanish();

        // After the reopen the Spanish choice holds, even though the UI culture is still Japanese.
        EditorApplication.OpenProject(project);
        OpenWindow();
        AssertSpanish();
    }

    static void AssertSpanish()
    {
        Assert.Equal("Idioma", Window.Q<ToolbarMenu>("Ux-LanguageSelect").text);
        Assert.Equal("Configuración de Entrada", Window.Q<Label>("Ux-InputSetting").text);
        Assert.Equal("Importar JSON", Field("Ux-ImportJson").label);
        Assert.Equal("Fuente Predeterminada", Field("Ux-DefaultFont").label);
        Assert.Equal("Leer JSON de Figma y Exportar Archivos", Button("Ux-LoadJsonAndExport").text);
        Assert.Equal("Cancelar Exportación", Button("Ux-CancelImport").text);
    }

    [Fact]
    public void PlayModeShowsOnlyThePlaybackMessageAndStoppingBringsTheFormBack()
    {
        NewProject();
        OpenWindow();

        EditorApplication.EnterPlaymode();
        // In play mode the form is replaced by a single label.
        var only = Assert.Single(Window.Children());
        Assert.Equal("Cannot operate during playback.", Assert.IsType<Label>(only).text);

        // Leaving play mode rebuilds the form with its fields and buttons.
        EditorApplication.ExitPlaymode();
        Assert.NotNull(Field("Ux-ImportJson"));
        Assert.Equal("Read Figma JSON and Export Files", Button("Ux-LoadJsonAndExport").text);
    }

    [Theory]
    [InlineData("Ux-ImportJson", "Select the Figma JSON file to import.")]
    [InlineData("Ux-OutputDirectory", "Select the output directory.")]
    [InlineData("Ux-OutputLocalization", "Select the folder for the localization tables.")]
    public void ExportWithAnInputMissingShowsItsErrorAndWritesNothing(string missing, string message)
    {
        NewProject();
        SceneObject("UIRoot");
        var window = OpenWindow();
        FillExportForm();
        Set(missing, null);

        // Called through reflection because with any of these inputs missing the export button is
        // disabled, as the first test shows, so clicking it would not run the export.
        typeof(FigmaDesignToUITK).GetMethod("ProcessFigmaJson", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(window, null);

        // The trimmed output must be exactly this one dialog line.
        Assert.Equal($"[dialog] Error: {message}", Output.ToString().Trim());
        Assert.Empty(Directory.GetFiles("Assets/UI"));
    }

    [Fact]
    public void ExportOfAJsonThatDoesNotParseShowsAnError()
    {
        // The project's JSON is cut off mid-array, so parsing fails and the window shows its
        // generic processing error instead of a success dialog.
        NewProject("{ \"flattenLayers\": [ {");
        SceneObject("UIRoot");
        OpenWindow();
        FillExportForm();

        Button("Ux-LoadJsonAndExport").Click();

        Assert.Contains("[dialog] Error: Figmaデータの処理中にエラーが発生しました", Output.ToString());
        Assert.DoesNotContain("Success", Output.ToString());
        // Nothing is written to the output directory when parsing fails.
        Assert.Empty(Directory.GetFiles("Assets/UI"));
    }

    [Fact]
    public void ExportToAUiRootWithoutDataHubRootShowsAnError()
    {
        NewProject();
        AddLocales("en");
        var plain = SceneObject("Plain", dataHubRoot: false);
        OpenWindow();
        FillExportForm();
        // An object without DataHubRoot is forced in as the root; the export reports the same
        // generic error and no success.
        Field("Ux-OutputFigmaUIRoot").value = plain;

        Button("Ux-LoadJsonAndExport").Click();

        Assert.Contains("[dialog] Error: Figmaデータの処理中にエラーが発生しました", Output.ToString());
        Assert.DoesNotContain("Success", Output.ToString());
    }
}
