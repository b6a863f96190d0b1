using System;
using System.Xml.Linq;
using FigmaToUnityUiToolKit.Internal;

namespace FigmaToUnityUiToolKit.Editor.Internal.Parser
{
    internal static partial class JsonParser
    {
        /// <summary>
        /// Edition check. The build hook below runs only in the Pro edition; this is the free
        /// edition, and nothing turns it on.
        /// </summary>
        private static readonly bool IsProVersion = false;

        /// <summary>
        /// Pro edition hook, called for each element once its name and id are written.
        /// </summary>
        internal static Action<LayerObject, XElement> OnBuildUxml;

        /// <summary>
        /// Called for every layer of the tree after the elements are built; null skips the pass.
        /// </summary>
        internal static Action<LayerObject, IDataHubBase> CallbackCustomProp;

        // Every style fragment ends its declarations with ';', so fragments can be joined with
        // any of these and still split back into single declarations.
        private const string BlankStringField = " ";
        private const string Semicolon = ";";
        private const string PixelUnit = "px;";
        private const string SuffixForOpacity = ";";
        private const string UssUrlSuffix = "');";
        private const string NumberFormat_General = "G";
    }
}
