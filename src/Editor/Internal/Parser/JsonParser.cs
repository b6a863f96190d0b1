/*
 * Turns a tree of parsed layers into UXML XElements and builds style text from the layers'
 * optional mixin objects. BuildUxmlElementFromNode picks a processing routine from the visual-node
 * flag or the layer type. That routine returns a UxmlProcessResult, from which the method sets the
 * element's namespace, name, attributes, classes and style, then recurses into the children it
 * finds in nodeMap. The mixin helpers collect the non-empty fragments from whichever sub-objects
 * are present and join them with a separator, returning an empty string for a null input. The
 * UpdateVector2InCss pair rewrites two CSS properties from a Vector2's components, using invariant
 * culture.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Xml.Linq;
using System;
using System.Globalization;

namespace FigmaToUnityUiToolKit.Editor.Internal.Parser
{
    /// <summary>
    /// Contains various methods used for generating an .uxml file.
    /// </summary>
    internal static partial class JsonParser
    {
        #region Pro    

        /// <summary>
        /// Builds one element and, through BuildUxmlElement, its whole subtree. Attributes are
        /// added in a fixed order: name, id, component class, the Pro hook, data connector, text,
        /// merged classes, then style. Children are appended last. An unsupported type throws
        /// before anything is built.
        /// </summary>
        public static XElement BuildUxmlElementFromNode(LayerObject node, Dictionary<string, LayerObject> nodeMap, XNamespace figNs, XNamespace uiNs, DataHubParams dataHub)
        {
            UxmlProcessResult result;
            // The visual-node flag wins over the type, so a layer of any type with isVisualNode
            // set is processed as an image. Null visual parameters count as false.
            var isVisualNode = node.nodeParameters_VisualNode is not null && node.nodeParameters_VisualNode.isVisualNode;
            if (isVisualNode)
            {
                result = ProcessAsImageNode(node, dataHub);
            }
            else
            {
                var type = node.type;
                switch (type)
                {
                    case "INSTANCE":                    
                        result = ProcessInstanceNode(node);
                        break;

                    // Ellipses and vectors become plain VisualElements styled from their shape,
                    // corner and rectangle-corner mixins. Empty fragments are dropped before
                    // joining, so there are no doubled separators. Without visual parameters the
                    // list stays empty and the style is an empty string.
                    case "ELLIPSE":
                    case "VECTOR":
                        var visualNode = node.nodeParameters_VisualNode;
                        var obj = new StyleGenerationOptions()
                        {
                            IsTextNode = false
                        };
                        List<string> list = new List<string>();
                        if (visualNode is not null)
                        {
                            list.Add(GetDefaultShapeMixin(visualNode.defaultShapeMixin, obj));
                            list.Add(GetCornerMixin(visualNode.cornerMixin));
                            list.Add(GetRectangleCornerMixin(visualNode.rectangleCornerMixin));
                        }
                        result = new UxmlProcessResult()
                        {
                            TagName = UXImporterCoreConstants.Strings.Unity.VisualElement,
                            Style = string.Join(UXImporterCoreConstants.Separators.Semicolon, list.Where(s => !string.IsNullOrEmpty(s)))
                        };
                        break;

                    default:
                        // Only TEXT needs dataHub. Any other unmatched type throws
                        // JsonParser_Exception, with the type appended to the UnsupportedType
                        // message.
                        result = type switch
                        {
                            "TEXT" => ProcessTextNode(node, dataHub),
                            "GROUP" => ProcessGroupNode(node),
                            "FRAME" => ProcessFrameNode(node),
                            "SECTION" => ProcessSectionNode(node),
                            _ => throw (new JsonParser_Exception(UXImporterCoreConstants.Strings.Figma.UnsupportedType + node.type))
                        };
                        break;
                }
            }

            // An empty tag falls back to the Unity_Not_Support_Selection constant, so the element
            // always gets a non-empty tag to build from.
            var tagName = !string.IsNullOrEmpty(result.TagName) ? result.TagName : UXImporterCoreConstants.Strings.Unity_Not_Support_Selection;
            var additionalClasses = result.AdditionalClasses;
            var style = result.Style;
            var dataConnector = result.DataConnector;
            var text = result.Text;
            // Unnamed layers are named by the DefaultNodeName constant followed by the layer id,
            // so siblings without names still differ by id.
            var name = string.IsNullOrEmpty(node.name) ? UXImporterCoreConstants.Strings.Common.DefaultNodeName + node.id : node.name;
            string componentName;
            XNamespace ns;
            // A tag containing PrefixSeparator is split on the character 'K'. The text before the
            // first 'K' selects the namespace: it must equal UnityPrefix for uiNs, and anything
            // else gives figNs. The text between the first and second 'K' becomes the local name.
            // Tags without the separator are used whole in figNs.
            if (tagName.Contains(UXImporterCoreConstants.Strings.PrefixSeparator))
            {
                var parts = tagName.Split('K');
                componentName = parts[1];
                ns = parts[0] == UXImporterCoreConstants.Strings.UnityPrefix ? uiNs : figNs;
            }
            else
            {
                componentName = tagName;
                ns = figNs;
            }

            var element = new XElement(ns + componentName);
            element.Add(new XAttribute(UXImporterCoreConstants.Attributes.Name, name));
            if (!string.IsNullOrEmpty(node.id))
            {
                element.Add(new XAttribute(UXImporterCoreConstants.Attributes.Id, node.id));
            }
            // Instance layers get their component parent name as a class. Additional classes added
            // below are appended to it.
            if (node.type == UXImporterCoreConstants.Strings.Figma.Instance && node.nodeParameters_InstanceNode?.componentNode?.componentParentName != null)
            {
                var compClass = node.nodeParameters_InstanceNode.componentNode.componentParentName;
                element.Add(new XAttribute(UXImporterCoreConstants.Attributes.Class, compClass));                
            }

            // The handler runs after name, id and component class are set but before the remaining
            // attributes and the children. It therefore sees a partial element, and a class it
            // sets is kept and extended by the class merge below.
            if (IsProVersion)
                if (OnBuildUxml != null)
                    OnBuildUxml(node, element);
            
            if (!string.IsNullOrEmpty(dataConnector))
            {
                element.Add(new XAttribute(UXImporterCoreConstants.Attributes.DataConnector, dataConnector));
            }
            
            if (!string.IsNullOrEmpty(text))
            {                
                element.Add(new XAttribute(UXImporterCoreConstants.Attributes.Text, text));
            }

            // An existing class attribute is kept and the additional classes are appended after
            // ClassSeparator. For example, component class "Button" plus ["a", "b"] gives
            // "Button", separator, "a", separator, "b". Without an existing attribute, only the
            // joined additional classes are written.
            if (additionalClasses.Count > 0)
            {
                var classAttr = element.Attribute(UXImporterCoreConstants.Attributes.Class);
                var classes = string.Join(UXImporterCoreConstants.Attributes.ClassSeparator, additionalClasses);
                element.SetAttributeValue(UXImporterCoreConstants.Attributes.Class, classAttr == null ? classes : classAttr.Value + UXImporterCoreConstants.Attributes.ClassSeparator + classes);
            }
            
            // Trailing U+001B characters are trimmed from the style before it is written. An empty
            // style writes no attribute.
            if (style.Length > 0)
            {
                element.Add(new XAttribute(UXImporterCoreConstants.Attributes.Style, style.ToString().TrimEnd('\u001B')));
            }                

            // Children keep the order of childrenNames, and a null list means no children. The
            // nodeMap indexer throws KeyNotFoundException for an id that is not in the map, so the
            // null filter only skips ids mapped to null.
            var children = (node.childrenNames ?? new List<LayerObject_Names>())
                 .Select(childName => nodeMap[childName.id])
                 .Where(child => child != null)
                 .ToList();
            foreach (var child in children)
            {
                element.Add(BuildUxmlElement(child, nodeMap, figNs, uiNs, dataHub));
            }
            return element;
        }

        /// <summary>
        /// A frame without frame parameters still becomes a VisualElement, just with no style.
        /// </summary>
        private static UxmlProcessResult ProcessFrameNode(LayerObject node)
        {
            var parameters = node.nodeParameters_FrameNode;
            var hasParameters = parameters is not null;
            return hasParameters ?new UxmlProcessResult()
            {
                TagName = UXImporterCoreConstants.Strings.Unity.VisualElement,
                Style = GetDefaultFrameMixin(parameters.defaultFrameMixin)
            } : new UxmlProcessResult()
            {
                TagName = UXImporterCoreConstants.Strings.Unity.VisualElement,
            };
        }

        /// <summary>
        /// X is written first, then Y into the already-updated text, both with the F6 format
        /// constant. Invariant culture keeps the decimal separator a period whatever the machine
        /// locale.
        /// </summary>
        public static string UpdateVector2InCss(string cssText, Vector2 newValue, string xName, string yName)
        {
            var updatedCss = UpdateCssProperty(cssText, xName, newValue.X.ToString(UXImporterCoreConstants.Strings.Common.F6, CultureInfo.InvariantCulture));
            updatedCss = UpdateCssProperty(updatedCss, yName, newValue.Y.ToString(UXImporterCoreConstants.Strings.Common.F6, CultureInfo.InvariantCulture));
            return updatedCss;
        }

        /// <summary>
        /// Scene and dimension/position styles are joined with Space, with the scene part first. A
        /// null obj yields an empty string.
        /// </summary>
        private static string GetOpaqueNodeMixin(LayerParameters_OpaqueNodeMixin obj)
        {
            // Only present sub-objects contribute, and empty results are filtered before joining.
            // With both sub-objects missing the result is an empty string.
            string str = string.Empty;
            List<string> list = new List<string>();
            if (obj is not null)
            {
                if (obj.sceneNodeMixin is not null)
                {
                    list.Add(GetSceneNodeMixin(obj.sceneNodeMixin));
                }

                if (obj.dimensionAndPositionMixin is not null)
                {
                    list.Add(GetDimensionAndPositionMixin(obj.dimensionAndPositionMixin));
                }
                str = string.Join(UXImporterCoreConstants.Separators.Space, list.Where(s => !string.IsNullOrEmpty(s)));
            }
            return str;
        }

        /// <summary>
        /// Joins fill and stroke styles with Semicolon. GetGeometryMixinLines and
        /// GetGeometryMixinNewLine build the same list and differ only in the separator. A null obj
        /// yields an empty string.
        /// </summary>
        private static string GetGeometryMixinJoined(LayerParameters_GeometryMixin obj, StyleGenerationOptions options)
        {
            string str = string.Empty;
            List<string> list = new List<string>();
            if (obj is not null)
            {
                if (obj.minimalFillsMixin is not null)
                {
                    list.Add(GetMinimalFillsMixin(obj.minimalFillsMixin, options));
                }
                
                if (obj.minimalStrokesMixin is not null)
                {
                    list.Add(GetMinimalStrokesMixin(obj.minimalStrokesMixin, options));
                }
                // Joined with Semicolon, fills first then strokes. If only one side yields text,
                // no separator appears.
                str = string.Join(UXImporterCoreConstants.Separators.Semicolon, list.Where(s => !string.IsNullOrEmpty(s)));
            }
            return str;
        }

        /// <summary>
        /// Same two-step update as UpdateVector2InCss but with the F3 format constant, giving
        /// shorter numbers in the CSS.
        /// </summary>
        public static string UpdateVector2InCssCompact(string cssText, Vector2 newValue, string xName, string yName)
        {
            var updatedCss = UpdateCssProperty(cssText, xName, newValue.X.ToString(UXImporterCoreConstants.Strings.Common.F3, CultureInfo.InvariantCulture));
            updatedCss = UpdateCssProperty(updatedCss, yName, newValue.Y.ToString(UXImporterCoreConstants.Strings.Common.F3, CultureInfo.InvariantCulture));
            return updatedCss;
        }

        /// <summary>
        /// Returns the font-size declaration and writes the layer's characters into content only
        /// when they are non-null; otherwise content keeps the caller's value. With no object or no
        /// font size, the returned value is the Empty constant.
        /// </summary>
        private static string GetNonResizableTextMixin(LayerParameters_NonResizableTextMixin obj, ref string content)
        {
            string str = UXImporterCoreConstants.Strings.Common.Empty;
            var isObjNull = obj is null;
            if (!isObjNull)
            {
                var hasNodeCharacters = obj.characters is not null;
                if (hasNodeCharacters)
                {
                    // Only a null characters value leaves content unchanged; an empty string still
                    // overwrites the caller's text.
                    content = obj.characters;
                }
                var fontSize = obj.fontSize;
                var hasFontSize = fontSize.HasValue;
                if (hasFontSize)
                {
                    // A font size of zero still has a value and so still produces a declaration;
                    // only a missing size returns the Empty constant.
                    str = UXImporterCoreConstants.Strings.FontSize + FormatDoubleToCssPx(fontSize.Value, 0.001, 3) + UXImporterCoreConstants.Characters.EOL;
                }
            }
            return str;
        }

        /// <summary>
        /// Fills and strokes are joined with the NewLine separator, each fragment on its own line,
        /// with empty fragments removed.
        /// </summary>
        private static string GetGeometryMixinLines(LayerParameters_GeometryMixin obj, StyleGenerationOptions options)
        {
            string str = string.Empty;
            List<string> list = new List<string>();
            if (obj is not null)
            {
                if (obj.minimalFillsMixin is not null)
                {
                    list.Add(GetMinimalFillsMixin(obj.minimalFillsMixin, options));
                }

                if (obj.minimalStrokesMixin is not null)
                {
                    list.Add(GetMinimalStrokesMixin(obj.minimalStrokesMixin, options));
                }
                str = string.Join(UXImporterCoreConstants.Separators.NewLine, list.Where(s => !string.IsNullOrEmpty(s)));
            }
            return str;
        }

        /// <summary>
        /// Builds exactly the same list as GetGeometryMixinLines with the same NewLine separator,
        /// so both return identical text for the same input.
        /// </summary>
        private static string GetGeometryMixinNewLine(LayerParameters_GeometryMixin obj, StyleGenerationOptions options)
        {
            string str = string.Empty;
            List<string> list = new List<string>();
            if (obj is not null)
            {
                if (obj.minimalFillsMixin is not null)
                {
                    list.Add(GetMinimalFillsMixin(obj.minimalFillsMixin, options));
                }

                if (obj.minimalStrokesMixin is not null)
                {
                    list.Add(GetMinimalStrokesMixin(obj.minimalStrokesMixin, options));
                }

                str = string.Join(UXImporterCoreConstants.Separators.NewLine, list.Where(s => !string.IsNullOrEmpty(s)));
            }
            return str;
        }
        #endregion
    }
}
