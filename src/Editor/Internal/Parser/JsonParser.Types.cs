/*
 * Builds the empty UXML skeleton that converted nodes are added to, reads a two-axis size out of
 * CSS text, and deserializes the scene JSON into SceneData. GetNewDocument creates an XDocument
 * whose root declares the engine, ui and fig namespaces and links a stylesheet named after the
 * imported JSON file. It hands back the namespaces with the root so callers build child elements
 * under the same prefixes. The remaining types carry data between these steps: import settings,
 * style flags, custom element identity, per-node results and a parser exception.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.IO;
using System.Numerics;
using FigmaToUnityUiToolKit.Editor.UXImporter.Config;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Xml.Linq;
using FigmaToUnityUiToolKit.Internal;
using UnityEngine;
using UnityEngine.UIElements;
using Debug = UnityEngine.Debug;
using Vector2 = System.Numerics.Vector2;

namespace FigmaToUnityUiToolKit.Editor.Internal.Parser
{
    internal static partial class JsonParser
    {
        /// <summary>
        /// Returns the document, its root and both namespaces as a tuple so the caller can append
        /// elements without rebuilding the namespace objects.
        /// </summary>
        private static (XDocument, XElement, XNamespace, XNamespace) GetNewDocument(DataHubParams dataHub)
        {
            XNamespace uiNs = XmlNames.XMLNS_UI_UIELEMENT;
            // The second prefix points at the UxPlus schema only when ForUxPlus is set; otherwise
            // it falls back to the package's own namespace.
            XNamespace figNs = dataHub.ForUxPlus ? XmlNames.XMLNS_UXPLUS : XmlNames.XMLNS_FIGMA;

            // 신규 XDocument 생성
            XDocument? document = new XDocument(new XDeclaration("1.0", "utf-8", null));

            // 신규 UXML document 생성
            XElement? root = new XElement(uiNs + XmlNames.UXML, //루트 요소
                                          new XAttribute(XmlNames.XMLNS_ATTRIBUTE, XmlNames.XMLNS_ENGINE),
                                          new XAttribute(XNamespace.Xmlns + XmlNames.UI_PREFIX, uiNs.NamespaceName),
                                          new XAttribute(XNamespace.Xmlns + XmlNames.FIG_PREFIX, figNs.NamespaceName)
                                          );
            document.Add(root);

            // UXML 요소 추가
            string templateName = Path.GetFileNameWithoutExtension(dataHub.ImportJsonPath) + XmlNames.UI_USS;
            root.Add(new XElement(uiNs + XmlNames.UI_STYLE,
                                  new XAttribute(XmlNames.SRC_ATTRIBUTE, templateName)));
            return (document, root, uiNs, figNs);
        }

        /// <summary>
        /// Both lookups must yield a value; if either name is absent the result is null rather than
        /// a half-filled vector. Vector2 here is System.Numerics.Vector2 because of the alias at
        /// the top.
        /// </summary>
        public static Vector2? ParseCssSize(string cssText, string xName, string yName)
        {
            var x = ExtractCssValue(cssText, xName);
            var y = ExtractCssValue(cssText, yName);

            if (x.HasValue && y.HasValue)
            {
                return new Vector2(x.Value, y.Value);
            }

            return null;
        }

        public static SceneData ParseSceneData(string jsonString)
        {
            // With NullValueHandling.Ignore, explicit JSON nulls are skipped, so the SceneData
            // members keep their default values instead of being set to null.
            var settings = new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore
            };

            SceneData sceneData = JsonConvert.DeserializeObject<SceneData>(jsonString, settings);

            // The parsed object is checked against the raw string before it is returned; anything
            // this check throws reaches the caller.
            VerifyDeserialization(jsonString, sceneData);

            return sceneData;
        }
    }

    /// <summary>
    /// Each constructor also stores the message in its own Message property, which hides
    /// Exception.Message when the object is read through this type.
    /// </summary>
    internal class JsonParser_Exception : Exception
    {
        public string Message { get; internal set; }

        public JsonParser_Exception()
        {
            Message = "JsonParser_Exception";
        }

        public JsonParser_Exception(string message) : base(message)
        {
            Message = message;
        }

        public JsonParser_Exception(string message, Exception innerException) : base(message, innerException)
        {
            Message = message;
        }
    }

    /// <summary>
    /// GetNewDocument reads ForUxPlus to pick the fig namespace and ImportJsonPath to name the
    /// stylesheet.
    /// </summary>
    public class DataHubParams
    {
        public bool ForUxPlus;
        public IDataHubBase DataHub;
        public string ImportJsonPath;
        public string ExportPath;
        public string AddressablesGroupName;
        public string LocalizationStringTableName;
        public string LocalizationFontTableName;
        public string LocalizationImageTableName;
        public string LocalizationExportPath;
        public Font DefaultFont;
    }

    internal class StyleGenerationOptions
    {
        /// <summary>
        /// Unlike the other flags, NeedsBorder defaults to true.
        /// </summary>
        public bool NeedsBorder { get; set; } = true; // Border 처리 생략 여부
        public bool NeedsColor { get; set; } // Color 처리 생략 여부
        public bool NeedsTransparent { get; set; } // Border/Color 처리 생략 여부(투명한 값도 생략하지 않고 처리)
        public bool IsTextNode { get; set; } // 텍스트노드 여부
    }

    internal abstract class CustomProps
    {
        public string UnityId { get; set; }
        public string TypeName { get; set; }
    }

    internal class CustomPropDefault : CustomProps
    {
        /// <summary>
        /// The parameterless form yields an empty id with the plain VisualElement type name.
        /// </summary>
        public CustomPropDefault()
        {
            UnityId = string.Empty;
            TypeName = "UIElements.VisualElement";
        }

        public CustomPropDefault(string unityId, string typeName)
        {
            UnityId = unityId;
            TypeName = typeName;
        }
    }

    internal class CustomPropResult
    {
        public CustomProps? CustomProps { get; set; } = null;
    }

    internal class UxmlProcessResult
    {
        public string? TagName { get; set; }
        public string Style { get; set; } = string.Empty;
        /// <summary>
        /// The list is get-only, so callers add classes to it rather than replacing it.
        /// </summary>
        public List<string> AdditionalClasses { get; } = new List<string>();
        public string DataConnector { get; set; } = string.Empty;
        public string Text { get; set; } = string.Empty;
    }
}
