/*
 * Checks how the package's asset helpers change the Addressables settings and the Localization
 * tables of a freshly opened project. The Addressables tests cover four cases: a missing group is
 * created with its schemas, an address already in use is refused, an asset that is already
 * registered is left as it was, and registering or labelling an entry raises a modification event.
 * The Localization tests check that string entries reach every added locale and that deleting one
 * table collection leaves the others on disk. Each test calls NewProject first, so the settings,
 * the locales and the asset files start empty or freshly written.
 */
using System.IO;
using System.Linq;
using FigmaToUnityUiToolKit.Editor.Internal.Asset;
using UnityEditor;
using UnityEditor.AddressableAssets;
using UnityEditor.AddressableAssets.Settings;
using UnityEditor.AddressableAssets.Settings.GroupSchemas;
using UnityEditor.Localization;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Tables;
using Xunit;

namespace FigmaToUnityUiToolKit.Tests;

/// <summary>Addressables and Localization registration.</summary>
public class AssetUtilityTests : EditorTest
{
    /// <summary>
    /// Both paths name files that NewProject writes, so AssetDatabase can resolve them to GUIDs.
    /// </summary>
    const string Png = "Assets/Figma/Images/1_4.png";
    const string Font = "Assets/Fonts/Inter-Regular.ttf";

    /// <summary>
    /// Looks the entry up by the asset's GUID in the default settings; a null result shows that the
    /// asset was never made addressable.
    /// </summary>
    static UnityEditor.AddressableAssets.Settings.AddressableAssetEntry Entry(string path) =>
        AddressableAssetSettingsDefaultObject.Settings.FindAssetEntry(AssetDatabase.AssetPathToGUID(path));

    [Fact]
    public void AddingToAMissingGroupCreatesItWithItsSchemas()
    {
        NewProject();

        Assert.True(AddressablesUtility.AddAssetToAddressables(Png, "Icons", "logo", "ui"));

        var group = AddressableAssetSettingsDefaultObject.Settings.FindGroup("Icons");
        Assert.Equal([typeof(BundledAssetGroupSchema), typeof(ContentUpdateGroupSchema)], group.Schemas.Select(s => s.GetType()));
        var entry = Assert.Single(group.entries);
        Assert.Equal((Png, "logo"), (entry.AssetPath, entry.address));
        Assert.Contains("ui", entry.labels);
    }

    [Fact]
    public void AnAddressInUseInAnyGroupIsRefused()
    {
        NewProject();
        AddressablesUtility.AddAssetToAddressables(Png, "Icons", "logo", null);

        Assert.False(AddressablesUtility.AddAssetToAddressables(Font, "Fonts", "logo", null));

        // The refusal is reported through Debug.LogError, which the stub writes to the console
        // with the "[error] " prefix, so it appears in the captured Output.
        Assert.Contains($"[error] [AddressablesUtility] Address 'logo' is already in use by asset: {Png}", Output.ToString());
        Assert.Null(Entry(Font));
        // The refused call must not leave behind the group it would have created.
        Assert.Null(AddressableAssetSettingsDefaultObject.Settings.FindGroup("Fonts"));
    }

    [Fact]
    public void AnAlreadyRegisteredAssetIsLeftAsItIs()
    {
        NewProject();
        AddressablesUtility.AddAssetToAddressables(Png, "Icons", "logo", null);

        // A second registration returns false, and the entry keeps its group and address; its
        // labels stay empty because the first call passed null and the label "x" is not applied.
        Assert.False(AddressablesUtility.AddAssetToAddressables(Png, "Other", "image", "x"));

        var entry = Entry(Png);
        Assert.Equal(("Icons", "logo"), (entry.parentGroup.Name, entry.address));
        Assert.Empty(entry.labels);
        Assert.Null(AddressableAssetSettingsDefaultObject.Settings.FindGroup("Other"));
    }

    [Fact]
    public void RegisteringAndLabellingAnEntryPostEntryModified()
    {
        NewProject();
        var settings = AddressableAssetSettingsDefaultObject.Settings;
        AddressableAssetSettings.ModificationEvent? last = null;
        // The handler keeps only the latest event, so each assertion checks the last event the
        // call raised.
        settings.OnModification += (_, e, _) => last = e;

        Assert.True(AddressablesUtility.TryAddAddressableAsset(AssetDatabase.LoadAssetAtPath<Object>(Png), out var guid, "Icons", "logo", "ui"));
        Assert.Equal(AddressableAssetSettings.ModificationEvent.EntryModified, last);
        // Each label method runs on the same GUID with the label "new"; last is reset before each
        // call, so a method that raises no event leaves null and fails the assertion.
        foreach (var addLabel in new System.Action<string, string>[] { AddressablesUtility.AddAssetLabel, AddressablesUtility.SetAssetLabel, AddressablesUtility.ApplyLabelToAsset })
        {
            last = null;
            addLabel(guid, "new");
            Assert.Equal(AddressableAssetSettings.ModificationEvent.EntryModified, last);
        }
    }

    [Fact]
    public void StringEntriesAreAddedForEveryLocaleAndAnExistingKeyKeepsItsText()
    {
        NewProject();
        AddLocales("en", "ja", "fr");

        LocalizationUtility.AddOrUpdateStringTableEntry("Texts", "greeting", "Hello", true, "Assets/Localization");
        // The same key with new text must leave "Hello" in place, and the assertion below also
        // expects IsSmart to be false for every locale.
        LocalizationUtility.AddOrUpdateStringTableEntry("Texts", "greeting", "Changed", true, "Assets/Localization");

        var collection = LocalizationEditorSettings.GetStringTableCollections().Single();
        foreach (var code in new[] { "en", "ja", "fr" })
        {
            var entry = ((StringTable)collection.GetTable(new LocaleIdentifier(code))).GetEntry("greeting");
            Assert.Equal(("Hello", false), (entry.Value, entry.IsSmart));
        }
    }

    [Fact]
    public void DeleteTableCollectionRemovesOnlyThatCollectionFromDiskAndFromTheList()
    {
        NewProject();
        AddLocales("en");
        LocalizationUtility.AddOrUpdateStringTableEntry("Texts", "greeting", "Hello", true, "Assets/Localization");
        LocalizationUtility.AddOrUpdateAssetTableEntry("Images", "logo", AssetDatabase.LoadAssetAtPath<Object>(Png), true, "Assets/Localization");

        LocalizationUtility.DeleteTableCollection("Texts");

        Assert.Empty(LocalizationEditorSettings.GetStringTableCollections());
        // After "Texts" is deleted, only the three files of "Images" remain: its shared data, its
        // collection and its "en" table; ordinal sorting gives the comparison a stable order.
        Assert.Equal(["Images Shared Data.asset", "Images.asset", "Images_en.asset"], Directory.GetFiles("Assets/Localization").Select(Path.GetFileName).Order(System.StringComparer.Ordinal));

        LocalizationUtility.DeleteTableCollection("Images");

        Assert.Empty(LocalizationEditorSettings.GetAssetTableCollections());
        Assert.Empty(Directory.GetFiles("Assets/Localization"));
    }
}
