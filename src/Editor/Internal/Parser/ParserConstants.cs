/*
 * Holds only constant text for generating UXML and USS: element tags, attribute and namespace
 * names, numeric format strings, separators, fixed style declarations and regular-expression
 * fragments that locate a numeric property value. Nothing here runs or keeps state apart from the
 * single static list of layer types. Several values appear under more than one name; the
 * VisualElement tag, for example, is in Context, Constants, XmlTagNames and
 * UXImporterCoreConstants.Strings.Unity, so changing one copy leaves the others as they are.
 */
using System.Collections.Generic;

namespace FigmaToUnityUiToolKit.Editor.Internal.Parser
{
    // Element tags are written "PREFIX:Name": the prefix "UI" puts the element in the
    // UnityEngine.UIElements namespace, any other tag goes to the package's own namespace.

    /// <summary>
    /// Names and separators of the UXML document and of the USS that the style aggregation writes.
    /// </summary>
    internal static class Context
    {
        public const string c_figmaNs = "FigmaToUnityUiToolKit";
        public const string c_uiNs = "UnityEngine.UIElements";
        public const string c_uxPlusNs = "FigmaToUnityUiToolKit.UxPlus";
        public const string c_ui = "UXML";
        public const string c_style = "Style";
        public const string c_figPrefix = "fig";
        public const string c_uiPrefix = "ui";
        public const string c_ussExtension = ".uss";
        public const string c_view = "UI:VisualElement";
        public const string c_imagesFolder = "Images";
        /// <summary>
        /// This is the standard .NET fixed-point format with one decimal place:
        /// 12.345.ToString("F1") gives "12.3", with the decimal separator of the current culture
        /// unless a culture is passed.
        /// </summary>
        public const string c_nf1 = "F1";
        public const string dXmlVersion = "1.0";
        public const string dUtf8 = "utf-8";
        public const string s_xmlns = "xmlns";
        public const string s_src = "src";
        public const string s_style = "style";
        public const string s_name = "name";
        public const string unityNsClass = "class";
        public const string c_unnamedElement = "unnamed";
        public const string c_figmaPrefix = "figma-";
        /// <summary>
        /// Composite format: string.Format(c_classSuffixFormat, "button", 2) gives "button_2".
        /// </summary>
        public const string c_classSuffixFormat = "{0}_{1}";
        /// <summary>
        /// Splitting "left: 4px;top: 8px;" on this character gives "left: 4px", "top: 8px" and a
        /// final empty entry after the last ';'.
        /// </summary>
        public const char c_declarationSeparator = ';';
        public const string c_classPrefix = ".";
        /// <summary>
        /// Joined as "." + "title" + " {", the class prefix and this give the rule head ".title {",
        /// which c_paramEnd closes.
        /// </summary>
        public const string c_paramStart = " {";
        public const string c_paramEnd = "}";
        public const string c_tab = "\t";
        public const string c_cssEnd = ";";
        public const string c_space = " ";
        // "name: 12.5" reads 12.5 (group 1); the prefix/suffix pair captures "name: " in group 1
        // so that only the number after it is replaced.
        public const string regexProperty = @"(?<![\w-])";
        public const string regexPropertyEnd = @"\s*:\s*(-?[0-9.]+\s*)";
        /// <summary>
        /// Joined as regexPropertyPrefix + "top" + regexPropertySuffix, the pattern is
        /// ((?&lt;![\w-])top\s*:\s*)-?[0-9.]+. On "top: 5px", group 1 is "top: " and the match ends
        /// before "px", so replacing with "${1}" plus a new number keeps both the name and the
        /// unit.
        /// </summary>
        public const string regexPropertyPrefix = @"((?<![\w-])";
        public const string regexPropertySuffix = @"\s*:\s*)-?[0-9.]+";
    }

    internal static class Constants
    {
        /// <summary>
        /// Filled by string.Format: a precision of 2 gives "F2", which formats 3.14159 as "3.14".
        /// </summary>
        public const string NUMBER_FORMAT_OPTION = "F{0}";
        public const string PARSE_HIERARCHY_ROOT = "ROOT";
        public const string PARSE_HIERARCHY_SECTION = "SECTION";
        public static readonly List<string> PARSE_FILTER_OUT_DATA_NODE = new List<string> { "COMPONENT_SET", "SLICE" };
        public const string TYPE_FRAME = "FRAME";
        public const string TYPE_GROUP = "GROUP";
        public const string TYPE_INSTANCE = "INSTANCE";
        public const string STYLE_ABSOLUTE = "position: absolute;";
        public const string STYLE_BACKGROUND_IMAGE = "background-image: ";
        public const string UXML_GROUP = "UI:VisualElement";
        public const string UXML_IMAGE = "UI:Image";
        public const string UXML_TEMPLATECONTAINER = "UI:TemplateContainer";
    }

    internal static class StyleName
    {
        public const string position = "position: absolute;";
        /// <summary>
        /// These end in ": " and need a value and unit after them: left + "10" + JsonParser's
        /// PixelUnit "px;" gives "left: 10px;".
        /// </summary>
        public const string left = "left: ";
        public const string top = "top: ";
        public const string width = "width: ";
        public const string height = "height: ";
        public const string opacity = "opacity: ";
        public const string opacity_100 = "opacity: 1;";
        public const string border_radius = "border-radius: ";
        public const string border_radius_0px = "border-radius: 0px;";
        /// <summary>
        /// This opens url(' without closing it. JsonParser's UssUrlSuffix "');" closes it, so
        /// backgroundImage + "Images/12_34.png" + "');" gives "background-image:
        /// url('Images/12_34.png');".
        /// </summary>
        public const string backgroundImage = "background-image: url('";
    }

    internal static class XmlTagNames
    {
        public const string GroupFrame = "UI:VisualElement";
    }

    internal static class UIToolkitClassIdentifiers
    {
        public const string Image = "UI:Image";
    }

    internal static class UXImporterCoreConstants
    {
        public static class Strings
        {
            public const string FontSize = "font-size: ";
            public const string PrefixSeparator = "K";
            public const string UnityPrefix = "UI";
            public const string Unity_Not_Support_Selection = "Unsupported";

            public static class Unity
            {
                public const string VisualElement = "UI:VisualElement";
            }

            public static class Figma
            {
                public const string Instance = "INSTANCE";
                public const string UnsupportedType = "Unsupported layer type: ";
            }

            public static class Common
            {
                public const string DefaultNodeName = "Node_";
                public const string Empty = "";
                /// <summary>
                /// Fixed-point formats with three and six decimals: 0.1234567 gives "0.123" with F3
                /// and "0.123457" with F6, rounding the last digit.
                /// </summary>
                public const string F3 = "F3";
                public const string F6 = "F6";
            }
        }

        public static class Attributes
        {
            public const string Name = "name";
            public const string Id = "id";
            public const string Class = "class";
            public const string ClassSeparator = " ";
            public const string DataConnector = "data-connector";
            public const string Text = "text";
            public const string Style = "style";
        }

        public static class Separators
        {
            public const string Semicolon = ";";
            public const string Space = " ";
            public const string NewLine = "\n";
        }

        public static class Characters
        {
            public const string EOL = ";";
        }
    }
}
