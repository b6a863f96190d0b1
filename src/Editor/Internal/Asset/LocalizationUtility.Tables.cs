using UnityEditor.Localization;
using UnityEngine.Localization;
using UnityEngine.Localization.Tables;

namespace FigmaToUnityUiToolKit.Editor.Internal.Asset
{
    public static partial class LocalizationUtility
    {
        /// <summary>
        /// Gets the collection's table for the locale, adding a new one when the collection has
        /// none for it yet.
        /// </summary>
        private static TTable GetOrCreateTable<TTable>(LocalizationTableCollection collection, LocaleIdentifier localeIdentifier)
            where TTable : LocalizationTable
        {
            return (collection.GetTable(localeIdentifier) ?? collection.AddNewTable(localeIdentifier)) as TTable;
        }
    }
}
