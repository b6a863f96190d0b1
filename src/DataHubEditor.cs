/*
 * Builds the DataHub inspector from a UXML template in the package, shows its labels in Japanese
 * or English, and lists the collection keys and asset paths that the hub's overlay options need
 * resolved at runtime. CreateInspectorGUI does all of this. It loads the text tables and current
 * language, clones the template, sets up the language menu and fills in the labels. It then reads
 * the serialized overlayManagementOptions array and gathers keys into two sets that decide which
 * list sections are shown. The chosen language is saved in EditorPrefs, so it carries over to
 * other inspectors, and picking a menu item rewrites the labels in place.
 */
using UnityEditor;
using UnityEditor.UIElements;
using UnityEngine;
using UnityEngine.UIElements;
using System;
using System.Collections.Generic;
using System.Linq;
using FigmaToUnityUiToolKit.Editor.Internal.Parser;
using FigmaToUnityUiToolKit.Internal;

namespace FigmaToUnityUiToolKit
{
    [CustomEditor(typeof(DataHub))]
    public class DataHubEditor : UnityEditor.Editor
    {
        private const string PackageAsmdefGuid = "655d789a68801b0479c56a8f7424d268";
        /// <summary>
        /// Cached template, loaded on the first CreateInspectorGUI call; if that load returned
        /// null, the next call tries again.
        /// </summary>
        private VisualTreeAsset _uxml;
        /// <summary>
        /// EditorPrefs key under which the chosen language is stored as its enum's int value.
        /// </summary>
        private const string LanguagePrefKey = "FigmaToUnity.DataHubEditor.Language";
        private DataHubEditorLanguageCode _currentLanguage;
        /// <summary>
        /// UI text for each language, by key; both tables must hold the same keys, because T
        /// indexes them directly and a missing key throws KeyNotFoundException.
        /// </summary>
        private Dictionary<DataHubEditorLanguageCode, Dictionary<string, string>> _localizedStrings;

        /// <summary>
        /// Returns UI text for the current language and builds the tables on first use, so it works
        /// even before CreateInspectorGUI has run. For example, with English selected,
        /// "header_collection_keys" gives "Collection keys".
        /// </summary>
        private string T(string key)
        {
            if (_localizedStrings == null)
            {
                InitLocalization();
            }
            return _localizedStrings[_currentLanguage][key];
        }

        /// <summary>
        /// Rebuilds both tables and reads the saved language again; when no preference is stored,
        /// it falls back to the default chosen from the system language.
        /// </summary>
        private void InitLocalization()
        {
            _localizedStrings = new Dictionary<DataHubEditorLanguageCode, Dictionary<string, string>>
            {
                [DataHubEditorLanguageCode.Japanese] = new Dictionary<string, string>
                {
                    { "language", "language" },
                    { "message_management_ids", "このDataHubが管理するIDです。" },
                    { "header_description", "実行時に解決が必要なキーとパスです。" },
                    { "header_collection_keys", "コレクションキー" }
                },
                [DataHubEditorLanguageCode.English] = new Dictionary<string, string>
                {
                    { "language", "Language" },
                    { "message_management_ids", "IDs managed by this DataHub." },
                    { "header_description", "Keys and paths that must be resolved at runtime." },
                    { "header_collection_keys", "Collection keys" }
                }
            };
            _currentLanguage = (DataHubEditorLanguageCode)EditorPrefs.GetInt(LanguagePrefKey, (int)GetDefaultLanguage());
        }

        /// <summary>
        /// Gives the toolbar menu one entry per enum value; if the template has no such menu, the
        /// method returns and the inspector works without a language switch.
        /// </summary>
        private void SetupLanguageMenu(ToolbarMenu menu, VisualElement root)
        {
            if (menu == null) return;

            // Clearing first stops entries from doubling if the menu is set up again on the same
            // element.
            menu.menu.MenuItems().Clear();

            foreach (DataHubEditorLanguageCode lang in Enum.GetValues(typeof(DataHubEditorLanguageCode)))
            {
                // Any value other than Japanese is shown as English.
                string displayName = lang == DataHubEditorLanguageCode.Japanese ? "Japanese" : "English";

                // Each action captures its own lang from the loop, so choosing an item stores that
                // language, saves it and relabels the existing root without rebuilding it; the
                // status callback marks the current language as checked.
                menu.menu.AppendAction(displayName, _ =>
                {
                    _currentLanguage = lang;
                    EditorPrefs.SetInt(LanguagePrefKey, (int)_currentLanguage);
                    UpdateInspectorText(root);
                },
                _ => _currentLanguage == lang ? DropdownMenuAction.Status.Checked : DropdownMenuAction.Status.Normal);
            }
        }

        /// <summary>
        /// Returns Japanese only when the editor's system language is Japanese; any other system
        /// language gets English.
        /// </summary>
        private DataHubEditorLanguageCode GetDefaultLanguage()
        {
            if (Application.systemLanguage == SystemLanguage.Japanese)
            {
                return DataHubEditorLanguageCode.Japanese;
            }
            return DataHubEditorLanguageCode.English;
        }

        /// <summary>
        /// Loads localization again on every call, so a language chosen in another inspector is
        /// used here too.
        /// </summary>
        public override VisualElement CreateInspectorGUI()
        {
            InitLocalization();

            if (_uxml == null)
            {
                _uxml = LoadAssetFromPackage<VisualTreeAsset>("Scripts/Editors/DataHubEditor.uxml");
            }
            if (_uxml == null)
            {
                // A plain label explains the failure in the inspector instead of leaving it blank.
                return new Label("DataHubEditor.uxml could not be loaded.");
            }
            VisualElement root = _uxml.CloneTree();

            var languageDropdown = root.Q<ToolbarMenu>("LanguageDropdown");
            SetupLanguageMenu(languageDropdown, root);
            UpdateInspectorText(root);

            // Update pulls in the DataHub's current serialized state; the lists are built once
            // from it and do not change until the inspector is rebuilt.
            var serializedTarget = new SerializedObject(target);
            serializedTarget.Update();
            var overlayProperty = serializedTarget.FindProperty("overlayManagementOptions");

            // HashSets drop duplicates, so a key used by several options is listed once.
            var collectionKeysToResolve = new HashSet<string>();
            var assetPathsToResolve = new HashSet<string>();

            // A missing or non-array property leaves both sets empty, which hides every list
            // section below.
            if (overlayProperty != null && overlayProperty.isArray)
            {
                for (int i = 0; i < overlayProperty.arraySize; i++)
                {
                    var elementProp = overlayProperty.GetArrayElementAtIndex(i);

                    var selectedConnectorProp = elementProp.FindPropertyRelative("selectedConnector");
                    // Elements without a selectedConnector field add nothing.
                    if (selectedConnectorProp == null) continue;

                    // The element's managed reference type decides which fields are read; types
                    // other than the three checked below add nothing.
                    object connector = elementProp.managedReferenceValue;

                    if (connector is DataConnector_CollectionKey)
                    {
                        var keyProp = selectedConnectorProp.FindPropertyRelative("_key");
                        if (keyProp != null && !string.IsNullOrEmpty(keyProp.stringValue))
                        {
                            collectionKeysToResolve.Add(keyProp.stringValue);
                        }
                    }
                    else if (connector is DataConnector_TextSet)
                    {
                        // A text-set connector can add up to two collection keys, one from text
                        // and one from mask; null or empty key strings are ignored.
                        var textProp = selectedConnectorProp.FindPropertyRelative("text");
                        if (textProp != null)
                        {
                            var textKeyProp = textProp.FindPropertyRelative("_key");
                            if (textKeyProp != null && !string.IsNullOrEmpty(textKeyProp.stringValue))
                            {
                                collectionKeysToResolve.Add(textKeyProp.stringValue);
                            }
                        }

                        var maskProp = selectedConnectorProp.FindPropertyRelative("mask");
                        if (maskProp != null)
                        {
                            var maskKeyProp = maskProp.FindPropertyRelative("_key");
                            if (maskKeyProp != null && !string.IsNullOrEmpty(maskKeyProp.stringValue))
                            {
                                collectionKeysToResolve.Add(maskKeyProp.stringValue);
                            }
                        }
                    }
                    else if (connector is DataConnector_AddressableAsset)
                    {
                        // Addressable asset keys go into the separate path list, not the
                        // collection keys.
                        var keyProp = selectedConnectorProp.FindPropertyRelative("_key");
                        if (keyProp != null && !string.IsNullOrEmpty(keyProp.stringValue))
                        {
                            assetPathsToResolve.Add(keyProp.stringValue);
                        }
                    }
                }
            }

            bool hasCollectionItems = collectionKeysToResolve.Any();
            bool hasAssetPathItems = assetPathsToResolve.Any();

            // Shown when at least one of the two sets has entries, hidden when both are empty.
            root.Q("ResolveEmptyMessageContainer").style.display = (hasCollectionItems || hasAssetPathItems) ? DisplayStyle.Flex : DisplayStyle.None;

            if (hasCollectionItems)
            {
                root.Q("CollectionKeysContainer").style.display = DisplayStyle.Flex;

                var keysListContainer = root.Q("CollectionKeysList");
                // Clearing removes any children the template already holds before the key labels
                // are added.
                keysListContainer.Clear();

                // Keys are listed in sorted order, so a set holding "b" and "a" shows "a" first;
                // OrderBy uses the default comparer for strings.
                foreach (var key in collectionKeysToResolve.OrderBy(n => n))
                {
                    var keyLabel = new Label("・ " + key);
                    keyLabel.AddToClassList("message-list-item");
                    keysListContainer.Add(keyLabel);
                }
            }
            else
            {
                root.Q("CollectionKeysContainer").style.display = DisplayStyle.None;
            }

            // The divider shows only when both lists are visible, so it never sits beside a single
            // list.
            root.Q("ListDivider").style.display = (hasCollectionItems && hasAssetPathItems) ? DisplayStyle.Flex : DisplayStyle.None;

            if (hasAssetPathItems)
            {
                root.Q("AssetPathsContainer").style.display = DisplayStyle.Flex;

                var pathsListContainer = root.Q("AssetPathsList");
                pathsListContainer.Clear();

                // Paths are sorted the same way as the keys above.
                foreach (var path in assetPathsToResolve.OrderBy(p => p))
                {
                    var pathLabel = new Label("・ " + path);
                    pathLabel.AddToClassList("message-list-item");
                    pathsListContainer.Add(pathLabel);
                }
            }
            else
            {
                root.Q("AssetPathsContainer").style.display = DisplayStyle.None;
            }

            return root;
        }

        /// <summary>
        /// Joins the path onto the package root and normalizes separators before loading, so a
        /// Windows-style separator from Path.Combine still resolves in AssetDatabase. For example,
        /// "Scripts/Editors/DataHubEditor.uxml" becomes
        /// "Packages/com.renlaro-games.figma-to-unity-ui-toolkit/Scripts/Editors/DataHubEditor.uxml".
        /// </summary>
        private T LoadAssetFromPackage<T>(string relativePath) where T : UnityEngine.Object
        {
            string packageRoot = FigmaUiToolkitEditorItems.GetPackageRootPath();
            string fullAssetPath = JsonParser.NormalizePathSeparators(System.IO.Path.Combine(packageRoot, relativePath));
            return AssetDatabase.LoadAssetAtPath<T>(fullAssetPath);
        }

        /// <summary>
        /// Sets the four localized texts on the elements found by name and skips any the template
        /// lacks. It can run again on the same root after a language change.
        /// </summary>
        private void UpdateInspectorText(VisualElement root)
        {
            var mainLabel = root.Q<Label>("MainDescriptionLabel");
            var headerLabel = root.Q<Label>("HeaderDescriptionLabel");
            var collectionHeader = root.Q<Label>("CollectionHeaderLabel");
            var languageDropdown = root.Q<ToolbarMenu>("LanguageDropdown");

            if (mainLabel != null)
            {
                mainLabel.text = T("message_management_ids");
            }

            if (headerLabel != null)
            {
                headerLabel.text = T("header_description");
            }

            if (collectionHeader != null)
            {
                collectionHeader.text = T("header_collection_keys");
            }

            if (languageDropdown != null)
            {
                languageDropdown.text = T("language");
            }
        }
    }
}
