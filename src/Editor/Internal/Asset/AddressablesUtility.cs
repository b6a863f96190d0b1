/*
 * Registers editor assets as Addressables entries and manages their labels and groups through the
 * project's AddressableAssetSettings. Each method that needs the settings reads them fresh from
 * AddressableAssetSettingsDefaultObject, and those settings are the only state the methods share.
 * The path-based methods load the main asset at the path and pass it to
 * TryAddAddressableAssetGuid. That method resolves the asset's GUID, rejects assets that are
 * already registered and addresses already in use, picks or creates the group, and then applies
 * the address and label. The label methods add the label to the settings before setting it on the
 * entry found by GUID, and the group methods either remove a whole group or remove every entry
 * while keeping the group.
 */
using System;
using System.Linq;
using UnityEditor;
using UnityEditor.AddressableAssets;
using UnityEditor.AddressableAssets.Settings;
using UnityEngine;

namespace FigmaToUnityUiToolKit.Editor.Internal.Asset
{
    /// <summary>
    /// Holds no state of its own, so callers may use these methods in any order, but each result
    /// depends on the Addressables settings at the moment of the call.
    /// </summary>
    public static class AddressablesUtility
    {
        /// <summary>
        /// Folders where new localization tables go when the caller names none.
        /// </summary>
        public const string DEFAULT_LOCALIZATION_FOLDER = "Assets/Localization";
        /// <summary>
        /// A subfolder of DEFAULT_LOCALIZATION_FOLDER, held as a full project path.
        /// </summary>
        public const string LOCALIZATION_STRING_TABLE_FOLDER = "Assets/Localization/StringTables";

        /// <summary>
        /// Returns true only when it creates a new entry. When it returns false because the asset
        /// is already addressable, guid still holds the asset's GUID. For example, suppose the
        /// address "icon" is free, groupName is null, and label is "ui". The asset goes into the
        /// default group, its address is set to "icon", "ui" is added to the settings if missing
        /// and set on the entry, and the method returns true.
        /// </summary>
        public static bool TryAddAddressableAssetGuid(UnityEngine.Object assetObject, out string guid, string groupName = null, string address = null, string label = null)
        {
            // Every failure before the GUID lookup leaves guid null, so a caller can tell an
            // unresolved asset apart from one that is already registered.
            guid = null;
            var settings = AddressableAssetSettingsDefaultObject.Settings;

            if (assetObject == null)
            {
                Debug.LogError("[AddressablesUtility] Asset object is null");
                return false;
            }

            string assetPath = AssetDatabase.GetAssetPath(assetObject);
            if (string.IsNullOrEmpty(assetPath))
            {
                Debug.LogError($"[AddressablesUtility] Could not find asset path for object: {assetObject.name}");
                return false;
            }

            if (settings == null)
            {
                Debug.LogError("[AddressablesUtility] Addressable Asset Settings not found");
                return false;
            }

            guid = AssetDatabase.AssetPathToGUID(assetPath);
            if (string.IsNullOrEmpty(guid))
            {
                Debug.LogError($"[AddressablesUtility] Could not find GUID for asset: {assetPath}");
                return false;
            }

            // Returns false without logging and leaves the existing entry's group, address and
            // labels unchanged; no move or relabel happens here.
            var entry = settings.FindAssetEntry(guid);
            if (entry != null)
            {
                return false;
            }

            if (!string.IsNullOrEmpty(address))
            {
                // Check if another asset is already using this address
                AddressableAssetEntry existingEntry = null;
                // Scans every entry of every group, so the cost grows with the total entry count.
                // The ToList snapshot keeps the scan independent of the live entry collection. The
                // first match found ends both loops.
                foreach (var group in settings.groups)
                {
                    foreach (var groupEntry in group.entries.ToList())
                    {
                        if (groupEntry.address == address)
                        {
                            existingEntry = groupEntry;
                            break;
                        }
                    }

                    if (existingEntry != null)
                    {
                        break;
                    }
                }

                if (existingEntry != null)
                {
                    Debug.LogError($"[AddressablesUtility] Address '{address}' is already in use by asset: {existingEntry.AssetPath}");
                    return false;
                }
            }

            AddressableAssetGroup targetGroup;
            // A null or empty groupName means the default group. A named group that does not exist
            // is created on demand with bundled-asset and content-update schemas, because a bare
            // CreateGroup call with no schema types adds neither.
            if (string.IsNullOrEmpty(groupName))
            {
                targetGroup = settings.DefaultGroup;
                if (targetGroup == null)
                {
                    Debug.LogError("[AddressablesUtility] Default group not found");
                    return false;
                }
            }
            else
            {
                targetGroup = settings.FindGroup(groupName);
                if (targetGroup == null)
                {
                    // The arguments mean: do not make the group the default, do not make it
                    // read-only, post a modification event, copy no schemas, and add no schema
                    // types.
                    targetGroup = settings.CreateGroup(groupName, false, false, true, null, Array.Empty<Type>());
                    targetGroup.AddSchema(ScriptableObject.CreateInstance<UnityEditor.AddressableAssets.Settings.GroupSchemas.BundledAssetGroupSchema>(), true);
                    targetGroup.AddSchema(ScriptableObject.CreateInstance<UnityEditor.AddressableAssets.Settings.GroupSchemas.ContentUpdateGroupSchema>(), true);
                }
            }

            // Also covers the case where CreateGroup produced no group, which the named branch
            // above does not check.
            if (targetGroup == null)
            {
                Debug.LogError($"[AddressablesUtility] Failed to create or find group: {(groupName ?? "DefaultGroup")}");
                return false;
            }

            // The entry was confirmed absent earlier, so this call creates the entry rather than
            // moving it.
            entry = settings.CreateOrMoveEntry(guid, targetGroup);
            if (entry == null)
            {
                Debug.LogError($"[AddressablesUtility] Failed to create entry for asset: {assetPath}");
                return false;
            }

            // When no address is given, the entry keeps the address that CreateOrMoveEntry
            // assigned to it.
            if (!string.IsNullOrEmpty(address))
            {
                entry.address = address;
            }

            if (!string.IsNullOrEmpty(label))
            {
                // The label is added to the settings first because SetLabel with force false only
                // applies labels that the settings already know.
                if (!settings.GetLabels().Contains(label))
                {
                    settings.AddLabel(label);
                }
                // postEvent is false here so that the single SetDirty call below reports all of
                // the entry's changes in one event.
                entry.SetLabel(label, true, false, false);
            }

            // Marks the entry modified and posts one event covering the new entry, its address and
            // its label.
            settings.SetDirty(AddressableAssetSettings.ModificationEvent.EntryModified, entry, true, false);
            return true;
        }

        /// <summary>
        /// The label is added to the settings even when no entry matches the GUID, so it stays in
        /// the label list after the warning. SetLabel forces the change and posts its own event,
        /// and SetDirty then posts a second event.
        /// </summary>
        public static void AddAssetLabel(string guid, string labelName)
        {
            var settings = AddressableAssetSettingsDefaultObject.Settings;
            if (settings == null)
            {
                Debug.LogError("[AddressablesUtility] Addressable Asset Settings not found");
                return;
            }

            if (!settings.GetLabels().Contains(labelName))
            {
                settings.AddLabel(labelName);
            }

            var entry = GetAssetEntry(guid);
            if (entry != null)
            {
                entry.SetLabel(labelName, true, true, true);
                settings.SetDirty(AddressableAssetSettings.ModificationEvent.EntryModified, entry, true, false);
            }
            else
            {
                Debug.LogWarning($"[AddressablesUtility] Asset with GUID {guid} not found in Addressables");
            }
        }

        /// <summary>
        /// Behaves like AddAssetLabel. Labels are only ever added here and existing labels on the
        /// entry are kept.
        /// </summary>
        public static void SetAssetLabel(string guid, string labelName)
        {
            var settings = AddressableAssetSettingsDefaultObject.Settings;
            if (settings == null)
            {
                Debug.LogError("[AddressablesUtility] Addressable Asset Settings not found");
                return;
            }

            if (!settings.GetLabels().Contains(labelName))
            {
                settings.AddLabel(labelName);
            }

            var entry = GetAssetEntry(guid);
            if (entry != null)
            {
                entry.SetLabel(labelName, true, true, true);
                settings.SetDirty(AddressableAssetSettings.ModificationEvent.EntryModified, entry, true, false);
            }
            else
            {
                Debug.LogWarning($"[AddressablesUtility] Asset with GUID {guid} not found in Addressables");
            }
        }

        /// <summary>
        /// A null or empty name, or a name that matches no group, returns without any change. Only
        /// a missing settings object produces a warning. Removing the group removes its entries
        /// with it.
        /// </summary>
        public static void DeleteGroup(string groupName)
        {
            if (string.IsNullOrEmpty(groupName))
            {
                return;
            }

            var settings = AddressableAssetSettingsDefaultObject.Settings;
            if (settings == null)
            {
                Debug.LogWarning("[AddressablesUtility] Addressable Asset Settings not found");
                return;
            }

            var group = settings.FindGroup(groupName);
            if (group != null)
            {
                settings.RemoveGroup(group);
            }
        }

        /// <summary>
        /// Same steps as AddAssetLabel.
        /// </summary>
        public static void AddLabelToAsset(string guid, string labelName)
        {
            var settings = AddressableAssetSettingsDefaultObject.Settings;
            if (settings == null)
            {
                Debug.LogError("[AddressablesUtility] Addressable Asset Settings not found");
                return;
            }

            if (!settings.GetLabels().Contains(labelName))
            {
                settings.AddLabel(labelName);
            }

            var entry = GetAssetEntry(guid);
            if (entry != null)
            {
                entry.SetLabel(labelName, true, true, true);
                settings.SetDirty(AddressableAssetSettings.ModificationEvent.EntryModified, entry, true, false);
            }
            else
            {
                Debug.LogWarning($"[AddressablesUtility] Asset with GUID {guid} not found in Addressables");
            }
        }

        /// <summary>
        /// Removes the entries but keeps the group itself. The list is copied first because
        /// RemoveAssetEntry takes entries out of group.entries, and changing that collection while
        /// looping over it would break the loop. Each removal posts its own event.
        /// </summary>
        public static void RemoveAllEntriesInGroup(string groupName)
        {
            if (string.IsNullOrEmpty(groupName))
            {
                return;
            }

            var settings = AddressableAssetSettingsDefaultObject.Settings;
            if (settings == null)
            {
                Debug.LogWarning("[AddressablesUtility] Addressable Asset Settings not found");
                return;
            }

            var group = settings.FindGroup(groupName);
            if (group != null)
            {
                var entries = group.entries.ToList();
                foreach (var entry in entries)
                {
                    settings.RemoveAssetEntry(entry.guid, true);
                }
            }
        }

        /// <summary>
        /// Returns null, with no logging, when the settings are missing, the GUID is empty, or no
        /// entry has that GUID.
        /// </summary>
        public static AddressableAssetEntry FindAssetEntry(string guid)
        {
            var settings = AddressableAssetSettingsDefaultObject.Settings;
            if (settings == null || string.IsNullOrEmpty(guid))
            {
                return null;
            }

            return settings.FindAssetEntry(guid);
        }

        /// <summary>
        /// Same steps as RemoveAllEntriesInGroup: it removes every entry from a copied list and
        /// leaves the group in place.
        /// </summary>
        public static void ClearGroup(string groupName)
        {
            if (string.IsNullOrEmpty(groupName))
            {
                return;
            }

            var settings = AddressableAssetSettingsDefaultObject.Settings;
            if (settings == null)
            {
                Debug.LogWarning("[AddressablesUtility] Addressable Asset Settings not found");
                return;
            }

            var group = settings.FindGroup(groupName);
            if (group != null)
            {
                var entries = group.entries.ToList();
                foreach (var entry in entries)
                {
                    settings.RemoveAssetEntry(entry.guid, true);
                }
            }
        }

        /// <summary>
        /// The label methods use this lookup, so an empty GUID there ends in the "not found"
        /// warning rather than an error.
        /// </summary>
        public static AddressableAssetEntry GetAssetEntry(string guid)
        {
            var settings = AddressableAssetSettingsDefaultObject.Settings;
            if (settings == null || string.IsNullOrEmpty(guid))
            {
                return null;
            }

            return settings.FindAssetEntry(guid);
        }

        /// <summary>
        /// Takes a project-relative path, loads its main asset, and registers it with no label. It
        /// returns whatever TryAddAddressableAssetGuid returns, including false for an asset that
        /// is already addressable.
        /// </summary>
        public static bool RegisterAssetToAddressables(string assetPath, string groupName, string address = null)
        {
            if (string.IsNullOrEmpty(assetPath))
            {
                Debug.LogError("[AddressablesUtility] Asset path is null or empty");
                return false;
            }

            // Only the main asset at the path is loaded. TryAddAddressableAssetGuid turns that
            // object back into a path and then a GUID, so the entry always points at the file as a
            // whole.
            var asset = AssetDatabase.LoadAssetAtPath<UnityEngine.Object>(assetPath);
            if (asset == null)
            {
                Debug.LogError($"[AddressablesUtility] Failed to load asset at path: {assetPath}");
                return false;
            }

            return TryAddAddressableAssetGuid(asset, out _, groupName, address, null);
        }

        /// <summary>
        /// Follows the same steps and rules as TryAddAddressableAssetGuid: the duplicate-address
        /// check across all groups, the on-demand group creation, and a false return for an already
        /// registered asset.
        /// </summary>
        public static bool TryAddAddressableAsset(UnityEngine.Object assetObject, out string guid, string groupName = null, string address = null, string label = null)
        {
            // Set before any check, so every early false return leaves guid null.
            guid = null;

            if (assetObject == null)
            {
                Debug.LogError("[AddressablesUtility] Asset object is null");
                return false;
            }

            string assetPath = AssetDatabase.GetAssetPath(assetObject);
            if (string.IsNullOrEmpty(assetPath))
            {
                Debug.LogError($"[AddressablesUtility] Could not find asset path for object: {assetObject.name}");
                return false;
            }

            // Here the settings are read only after the asset path resolves, so a missing asset is
            // reported before missing settings; TryAddAddressableAssetGuid checks them in a
            // different order.
            var settings = AddressableAssetSettingsDefaultObject.Settings;
            if (settings == null)
            {
                Debug.LogError("[AddressablesUtility] Addressable Asset Settings not found");
                return false;
            }

            guid = AssetDatabase.AssetPathToGUID(assetPath);
            if (string.IsNullOrEmpty(guid))
            {
                Debug.LogError($"[AddressablesUtility] Could not find GUID for asset: {assetPath}");
                return false;
            }

            var entry = settings.FindAssetEntry(guid);
            if (entry != null)
            {
                return false;
            }

            if (!string.IsNullOrEmpty(address))
            {
                AddressableAssetEntry existingEntry = null;
                foreach (var group in settings.groups)
                {
                    foreach (var groupEntry in group.entries.ToList())
                    {
                        if (groupEntry.address == address)
                        {
                            existingEntry = groupEntry;
                            break;
                        }
                    }

                    if (existingEntry != null)
                    {
                        break;
                    }
                }

                if (existingEntry != null)
                {
                    Debug.LogError($"[AddressablesUtility] Address '{address}' is already in use by asset: {existingEntry.AssetPath}");
                    return false;
                }
            }

            AddressableAssetGroup targetGroup;
            if (string.IsNullOrEmpty(groupName))
            {
                targetGroup = settings.DefaultGroup;
                if (targetGroup == null)
                {
                    Debug.LogError("[AddressablesUtility] Default group not found");
                    return false;
                }
            }
            else
            {
                targetGroup = settings.FindGroup(groupName);
                if (targetGroup == null)
                {
                    targetGroup = settings.CreateGroup(groupName, false, false, true, null, Array.Empty<Type>());
                    targetGroup.AddSchema(ScriptableObject.CreateInstance<UnityEditor.AddressableAssets.Settings.GroupSchemas.BundledAssetGroupSchema>(), true);
                    targetGroup.AddSchema(ScriptableObject.CreateInstance<UnityEditor.AddressableAssets.Settings.GroupSchemas.ContentUpdateGroupSchema>(), true);
                }
            }

            if (targetGroup == null)
            {
                Debug.LogError($"[AddressablesUtility] Failed to create or find group: {(groupName ?? "DefaultGroup")}");
                return false;
            }

            entry = settings.CreateOrMoveEntry(guid, targetGroup);
            if (entry == null)
            {
                Debug.LogError($"[AddressablesUtility] Failed to create entry for asset: {assetPath}");
                return false;
            }

            if (!string.IsNullOrEmpty(address))
            {
                entry.address = address;
            }

            if (!string.IsNullOrEmpty(label))
            {
                if (!settings.GetLabels().Contains(label))
                {
                    settings.AddLabel(label);
                }
                entry.SetLabel(label, true, false, false);
            }

            settings.SetDirty(AddressableAssetSettings.ModificationEvent.EntryModified, entry, true, false);
            return true;
        }

        /// <summary>
        /// Same path handling as RegisterAssetToAddressables, but it also passes label through, so
        /// a non-empty label is added to the settings and set on the new entry.
        /// </summary>
        public static bool AddAssetAsAddressable(string assetPath, string groupName, string address = null, string label = null)
        {
            if (string.IsNullOrEmpty(assetPath))
            {
                Debug.LogError("[AddressablesUtility] Asset path is null or empty");
                return false;
            }

            var asset = AssetDatabase.LoadAssetAtPath<UnityEngine.Object>(assetPath);
            if (asset == null)
            {
                Debug.LogError($"[AddressablesUtility] Failed to load asset at path: {assetPath}");
                return false;
            }

            return TryAddAddressableAssetGuid(asset, out _, groupName, address, label);
        }

        /// <summary>
        /// Same lookup as GetAssetEntry: it returns null for missing settings, an empty GUID, or an
        /// unknown GUID.
        /// </summary>
        public static AddressableAssetEntry GetEntry(string guid)
        {
            var settings = AddressableAssetSettingsDefaultObject.Settings;
            if (settings == null || string.IsNullOrEmpty(guid))
            {
                return null;
            }

            return settings.FindAssetEntry(guid);
        }

        /// <summary>
        /// Same lookup as GetAssetEntry, with the same null results.
        /// </summary>
        public static AddressableAssetEntry GetAddressableEntry(string guid)
        {
            var settings = AddressableAssetSettingsDefaultObject.Settings;
            if (settings == null || string.IsNullOrEmpty(guid))
            {
                return null;
            }

            return settings.FindAssetEntry(guid);
        }

        /// <summary>
        /// Same lookup as GetAssetEntry, with the same null results.
        /// </summary>
        public static AddressableAssetEntry LookupAssetEntry(string guid)
        {
            var settings = AddressableAssetSettingsDefaultObject.Settings;
            if (settings == null || string.IsNullOrEmpty(guid))
            {
                return null;
            }

            return settings.FindAssetEntry(guid);
        }

        /// <summary>
        /// Registers the asset at the path with no label; an empty address keeps the default
        /// address.
        /// </summary>
        public static bool AddAssetToAddressables(string assetPath, string groupName, string address = null)
        {
            if (string.IsNullOrEmpty(assetPath))
            {
                Debug.LogError("[AddressablesUtility] Asset path is null or empty");
                return false;
            }

            var asset = AssetDatabase.LoadAssetAtPath<UnityEngine.Object>(assetPath);
            if (asset == null)
            {
                Debug.LogError($"[AddressablesUtility] Failed to load asset at path: {assetPath}");
                return false;
            }

            return TryAddAddressableAssetGuid(asset, out _, groupName, address, null);
        }
        
        /// <summary>
        /// Like the overload above, but it also forwards label to TryAddAddressableAssetGuid.
        /// </summary>
        public static bool AddAssetToAddressables(string assetPath, string groupName, string address = null, string label = null)
        {
            if (string.IsNullOrEmpty(assetPath))
            {
                Debug.LogError("[AddressablesUtility] Asset path is null or empty");
                return false;
            }

            var asset = AssetDatabase.LoadAssetAtPath<UnityEngine.Object>(assetPath);
            if (asset == null)
            {
                Debug.LogError($"[AddressablesUtility] Failed to load asset at path: {assetPath}");
                return false;
            }

            return TryAddAddressableAssetGuid(asset, out _, groupName, address, label);
        }

        /// <summary>
        /// Same steps as RemoveAllEntriesInGroup: it removes the entries one by one from a copied
        /// list and keeps the group.
        /// </summary>
        public static void EmptyGroup(string groupName)
        {
            if (string.IsNullOrEmpty(groupName))
            {
                return;
            }

            var settings = AddressableAssetSettingsDefaultObject.Settings;
            if (settings == null)
            {
                Debug.LogWarning("[AddressablesUtility] Addressable Asset Settings not found");
                return;
            }

            var group = settings.FindGroup(groupName);
            if (group != null)
            {
                var entries = group.entries.ToList();
                foreach (var entry in entries)
                {
                    settings.RemoveAssetEntry(entry.guid, true);
                }
            }
        }

        /// <summary>
        /// Loads the main asset at the path and forwards every argument to
        /// TryAddAddressableAssetGuid, so it returns false for a bad path, an asset that is already
        /// registered, or an address in use.
        /// </summary>
        public static bool MakeAssetAddressable(string assetPath, string groupName, string address = null, string label = null)
        {
            if (string.IsNullOrEmpty(assetPath))
            {
                Debug.LogError("[AddressablesUtility] Asset path is null or empty");
                return false;
            }

            var asset = AssetDatabase.LoadAssetAtPath<UnityEngine.Object>(assetPath);
            if (asset == null)
            {
                Debug.LogError($"[AddressablesUtility] Failed to load asset at path: {assetPath}");
                return false;
            }

            return TryAddAddressableAssetGuid(asset, out _, groupName, address, label);
        }

        /// <summary>
        /// Same steps as RemoveAllEntriesInGroup, with one removal event per entry.
        /// </summary>
        public static void ClearGroupEntries(string groupName)
        {
            if (string.IsNullOrEmpty(groupName))
            {
                return;
            }

            var settings = AddressableAssetSettingsDefaultObject.Settings;
            if (settings == null)
            {
                Debug.LogWarning("[AddressablesUtility] Addressable Asset Settings not found");
                return;
            }

            var group = settings.FindGroup(groupName);
            if (group != null)
            {
                var entries = group.entries.ToList();
                foreach (var entry in entries)
                {
                    settings.RemoveAssetEntry(entry.guid, true);
                }
            }
        }

        /// <summary>
        /// Same steps as AddAssetLabel: the label is added to the settings even when the GUID has
        /// no entry, and a found entry gets the label with a forced SetLabel followed by SetDirty.
        /// </summary>
        public static void ApplyLabelToAsset(string guid, string labelName)
        {
            var settings = AddressableAssetSettingsDefaultObject.Settings;
            if (settings == null)
            {
                Debug.LogError("[AddressablesUtility] Addressable Asset Settings not found");
                return;
            }

            if (!settings.GetLabels().Contains(labelName))
            {
                settings.AddLabel(labelName);
            }

            var entry = GetAssetEntry(guid);
            if (entry != null)
            {
                entry.SetLabel(labelName, true, true, true);
                settings.SetDirty(AddressableAssetSettings.ModificationEvent.EntryModified, entry, true, false);
            }
            else
            {
                Debug.LogWarning($"[AddressablesUtility] Asset with GUID {guid} not found in Addressables");
            }
        }

        /// <summary>
        /// Same path handling and forwarding as MakeAssetAddressable, with the same false cases.
        /// </summary>
        public static bool RegisterAddressableAsset(string assetPath, string groupName, string address = null, string label = null)
        {
            if (string.IsNullOrEmpty(assetPath))
            {
                Debug.LogError("[AddressablesUtility] Asset path is null or empty");
                return false;
            }

            var asset = AssetDatabase.LoadAssetAtPath<UnityEngine.Object>(assetPath);
            if (asset == null)
            {
                Debug.LogError($"[AddressablesUtility] Failed to load asset at path: {assetPath}");
                return false;
            }

            return TryAddAddressableAssetGuid(asset, out _, groupName, address, label);
        }

        /// <summary>
        /// Same path handling and forwarding as MakeAssetAddressable. A null or empty groupName
        /// puts the asset in the default group, and an unknown name creates that group.
        /// </summary>
        public static bool MarkAssetAddressable(string assetPath, string groupName, string address = null, string label = null)
        {
            if (string.IsNullOrEmpty(assetPath))
            {
                Debug.LogError("[AddressablesUtility] Asset path is null or empty");
                return false;
            }

            var asset = AssetDatabase.LoadAssetAtPath<UnityEngine.Object>(assetPath);
            if (asset == null)
            {
                Debug.LogError($"[AddressablesUtility] Failed to load asset at path: {assetPath}");
                return false;
            }

            return TryAddAddressableAssetGuid(asset, out _, groupName, address, label);
        }
    }
}
