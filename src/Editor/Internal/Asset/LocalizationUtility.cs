using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEditor;
using UnityEditor.Localization;
using UnityEngine;
using UnityEngine.Localization.Tables;

namespace FigmaToUnityUiToolKit.Editor.Internal.Asset
{
    public static partial class LocalizationUtility
    {
        /// <summary>
        ///     Adds an asset entry to the specified localization table collection if the key is missing.
        ///     Also adds the asset to Addressables.
        /// </summary>
        /// <param name="tableName">The name of the localization table collection.</param>
        /// <param name="key">The key for the asset entry.</param>
        /// <param name="assetObject">The asset object to add to the table.</param>
        /// <param name="createTableIfNotFound">
        ///     If true, creates the table if it doesn't exist. If false, logs a warning and
        ///     does nothing.
        /// </param>
        /// <param name="collectionPath">
        ///     The path to create the table in if it doesn't exist (e.g., "Assets/_YourProject/Localization").
        ///     Defaults to the project's localization folder if null or empty.
        /// </param>
        /// <param name="addressablesGroupName">The Addressables group to use; defaults to the table name.</param>
        public static void AddAssetTableEntry(string tableName, string key, UnityEngine.Object assetObject,
            bool createTableIfNotFound = false, string collectionPath = null, string addressablesGroupName = null)
        {
            // The guid stays null when no asset object is given, so the entry is still added per
            // locale, just without an asset reference.
            string assetGuid = null;
            if (assetObject)
            {
                var groupName = string.IsNullOrEmpty(addressablesGroupName) ? tableName : addressablesGroupName;
                // When the asset cannot be made addressable, the method returns before any table
                // is found or created, so a failed registration never leaves a table entry behind.
                AddressablesUtility.TryAddAddressableAssetGuid(assetObject, out assetGuid, groupName);
                if (string.IsNullOrEmpty(assetGuid))
                    return;
            }

            var path = string.IsNullOrEmpty(collectionPath)
                ? AddressablesUtility.DEFAULT_LOCALIZATION_FOLDER
                : collectionPath;
            var collection = GetOrCreateTableCollection(tableName, createTableIfNotFound, path,
                () => LocalizationEditorSettings.GetAssetTableCollections().Cast<LocalizationTableCollection>(),
                (name, p) => LocalizationEditorSettings.CreateAssetTableCollection(name, p));

            // Returning here also skips the save, even though the asset may already have been
            // added to its Addressables group above.
            if (collection == null) return;

            // An existing key keeps its old guid. Calling this again with a different asset
            // registers the new asset in Addressables but leaves the tables pointing at the first
            // one.
            ProcessTableCollection<AssetTable>(collection, table =>
            {
                if (table.GetEntry(key) == null)
                    table.AddEntry(key, assetGuid);
            });
        }

        /// <summary>
        ///     Adds an asset entry to the specified localization table collection if the key is missing.
        ///     Also adds the asset to Addressables.
        /// </summary>
        /// <param name="tableName">The name of the localization table collection.</param>
        /// <param name="key">The key for the asset entry.</param>
        /// <param name="assetObject">The asset object to add to the table.</param>
        /// <param name="createTableIfNotFound">
        ///     If true, creates the table if it doesn't exist. If false, logs a warning and
        ///     does nothing.
        /// </param>
        /// <param name="collectionPath">
        ///     The path to create the table in if it doesn't exist (e.g., "Assets/_YourProject/Localization").
        ///     Defaults to the project's localization folder if null or empty.
        /// </param>
        /// <param name="addressablesGroupName">The Addressables group to use; defaults to the table name.</param>
        public static void AddOrUpdateAssetTableEntry(string tableName, string key, UnityEngine.Object assetObject,
            bool createTableIfNotFound = false, string collectionPath = null, string addressablesGroupName = null)
        {
            // This body matches AddAssetTableEntry line for line, so a change to one should be
            // copied to the other.
            string assetGuid = null;
            if (assetObject)
            {
                var groupName = string.IsNullOrEmpty(addressablesGroupName) ? tableName : addressablesGroupName;
                AddressablesUtility.TryAddAddressableAssetGuid(assetObject, out assetGuid, groupName);
                if (string.IsNullOrEmpty(assetGuid))
                    return;
            }

            var path = string.IsNullOrEmpty(collectionPath)
                ? AddressablesUtility.DEFAULT_LOCALIZATION_FOLDER
                : collectionPath;
            var collection = GetOrCreateTableCollection(tableName, createTableIfNotFound, path,
                () => LocalizationEditorSettings.GetAssetTableCollections().Cast<LocalizationTableCollection>(),
                (name, p) => LocalizationEditorSettings.CreateAssetTableCollection(name, p));

            if (collection == null) return;

            // Although the name suggests an update, an existing key is left unchanged and only
            // missing keys are added.
            ProcessTableCollection<AssetTable>(collection, table =>
            {
                if (table.GetEntry(key) == null)
                    table.AddEntry(key, assetGuid);
            });
        }

        /// <summary>
        ///     Adds a string entry to the specified localization string table across all locales if the key is missing.
        /// </summary>
        /// <param name="tableName">The name of the localization table collection.</param>
        /// <param name="key">The key for the string entry.</param>
        /// <param name="value">The string value for the entry.</param>
        /// <param name="createTableIfNotFound">
        ///     If true, creates the table if it doesn't exist. If false, logs a warning and
        ///     does nothing.
        /// </param>
        /// <param name="collectionPath">
        ///     The path to create the table in if it doesn't exist (e.g., "Assets/_YourProject/Localization").
        ///     Defaults to the project's localization folder if null or empty.
        /// </param>
        public static void AddOrUpdateStringTableEntry(string tableName, string key, string value,
            bool createTableIfNotFound = false, string collectionPath = null)
        {
            // This string variant defaults to DEFAULT_LOCALIZATION_FOLDER, while AddStringEntry
            // and its siblings default to LOCALIZATION_STRING_TABLE_FOLDER, so a new table can be
            // created in a different folder depending on which method creates it.
            var path = string.IsNullOrEmpty(collectionPath)
                ? AddressablesUtility.DEFAULT_LOCALIZATION_FOLDER
                : collectionPath;
            var collection = GetOrCreateTableCollection(tableName, createTableIfNotFound, path,
                () => LocalizationEditorSettings.GetStringTableCollections().Cast<LocalizationTableCollection>(),
                (name, p) => LocalizationEditorSettings.CreateStringTableCollection(name, p));

            if (collection == null) return;

            ProcessTableCollection<StringTable>(collection, table =>
            {
                // The value is only written when the key is absent, so calling again with new text
                // does not replace the text already in any locale.
                if (table.GetEntry(key) == null)
                {
                    var entry = table.AddEntry(key, value);
                    if (entry != null)
                    {
                        // Smart formatting is turned off, so braces in imported text are shown
                        // literally and not parsed as format placeholders.
                        entry.IsSmart = false; // Disable smart formatting by default
                    }
                }
            });
        }

        /// <summary>
        /// A null or empty name is a no-op. When no collection matches the name, nothing happens
        /// and nothing is logged.
        /// </summary>
        public static void DeleteTableCollection(string collectionName)
        {
            if (string.IsNullOrEmpty(collectionName)) return;

            // Try deleting as StringTableCollection
            var stringCollection = LocalizationEditorSettings.GetStringTableCollections()
                .FirstOrDefault(c => c.TableCollectionName == collectionName);

            if (stringCollection != null)
            {
                // Found as StringTableCollection, perform full deletion
                FullDeleteCollection(stringCollection);
                return;
            }

            // Try deleting as AssetTableCollection
            var assetCollection = LocalizationEditorSettings.GetAssetTableCollections()
                .FirstOrDefault(c => c.TableCollectionName == collectionName);

            // The asset collection is only looked up when no string collection has this name.
            if (assetCollection != null) FullDeleteCollection(assetCollection);
        }

        // --- Helper Methods ---

        /// <summary>
        ///     Processes all locale tables within a localization table collection, applying a specific action.
        /// </summary>
        private static void ProcessTableCollection<TTable>(LocalizationTableCollection collection,
            Action<TTable> processTableAction)
            where TTable : LocalizationTable
        {
            // Each locale gets its own table, obtained or created through GetOrCreateTable, so a
            // project with three locales receives the entry in three tables. When there are no
            // locales, nothing is written, saved or refreshed, and the caller is not told.
            var locales = LocalizationEditorSettings.GetLocales();
            if (locales == null || !locales.Any())
            {
                Debug.LogError("No locales found in the project settings. Cannot process tables.");
            }
            else
            {
                foreach (var locale in locales)
                {
                    var table = GetOrCreateTable<TTable>(collection, locale.Identifier);
                    // A locale whose table could not be obtained is skipped, and the remaining
                    // locales are still processed.
                    if (table == null) continue;
                    processTableAction(table);
                    // The key-to-id mapping lives in the shared data asset rather than in the
                    // table, so the shared data must be marked dirty as well or a new key will not
                    // be saved.
                    EditorUtility.SetDirty(table.SharedData); // Mark shared data dirty too
                    EditorUtility.SetDirty(table); // Mark table dirty
                }

                EditorUtility.SetDirty(collection); // Mark collection dirty
                // Saving and refreshing happen once after all locales, not inside the loop, so
                // there is one disk write per call however many locales exist.
                AssetDatabase.SaveAssets();
                AssetDatabase.Refresh();
            }
        }

        /// <summary>
        ///     Gets an existing localization table collection or creates a new one if specified and not found.
        /// </summary>
        private static LocalizationTableCollection GetOrCreateTableCollection(string tableName, bool createIfNotFound,
            string defaultPath, Func<IEnumerable<LocalizationTableCollection>> getCollectionsFunc,
            Func<string, string, LocalizationTableCollection> createCollectionFunc)
        {
            // Find existing collection
            var collection =
                getCollectionsFunc().FirstOrDefault(c => c.TableCollectionName == tableName);

            if (collection == null)
            {
                if (!createIfNotFound)
                {
                    // With creation disabled, a missing table produces a warning and every locale
                    // is skipped, so the entry is dropped without an exception.
                    Debug.LogWarning($"Localization table '{tableName}' not found and creation is disabled.");
                    return null; // Return null if not found and not creating
                }

                // Ensure directory exists
                var fullDirPath =
                    Path.Combine(Application.dataPath, defaultPath.Replace("Assets/", string.Empty));
                // The refresh after creating the folder makes the AssetDatabase aware of it before
                // the collection assets are created inside it.
                if (!AssetDatabase.IsValidFolder(defaultPath))
                {
                    Directory.CreateDirectory(fullDirPath);
                    AssetDatabase.Refresh();
                }

                // Create new collection
                collection = createCollectionFunc(tableName, defaultPath); // Pass name and path
                // A null result from the create delegate is logged and treated like a missing
                // table, so callers only check for null.
                if (collection == null)
                {
                    Debug.LogError($"Failed to create localization table '{tableName}'.");
                    return null;
                }
            }

            return collection; // Return found or newly created collection
        }

        // Deletes a collection's entries, its table assets, shared data and collection asset
        private static void FullDeleteCollection(LocalizationTableCollection collection)
        {
            if (collection == null) return;
            // Clear entries first
            ClearAllEntries(collection);
            // Save so the removed entries are written
            AssetDatabase.SaveAssets();

            // Find all physical table assets
            var tableAssetPaths = new List<string>();
            // All paths are gathered before any deletion, because deleting an asset destroys the
            // object and its path can no longer be read afterwards.
            foreach (var tableRef in collection.Tables)
                if (tableRef.asset != null)
                {
                    var path = AssetDatabase.GetAssetPath(tableRef.asset);
                    if (!string.IsNullOrEmpty(path)) tableAssetPaths.Add(path);
                }

            // Get SharedData path
            string sharedDataPath = null;
            if (collection.SharedData != null) sharedDataPath = AssetDatabase.GetAssetPath(collection.SharedData);

            // Get Collection path BEFORE removal
            var collectionAssetPath = AssetDatabase.GetAssetPath(collection);

            // Delete physical assets
            foreach (var path in tableAssetPaths)
                if (AssetDatabase.LoadAssetAtPath<UnityEngine.Object>(path) != null)
                    AssetDatabase.DeleteAsset(path);
            if (!string.IsNullOrEmpty(sharedDataPath) && AssetDatabase.LoadAssetAtPath<UnityEngine.Object>(sharedDataPath) != null)
                AssetDatabase.DeleteAsset(sharedDataPath);
            // Delete the Collection asset file LAST
            if (!string.IsNullOrEmpty(collectionAssetPath) && AssetDatabase.LoadAssetAtPath<UnityEngine.Object>(collectionAssetPath) != null)
                AssetDatabase.DeleteAsset(collectionAssetPath);
        }


        /// <summary>
        ///     Removes all entries from the shared data and all tables within the provided localization table collection.
        /// </summary>
        /// <param name="collection">The table collection to clear, or null to do nothing.</param>
        private static void ClearAllEntries(LocalizationTableCollection collection)
        {
            // A collection without shared data is left alone. Its tables are not marked dirty
            // either.
            if (collection == null || collection.SharedData == null) return;

            // Get ALL entry IDs from shared data FIRST
            var allEntryIds = collection.SharedData.Entries.Select(e => e.Id).ToList();

            foreach (var entryId in allEntryIds)
                collection.RemoveEntry(entryId);
            EditorUtility.SetDirty(collection);
            foreach (var tableRef in collection.Tables) // Mark all tables in the collection dirty
                if (tableRef.asset != null)
                    EditorUtility.SetDirty(tableRef.asset);
        }

        /// <summary>
        ///     Removes all entries from the specified collection (String or Asset).
        ///     For an Asset table, also clears the associated Addressables group.
        /// </summary>
        /// <param name="collectionName">The TableCollectionName (e.g., "Smart.String", "Button.Image").</param>
        public static void ClearTableCollection(string collectionName)
        {
            if (string.IsNullOrEmpty(collectionName)) return;

            // Try clearing as StringTableCollection
            var stringCollection =
                LocalizationEditorSettings.GetStringTableCollections()
                    .FirstOrDefault(c => c.TableCollectionName == collectionName);
            // When a string and an asset collection share a name, only the string collection is
            // cleared, so a second call is needed to reach the asset one.
            if (stringCollection != null)
            {
                ClearAllEntries(stringCollection);
                return;
            }

            // Try clearing as AssetTableCollection AND Addressables Group
            var assetCollection =
                LocalizationEditorSettings.GetAssetTableCollections()
                    .FirstOrDefault(c => c.TableCollectionName == collectionName);
            if (assetCollection != null)
            {
                ClearAllEntries(assetCollection);
                // Only the asset branch clears the Addressables group, and it uses the collection
                // name as the group name. Assets that were added under a custom
                // addressablesGroupName are not reached by this call.
                AddressablesUtility.ClearGroup(assetCollection.TableCollectionName);
            }
        }

        /// <summary>
        ///     Removes all entries from the specified collection (String or Asset).
        ///     For an Asset table, also clears the associated Addressables group.
        /// </summary>
        /// <param name="collectionName">The TableCollectionName (e.g., "Smart.String", "Button.Image").</param>
        public static void ClearCollectionEntries(string collectionName)
        {
            // ClearTableCollection, ClearTableCollectionEntries and ClearCollection have the same
            // body as this method, so a change to one should be copied to the others.
            if (string.IsNullOrEmpty(collectionName)) return;

            // Try clearing as StringTableCollection
            var stringCollection =
                LocalizationEditorSettings.GetStringTableCollections()
                    .FirstOrDefault(c => c.TableCollectionName == collectionName);
            if (stringCollection != null)
            {
                ClearAllEntries(stringCollection);
                return;
            }

            // Try clearing as AssetTableCollection AND Addressables Group
            var assetCollection =
                LocalizationEditorSettings.GetAssetTableCollections()
                    .FirstOrDefault(c => c.TableCollectionName == collectionName);
            if (assetCollection != null)
            {
                ClearAllEntries(assetCollection);
                AddressablesUtility.ClearGroup(assetCollection.TableCollectionName);
            }
        }

        /// <summary>
        ///     Deletes all entries within the tables of the specified collection (String or Asset).
        ///     Removes the table assets, the collection asset and its shared data asset.
        /// </summary>
        /// <param name="collectionName">The TableCollectionName (e.g., "Smart.String", "Button.Image").</param>
        public static void DeleteCollectionAssets(string collectionName)
        {
            // DeleteTableCollection, DeleteCollectionByName, DeleteCollection and
            // RemoveTableCollection all do the same lookup and full deletion. Unlike clearing,
            // deletion never touches any Addressables group.
            if (string.IsNullOrEmpty(collectionName)) return;

            // Try deleting as StringTableCollection
            var stringCollection =
                LocalizationEditorSettings.GetStringTableCollections()
                    .FirstOrDefault(c => c.TableCollectionName == collectionName);
            if (stringCollection != null)
            {
                FullDeleteCollection(stringCollection);
                return;
            }

            // Try deleting as AssetTableCollection
            var assetCollection =
                LocalizationEditorSettings.GetAssetTableCollections()
                    .FirstOrDefault(c => c.TableCollectionName == collectionName);

            if (assetCollection != null) FullDeleteCollection(assetCollection);
        }

        public static void DeleteCollectionByName(string collectionName)
        {
            if (string.IsNullOrEmpty(collectionName)) return;

            // Try deleting as StringTableCollection
            var stringCollection =
                LocalizationEditorSettings.GetStringTableCollections()
                    .FirstOrDefault(c => c.TableCollectionName == collectionName);
            if (stringCollection != null)
            {
                FullDeleteCollection(stringCollection);
                return;
            }

            // Try deleting as AssetTableCollection
            var assetCollection =
                LocalizationEditorSettings.GetAssetTableCollections()
                    .FirstOrDefault(c => c.TableCollectionName == collectionName);

            if (assetCollection != null) FullDeleteCollection(assetCollection);
        }

        /// <summary>
        ///     Public method to clear entries from a specific table collection.
        /// </summary>
        /// <param name="collectionName">The TableCollectionName (e.g., "Smart.String", "Button.Image").</param>
        public static void ClearTableCollectionEntries(string collectionName)
        {
            if (string.IsNullOrEmpty(collectionName)) return;

            // Try clearing as StringTableCollection
            var stringCollection =
                LocalizationEditorSettings.GetStringTableCollections()
                    .FirstOrDefault(c => c.TableCollectionName == collectionName);
            if (stringCollection != null)
            {
                ClearAllEntries(stringCollection);
                return;
            }

            // Try clearing as AssetTableCollection AND Addressables Group
            var assetCollection =
                LocalizationEditorSettings.GetAssetTableCollections()
                    .FirstOrDefault(c => c.TableCollectionName == collectionName);
            if (assetCollection != null)
            {
                ClearAllEntries(assetCollection);
                AddressablesUtility.ClearGroup(assetCollection.TableCollectionName);
            }
        }

        /// <summary>
        /// AddStringTableEntry and AddStringEntryIfMissing have the same behaviour. All three add a
        /// key only when it is missing and turn off smart formatting on the new entry.
        /// </summary>
        public static void AddStringEntry(string tableName, string key, string value, bool createTableIfNotFound = false,
            string collectionPath = null)
        {
            var path = string.IsNullOrEmpty(collectionPath)
                ? AddressablesUtility.LOCALIZATION_STRING_TABLE_FOLDER
                : collectionPath;
            var collection = GetOrCreateTableCollection(tableName, createTableIfNotFound, path,
                () => LocalizationEditorSettings.GetStringTableCollections().Cast<LocalizationTableCollection>(),
                (name, p) => LocalizationEditorSettings.CreateStringTableCollection(name, p));

            if (collection == null) return;

            ProcessTableCollection<StringTable>(collection, table =>
            {
                if (table.GetEntry(key) == null)
                {
                    var entry = table.AddEntry(key, value);
                    if (entry != null)
                    {
                        entry.IsSmart = false; // Disable smart formatting by default
                    }
                }
            });
        }

        /// <summary>
        ///     Adds a string entry to the specified localization string table across all locales if the key is missing.
        /// </summary>
        /// <param name="tableName">The name of the localization table collection.</param>
        /// <param name="key">The key for the string entry.</param>
        /// <param name="value">The string value for the entry.</param>
        /// <param name="createTableIfNotFound">
        ///     If true, creates the table if it doesn't exist. If false, logs a warning and
        ///     does nothing.
        /// </param>
        /// <param name="collectionPath">
        ///     The path to create the table in if it doesn't exist (e.g., "Assets/_YourProject/Localization").
        ///     Defaults to the string table folder if null or empty.
        /// </param>
        public static void AddStringTableEntry(string tableName, string key, string value, bool createTableIfNotFound = false,
            string collectionPath = null)
        {
            var path = string.IsNullOrEmpty(collectionPath)
                ? AddressablesUtility.LOCALIZATION_STRING_TABLE_FOLDER
                : collectionPath;
            var collection = GetOrCreateTableCollection(tableName, createTableIfNotFound, path,
                () => LocalizationEditorSettings.GetStringTableCollections().Cast<LocalizationTableCollection>(),
                (name, p) => LocalizationEditorSettings.CreateStringTableCollection(name, p));

            if (collection == null) return;

            ProcessTableCollection<StringTable>(collection, table =>
            {
                if (table.GetEntry(key) == null)
                {
                    var entry = table.AddEntry(key, value);
                    if (entry != null)
                    {
                        entry.IsSmart = false; // Disable smart formatting by default
                    }
                }
            });
        }

        public static void AddStringEntryIfMissing(string tableName, string key, string value,
            bool createTableIfNotFound = false, string collectionPath = null)
        {
            var path = string.IsNullOrEmpty(collectionPath)
                ? AddressablesUtility.LOCALIZATION_STRING_TABLE_FOLDER
                : collectionPath;
            var collection = GetOrCreateTableCollection(tableName, createTableIfNotFound, path,
                () => LocalizationEditorSettings.GetStringTableCollections().Cast<LocalizationTableCollection>(),
                (name, p) => LocalizationEditorSettings.CreateStringTableCollection(name, p));

            if (collection == null) return;

            ProcessTableCollection<StringTable>(collection, table =>
            {
                // An existing entry is left untouched, including its IsSmart setting, so the flag
                // is only set on entries this call creates.
                if (table.GetEntry(key) != null) return;
                var entry = table.AddEntry(key, value);
                if (entry != null) entry.IsSmart = false; // Disable smart formatting by default
            });
        }

        public static void ClearCollection(string collectionName)
        {
            if (string.IsNullOrEmpty(collectionName)) return;

            // Try clearing as StringTableCollection
            var stringCollection =
                LocalizationEditorSettings.GetStringTableCollections()
                    .FirstOrDefault(c => c.TableCollectionName == collectionName);
            if (stringCollection != null)
            {
                ClearAllEntries(stringCollection);
                return;
            }

            // Try clearing as AssetTableCollection AND Addressables Group
            var assetCollection =
                LocalizationEditorSettings.GetAssetTableCollections()
                    .FirstOrDefault(c => c.TableCollectionName == collectionName);
            if (assetCollection != null)
            {
                ClearAllEntries(assetCollection);
                AddressablesUtility.ClearGroup(assetCollection.TableCollectionName);
            }
        }

        public static void DeleteCollection(string collectionName)
        {
            if (string.IsNullOrEmpty(collectionName)) return;

            // Try deleting as StringTableCollection
            var stringCollection =
                LocalizationEditorSettings.GetStringTableCollections()
                    .FirstOrDefault(c => c.TableCollectionName == collectionName);
            if (stringCollection != null)
            {
                FullDeleteCollection(stringCollection);
                return;
            }

            // Try deleting as AssetTableCollection
            var assetCollection =
                LocalizationEditorSettings.GetAssetTableCollections()
                    .FirstOrDefault(c => c.TableCollectionName == collectionName);

            if (assetCollection != null) FullDeleteCollection(assetCollection);
        }

        public static void RemoveTableCollection(string collectionName)
        {
            if (string.IsNullOrEmpty(collectionName)) return;

            // A string collection takes precedence over an asset collection of the same name
            var stringCollection = LocalizationEditorSettings.GetStringTableCollections()
                .FirstOrDefault(c => c.TableCollectionName == collectionName);
            if (stringCollection != null)
            {
                FullDeleteCollection(stringCollection);
                return;
            }

            var assetCollection = LocalizationEditorSettings.GetAssetTableCollections()
                .FirstOrDefault(c => c.TableCollectionName == collectionName);
            if (assetCollection != null) FullDeleteCollection(assetCollection);
        }
    }
}
