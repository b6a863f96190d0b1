// Stand-in for the Unity editor API (UnityEngine.Localization, UnityEditor.Localization): only the members this package calls.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Tables;

namespace UnityEngine.Localization
{
    [Serializable]
    public struct LocaleIdentifier : IEquatable<LocaleIdentifier>
    {
        [SerializeField] string m_Code;
        public LocaleIdentifier(string code) { m_Code = code; }
        public string Code => m_Code;
        public bool Equals(LocaleIdentifier other) => (m_Code ?? "") == (other.m_Code ?? "");
        public override bool Equals(object obj) => obj is LocaleIdentifier other && Equals(other);
        public override int GetHashCode() => (m_Code ?? "").GetHashCode();
        public static bool operator ==(LocaleIdentifier a, LocaleIdentifier b) => a.Equals(b);
        public static bool operator !=(LocaleIdentifier a, LocaleIdentifier b) => !a.Equals(b);
        public override string ToString() => m_Code;
    }

    public class Locale : ScriptableObject
    {
        [SerializeField] LocaleIdentifier m_Identifier;
        public LocaleIdentifier Identifier { get => m_Identifier; set => m_Identifier = value; }

        public static Locale CreateLocale(string code)
        {
            var locale = CreateInstance<Locale>();
            locale.Identifier = new LocaleIdentifier(code);
            locale.name = code;
            return locale;
        }
    }
}

namespace UnityEngine.Localization.Tables
{
    [Serializable]
    public class SharedTableEntry
    {
        [SerializeField] internal long m_Id;
        [SerializeField] internal string m_Key;
        public long Id => m_Id;
        public string Key => m_Key;
    }

    /// <summary>The keys of a table collection; every table of the collection refers to them by id.</summary>
    public class SharedTableData : ScriptableObject
    {
        [SerializeField] string m_TableCollectionName;
        [SerializeField] List<SharedTableEntry> m_Entries = new();
        /// <summary>
        /// Ids here count up from one within each shared data asset, unlike Unity, whose
        /// SharedTableData draws new ids from its key generator, which by default yields large
        /// distributed ids; code under test should not rely on the id values.
        /// </summary>
        [SerializeField] long m_NextId = 1;

        public string TableCollectionName { get => m_TableCollectionName; set => m_TableCollectionName = value; }
        public List<SharedTableEntry> Entries => m_Entries;

        public SharedTableEntry GetEntry(string key) => m_Entries.FirstOrDefault(e => e.m_Key == key);
        public SharedTableEntry GetEntry(long id) => m_Entries.FirstOrDefault(e => e.m_Id == id);

        /// <summary>Adds the key (null when it already exists).</summary>
        public SharedTableEntry AddKey(string key)
        {
            if (key == null || GetEntry(key) != null) return null;
            var entry = new SharedTableEntry { m_Id = m_NextId++, m_Key = key };
            m_Entries.Add(entry);
            return entry;
        }

        public void RemoveKey(long id) => m_Entries.RemoveAll(e => e.m_Id == id);
    }

    public abstract class LocalizationTable : ScriptableObject
    {
        [SerializeField] LocaleIdentifier m_LocaleId;
        [SerializeField] SharedTableData m_SharedData;
        public LocaleIdentifier LocaleIdentifier { get => m_LocaleId; set => m_LocaleId = value; }
        public SharedTableData SharedData { get => m_SharedData; set => m_SharedData = value; }
        internal abstract void RemoveEntryData(long keyId);
    }

    [Serializable]
    public class TableEntry
    {
        [SerializeField] internal long m_Id;
        [NonSerialized] internal LocalizationTable table;
        public long KeyId => m_Id;
        public string Key => table?.SharedData?.GetEntry(m_Id)?.Key;
    }

    /// <summary>A table whose entries are keyed by the shared entry id.</summary>
    public abstract class DetailedLocalizationTable<TEntry> : LocalizationTable where TEntry : TableEntry, new()
    {
        [SerializeField] List<TEntry> m_TableData = new();

        public TEntry GetEntry(long keyId)
        {
            var entry = m_TableData.FirstOrDefault(e => e.m_Id == keyId);
            if (entry != null) entry.table = this;
            return entry;
        }

        public TEntry GetEntry(string key) => SharedData?.GetEntry(key) is { } shared ? GetEntry(shared.Id) : null;

        /// <summary>The entry for the key, adding the key to the shared data and the entry to this table when missing.</summary>
        protected TEntry EntryFor(string key)
        {
            if (SharedData == null || key == null) return null;
            var shared = SharedData.GetEntry(key) ?? SharedData.AddKey(key);
            var entry = GetEntry(shared.Id);
            if (entry == null) { entry = new TEntry { m_Id = shared.Id, table = this }; m_TableData.Add(entry); }
            return entry;
        }

        internal override void RemoveEntryData(long keyId) => m_TableData.RemoveAll(e => e.m_Id == keyId);
    }

    [Serializable]
    public class StringTableEntry : TableEntry
    {
        [SerializeField] string m_Localized;
        [SerializeField] bool m_IsSmart;
        public string Value { get => m_Localized; set => m_Localized = value; }
        public bool IsSmart { get => m_IsSmart; set => m_IsSmart = value; }
    }

    [Serializable]
    public class AssetTableEntry : TableEntry
    {
        [SerializeField] string m_Guid;
        public string Guid { get => m_Guid; set => m_Guid = value; }
    }

    public class StringTable : DetailedLocalizationTable<StringTableEntry>
    {
        public StringTableEntry AddEntry(string key, string localized)
        {
            var entry = EntryFor(key);
            if (entry != null) entry.Value = localized;
            return entry;
        }
    }

    public class AssetTable : DetailedLocalizationTable<AssetTableEntry>
    {
        public AssetTableEntry AddEntry(string key, string assetGuid)
        {
            var entry = EntryFor(key);
            if (entry != null) entry.Guid = assetGuid;
            return entry;
        }
    }
}

namespace UnityEditor.Localization
{
    public abstract class LocalizationTableCollection : ScriptableObject
    {
        [SerializeField] internal SharedTableData m_SharedTableData;
        [SerializeField] List<LocalizationTable> m_Tables = new();

        internal abstract Type TableType { get; }
        public SharedTableData SharedData => m_SharedTableData;
        public string TableCollectionName => SharedData ? SharedData.TableCollectionName : name;
        public ReadOnlyCollection<LazyLoadReference<LocalizationTable>> Tables => m_Tables.Select(t => new LazyLoadReference<LocalizationTable>(t)).ToList().AsReadOnly();

        public LocalizationTable GetTable(LocaleIdentifier localeIdentifier) => m_Tables.FirstOrDefault(t => t && t.LocaleIdentifier == localeIdentifier);

        /// <summary>Creates the table of this collection for the locale as "&lt;dir&gt;/&lt;name&gt;_&lt;code&gt;.asset" (the existing one if there is one).</summary>
        public LocalizationTable AddNewTable(LocaleIdentifier localeIdentifier)
        {
            var existing = GetTable(localeIdentifier);
            if (existing) return existing;
            var dir = Path.GetDirectoryName(AssetDatabase.GetAssetPath(this))?.Replace('\\', '/');
            var table = (LocalizationTable)CreateInstance(TableType);
            table.LocaleIdentifier = localeIdentifier;
            table.SharedData = SharedData;
            AssetDatabase.CreateAsset(table, $"{(string.IsNullOrEmpty(dir) ? "Assets" : dir)}/{TableCollectionName}_{localeIdentifier.Code}.asset");
            m_Tables.Add(table);
            AssetDatabase.Save(this);
            return table;
        }

        /// <summary>Removes the key from the shared data and its entry from every table.</summary>
        public void RemoveEntry(long id)
        {
            SharedData?.RemoveKey(id);
            foreach (var t in m_Tables) if (t) t.RemoveEntryData(id);
        }
    }

    public class StringTableCollection : LocalizationTableCollection { internal override Type TableType => typeof(StringTable); }
    public class AssetTableCollection : LocalizationTableCollection { internal override Type TableType => typeof(AssetTable); }

    public static class LocalizationEditorSettings
    {
        static readonly List<LocalizationTableCollection> collections = new();
        static readonly List<Locale> locales = new();
        static bool discovered;

        /// <summary>
        /// Not part of Unity's public class; it clears both cached lists so that the next call
        /// finds the collection assets again.
        /// </summary>
        internal static void Reset() { collections.Clear(); locales.Clear(); discovered = false; }

        /// <summary>The collections of this project: those found as assets on first use, then those created since; deleted ones drop out.</summary>
        static IEnumerable<LocalizationTableCollection> Collections()
        {
            if (!discovered)
            {
                discovered = true;
                foreach (var guid in AssetDatabase.FindAssets("t:LocalizationTableCollection"))
                    if (AssetDatabase.LoadAssetAtPath<LocalizationTableCollection>(AssetDatabase.GUIDToAssetPath(guid)) is { } c && !collections.Contains(c))
                        collections.Add(c);
            }
            collections.RemoveAll(c => !c);
            return collections;
        }

        public static ReadOnlyCollection<StringTableCollection> GetStringTableCollections() => Collections().OfType<StringTableCollection>().ToList().AsReadOnly();
        public static ReadOnlyCollection<AssetTableCollection> GetAssetTableCollections() => Collections().OfType<AssetTableCollection>().ToList().AsReadOnly();

        public static StringTableCollection CreateStringTableCollection(string tableName, string assetDirectory) => Create<StringTableCollection>(tableName, assetDirectory);
        public static AssetTableCollection CreateAssetTableCollection(string tableName, string assetDirectory) => Create<AssetTableCollection>(tableName, assetDirectory);

        /// <summary>Creates the shared data and collection assets, then a table for each project locale.</summary>
        static T Create<T>(string tableName, string assetDirectory) where T : LocalizationTableCollection
        {
            var dir = (assetDirectory ?? "Assets").Replace('\\', '/').TrimEnd('/');
            Directory.CreateDirectory(AssetDatabase.FullPath(dir));
            var shared = ScriptableObject.CreateInstance<SharedTableData>();
            shared.TableCollectionName = tableName;
            AssetDatabase.CreateAsset(shared, $"{dir}/{tableName} Shared Data.asset");
            var collection = ScriptableObject.CreateInstance<T>();
            collection.m_SharedTableData = shared;
            AssetDatabase.CreateAsset(collection, $"{dir}/{tableName}.asset");
            collections.Add(collection);
            foreach (var locale in GetLocales()) collection.AddNewTable(locale.Identifier);
            return collection;
        }

        /// <summary>
        /// Only locales given to AddLocale since the last Reset are returned, minus destroyed ones,
        /// unlike Unity, which lists the locales registered in the project.
        /// </summary>
        public static ReadOnlyCollection<Locale> GetLocales() => locales.Where(l => l).ToList().AsReadOnly();

        /// <summary>
        /// createUndo is ignored and the locale is only kept in this in-memory list, so nothing is
        /// written to the project; a locale whose code is already listed is not added a second
        /// time.
        /// </summary>
        public static void AddLocale(Locale locale, bool createUndo = false)
        {
            if (locale && !locales.Any(l => l && l.Identifier == locale.Identifier)) locales.Add(locale);
        }
    }
}
