// Stand-in for the Unity editor API (UnityEditor.AddressableAssets): only the members this package calls, kept in memory for the run.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace UnityEditor.AddressableAssets
{
    using UnityEditor.AddressableAssets.Settings;

    public static class AddressableAssetSettingsDefaultObject
    {
        static AddressableAssetSettings settings;
        /// <summary>
        /// The stub creates the settings in memory on first read and never saves them as an asset.
        /// The real property loads the project's settings asset and gives null when the project has
        /// none.
        /// </summary>
        public static AddressableAssetSettings Settings => settings ??= AddressableAssetSettings.CreateDefault();
        internal static void Reset() => settings = null;
    }
}

namespace UnityEditor.AddressableAssets.Settings
{
    using UnityEditor.AddressableAssets.Settings.GroupSchemas;

    public class AddressableAssetSettings : ScriptableObject
    {
        public enum ModificationEvent { GroupAdded, GroupRemoved, GroupSchemaAdded, EntryCreated, EntryMoved, EntryRemoved, EntryModified, LabelAdded }

        readonly List<string> labels = new();
        public List<AddressableAssetGroup> groups { get; } = new();
        public AddressableAssetGroup DefaultGroup { get; set; }
        /// <summary>Raised by SetDirty and the other changes when they post an event.</summary>
        public Action<AddressableAssetSettings, ModificationEvent, object> OnModification;

        internal static AddressableAssetSettings CreateDefault()
        {
            var s = CreateInstance<AddressableAssetSettings>();
            s.name = "AddressableAssetSettings";
            s.CreateGroup("Default Local Group", true, false, false, null, typeof(BundledAssetGroupSchema), typeof(ContentUpdateGroupSchema));
            return s;
        }

        public AddressableAssetGroup FindGroup(string groupName) => groups.FirstOrDefault(g => g.Name == groupName);

        public AddressableAssetEntry FindAssetEntry(string guid) => groups.SelectMany(g => g.entryList).FirstOrDefault(e => e.guid == guid);

        public AddressableAssetGroup CreateGroup(string groupName, bool setAsDefaultGroup, bool readOnly, bool postEvent,
            List<AddressableAssetGroupSchema> schemasToCopy, params Type[] types)
        {
            var unique = groupName;
            for (int i = 1; FindGroup(unique) != null; i++) unique = groupName + i;
            var g = CreateInstance<AddressableAssetGroup>();
            g.Name = unique; g.Settings = this; g.ReadOnly = readOnly;
            foreach (var schema in schemasToCopy ?? new List<AddressableAssetGroupSchema>()) g.AddSchema((AddressableAssetGroupSchema)CreateInstance(schema.GetType()), false);
            foreach (var t in types ?? Type.EmptyTypes) g.AddSchema((AddressableAssetGroupSchema)CreateInstance(t), false);
            groups.Add(g);
            if (setAsDefaultGroup) DefaultGroup = g;
            SetDirty(ModificationEvent.GroupAdded, g, postEvent, true);
            return g;
        }

        /// <summary>
        /// The stub only drops the group from the in-memory list. The real RemoveGroup also deletes
        /// the group's asset file.
        /// </summary>
        public void RemoveGroup(AddressableAssetGroup g)
        {
            if (!groups.Remove(g)) return;
            g.entryList.Clear();
            if (DefaultGroup == g) DefaultGroup = groups.FirstOrDefault();
            SetDirty(ModificationEvent.GroupRemoved, g, true, true);
        }

        /// <summary>Makes a new entry for the asset (address = its path) or moves its existing entry; null for an unknown GUID.</summary>
        public AddressableAssetEntry CreateOrMoveEntry(string guid, AddressableAssetGroup targetParent, bool readOnly = false, bool postEvent = true)
        {
            if (targetParent == null || string.IsNullOrEmpty(guid)) return null;
            var entry = FindAssetEntry(guid);
            if (entry != null)
            {
                entry.parentGroup.entryList.Remove(entry);
                SetDirty(ModificationEvent.EntryMoved, entry, postEvent, true);
            }
            else
            {
                var path = AssetDatabase.GUIDToAssetPath(guid);
                if (path == "") return null;
                entry = new AddressableAssetEntry(guid, path);
                SetDirty(ModificationEvent.EntryCreated, entry, postEvent, true);
            }
            entry.parentGroup = targetParent;
            targetParent.entryList.Add(entry);
            return entry;
        }

        public bool RemoveAssetEntry(string guid, bool postEvent = true)
        {
            var entry = FindAssetEntry(guid);
            if (entry == null) return false;
            entry.parentGroup.entryList.Remove(entry);
            entry.parentGroup = null;
            SetDirty(ModificationEvent.EntryRemoved, entry, postEvent, true);
            return true;
        }

        public List<string> GetLabels() => labels.ToList();

        public void AddLabel(string label, bool postEvent = true)
        {
            if (string.IsNullOrEmpty(label) || labels.Contains(label)) return;
            labels.Add(label);
            SetDirty(ModificationEvent.LabelAdded, label, postEvent, true);
        }

        public void SetDirty(ModificationEvent modificationEvent, object eventData, bool postEvent, bool settingsModified = false)
        {
            if (settingsModified) EditorUtility.SetDirty(this);
            if (postEvent) OnModification?.Invoke(this, modificationEvent, eventData);
        }
    }

    public class AddressableAssetGroup : ScriptableObject
    {
        internal readonly List<AddressableAssetEntry> entryList = new();
        public string Name { get => name; set => name = value; }
        public AddressableAssetSettings Settings { get; internal set; }
        public bool ReadOnly { get; internal set; }
        public ICollection<AddressableAssetEntry> entries => entryList;
        public List<AddressableAssetGroupSchema> Schemas { get; } = new();

        /// <summary>Adds the schema unless one of its type is already there (then null).</summary>
        public AddressableAssetGroupSchema AddSchema(AddressableAssetGroupSchema schema, bool postEvent = true)
        {
            if (schema == null || Schemas.Any(s => s.GetType() == schema.GetType())) return null;
            schema.Group = this;
            Schemas.Add(schema);
            Settings?.SetDirty(AddressableAssetSettings.ModificationEvent.GroupSchemaAdded, this, postEvent, true);
            return schema;
        }
    }

    public class AddressableAssetGroupSchema : ScriptableObject
    {
        public AddressableAssetGroup Group { get; internal set; }
    }

    public class AddressableAssetEntry
    {
        internal AddressableAssetEntry(string guid, string address) { this.guid = guid; this.address = address; }
        public string guid { get; }
        public string address { get; set; }
        public string AssetPath => AssetDatabase.GUIDToAssetPath(guid);
        public HashSet<string> labels { get; } = new();
        public AddressableAssetGroup parentGroup { get; internal set; }

        /// <summary>Adds or removes a label; force also registers a new label with the settings. True when the entry changed.</summary>
        public bool SetLabel(string label, bool enable, bool force = false, bool postEvent = true)
        {
            var settings = parentGroup?.Settings;
            if (enable && force) settings?.AddLabel(label, postEvent);
            var changed = enable ? labels.Add(label) : labels.Remove(label);
            if (changed) settings?.SetDirty(AddressableAssetSettings.ModificationEvent.EntryModified, this, postEvent, true);
            return changed;
        }
    }
}

namespace UnityEditor.AddressableAssets.Settings.GroupSchemas
{
    public class BundledAssetGroupSchema : AddressableAssetGroupSchema { }
    public class ContentUpdateGroupSchema : AddressableAssetGroupSchema { }
}
