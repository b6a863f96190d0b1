namespace FigmaToUnityUiToolKit.Editor.UXImporter.Config
{
    /// <summary>
    /// Names used to build a UXML document: the UI Toolkit namespace under the "ui" prefix and the
    /// package's own elements under the second prefix.
    /// </summary>
    internal static class XmlNames
    {
        public const string XMLNS_UI_UIELEMENT = "UnityEngine.UIElements";
        public const string XMLNS_UXPLUS = "FigmaToUnityUiToolKit.UxPlus";
        public const string XMLNS_FIGMA = "FigmaToUnityUiToolKit";
        public const string XMLNS_ATTRIBUTE = "xmlns";
        public const string XMLNS_ENGINE = "UnityEngine.UIElements";
        public const string UXML = "UXML";
        public const string UI_PREFIX = "ui";
        public const string FIG_PREFIX = "fig";
        public const string UI_STYLE = "Style";
        public const string UI_USS = ".uss";
        public const string SRC_ATTRIBUTE = "src";
    }
}
