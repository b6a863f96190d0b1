/*
 * Builds DataHub assets from connectors, opens each one's inspector the way the editor does for a
 * selected asset, and checks the rendered lists, labels and container visibility. CreateHub adds
 * the connectors before writing the asset, Inspect loads it and builds a fresh inspector tree, and
 * Items reads the label texts under a named list element.
 */
using System.Linq;
using FigmaToUnityUiToolKit.Internal;
using UnityEditor;
using UnityEditor.UIElements;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;

namespace FigmaToUnityUiToolKit.Tests;

/// <summary>The DataHub inspector, opened as the editor does for a selected asset.</summary>
public class InspectorTests : EditorTest
{
    /// <summary>
    /// Each call creates a new editor, so a second call shows only what was persisted, not the
    /// earlier tree's state.
    /// </summary>
    static VisualElement Inspect(string path) =>
        UnityEditor.Editor.CreateEditor(AssetDatabase.LoadAssetAtPath<DataHub>(path)).CreateInspectorGUI();

    /// <summary>
    /// The Cast fails if any child of the list is not a Label.
    /// </summary>
    static string[] Items(VisualElement inspector, string list) =>
        inspector.Q(list).Children().Cast<Label>().Select(l => l.text).ToArray();

    static void CreateHub(string path, params DataConnector[] connectors)
    {
        var hub = ScriptableObject.CreateInstance<DataHub>();
        foreach (var connector in connectors) hub.AddConnector(connector);
        AssetDatabase.CreateAsset(hub, path);
    }

    [Fact]
    public void InspectorListsTheKeysSortedAndRemembersTheChosenLanguage()
    {
        NewProject();
        // Keys from the collection-key and text-set connectors are merged and sorted into one
        // list; the assets, added img_2 first, come out as img_1, img_2.
        CreateHub("Assets/Hub.asset",
            new DataConnector_CollectionKey("c", "Images", "beta"),
            new DataConnector_TextSet("t", "Strings", "gamma", "Fonts", "alpha"),
            new DataConnector_AddressableAsset("a2", "Group", "img_2"),
            new DataConnector_AddressableAsset("a1", "Group", "img_1"));

        var inspector = Inspect("Assets/Hub.asset");
        Assert.Equal(["・ alpha", "・ beta", "・ gamma"], Items(inspector, "CollectionKeysList"));
        Assert.Equal(["・ img_1", "・ img_2"], Items(inspector, "AssetPathsList"));
        Assert.Equal("IDs managed by this DataHub.", inspector.Q<Label>("MainDescriptionLabel").text);

        Choose(inspector.Q<ToolbarMenu>("LanguageDropdown"), "Japanese");
        Assert.Equal("このDataHubが管理するIDです。", inspector.Q<Label>("MainDescriptionLabel").text);
        Assert.Equal("コレクションキー", Inspect("Assets/Hub.asset").Q<Label>("CollectionHeaderLabel").text);
    }

    [Fact]
    public void InspectorOfADataHubWithoutConnectorsShowsNeitherList()
    {
        NewProject();
        CreateHub("Assets/Empty.asset");

        var inspector = Inspect("Assets/Empty.asset");

        Assert.Equal(DisplayStyle.None, inspector.Q("CollectionKeysContainer").style.display.value);
        Assert.Equal(DisplayStyle.None, inspector.Q("AssetPathsContainer").style.display.value);
        Assert.Equal(DisplayStyle.None, inspector.Q("ResolveEmptyMessageContainer").style.display.value);
    }
}
