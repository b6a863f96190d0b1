/*
 * Turns a flat list of layer objects into a UXML document and an aggregated USS string.
 * GenerateUxmlAndUss indexes every layer by id, finds the root nodes and passes them to
 * tree-building helpers. BuildUxmlElement chooses a tag and style for each node from its type,
 * adds attributes, then recurses into the children listed by id. The other helpers format mixin
 * objects into space-joined CSS-like declarations, locate a sprite folder, or read and parse a
 * UTF-8 JSON file.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Text;
using System.Xml.Linq;

namespace FigmaToUnityUiToolKit.Editor.Internal.Parser
{
    internal static partial class JsonParser
    {
        // Format string in mixin object
        private static string FormatDimensionAndPositionMixin(LayerParameters_DimensionAndPositionMixin obj)
        {
            // A null mixin gives an empty string, and each null field adds nothing. For example,
            // with only tx and width set, the result is the "left" declaration, one space, then
            // the "width" declaration.
            List<string> properties = null;
            var formatted = "";
            if (obj != null)
            {
                properties = new List<string>();
                if (obj.tx != null)
                    properties.Add($"left: {FormatDoubleToCssPx(obj.tx.Value)};");
                if (obj.ty != null)
                    properties.Add($"top: {FormatDoubleToCssPx(obj.ty.Value)};");
                if (obj.width != null)
                    properties.Add($"width: {FormatDoubleToCssPx(obj.width.Value)};");
                if (obj.height != null)
                    properties.Add($"height: {FormatDoubleToCssPx(obj.height.Value)};");
                formatted = string.Join(" ", properties);
            }
            return formatted;
        }

        private static List<LayerObject> CollectRootLayers(SceneData sceneData)
        {
            // Roots whose id equals their name are preferred. Roots with a different id are used
            // only when no such root exists, so the result never mixes the two groups, and it is
            // empty when there are no roots at all.
            var list = sceneData.flattenLayers.Where(et => et.isRoot && et.id == et.name).ToList();
            if (list.Count == 0)
            {
                var others = sceneData.flattenLayers.Where(et => et.isRoot && et.id != et.name).ToList();
                if (others.Any())
                {
                    list.AddRange(others);
                }
            }
            return list;
        }


        private static string GetLayoutMixin(LayerParameters_LayoutMixin obj)
        {
            var stringList = new List<string>();
            if (obj != null)
            {
                if (obj.dimensionAndPositionMixin != null)
                    stringList.Add(GetDimensionAndPositionMixin(obj.dimensionAndPositionMixin));
                if (obj.layoutGrow != null)
                    stringList.Add($"flex-grow: {obj.layoutGrow.Value.ToString(CultureInfo.InvariantCulture)};");
                // Only "MIN" and "MAX" map to an align-self value. Any other value, such as
                // "STRETCH", reaches the default branch and adds no declaration.
                if (!string.IsNullOrEmpty(obj.layoutAlign) && obj.layoutAlign != "INHERIT")
                {
                    string text;
                    switch (obj.layoutAlign)
                    {
                        case "MIN":
                            text = "flex-start";
                            break;
                        case "MAX":
                            text = "flex-end";
                            break;
                        default:
                            text = null;
                            break;
                    }
                    if (text != null)
                        stringList.Add($"align-self: {text};");
                }
            }
            // Empty pieces are dropped before joining, so a mixin that formats to "" does not
            // leave a double space.
            return string.Join(" ", stringList.Where(et => !string.IsNullOrEmpty(et)));
        }

        public static XElement BuildUxmlElement(LayerObject node, Dictionary<string, LayerObject> nodeMap, XNamespace figNs, XNamespace uiNs, DataHubParams dataHub)
        {
            var tagName = "";
            var additionalClasses = new List<string>();
            var style = "";
            var dataConnector = "";
            var text = "";
            UxmlProcessResult processResult = null;

            var visualNode = node.nodeParameters_VisualNode;
            // A node flagged as visual always takes the image path, whatever its type.
            var isVisualNode = visualNode != null ? visualNode.isVisualNode : false;

            if (isVisualNode)
            {
                processResult = ProcessAsImageNode(node, dataHub);
            }
            else
            {
                switch (node.type)
                {
                    case "RECTANGLE":
                    case "ELLIPSE":
                    case "POLYGON":
                    case "VECTOR":
                    case "LINE":
                    {
                        // All five shape types share this branch. If visualNode is null the style
                        // stays empty, and the tag is still UI:VisualElement.
                        var styleOptions = new StyleGenerationOptions
                        {
                            IsTextNode = false,
                        };
                        var shapeStyles = new List<string>();
                        if (visualNode != null)
                        {
                            shapeStyles.Add(GetDefaultShapeMixin(visualNode.defaultShapeMixin, styleOptions));
                            shapeStyles.Add(GetCornerMixin(visualNode.cornerMixin));
                            shapeStyles.Add(GetRectangleCornerMixin(visualNode.rectangleCornerMixin));
                        }
                        processResult = new UxmlProcessResult
                        {
                            TagName = "UI:VisualElement",
                            Style = string.Join(" ", shapeStyles.Where(et => !string.IsNullOrEmpty(et))),
                        };
                        break;
                    }
                    case "TEXT":
                        processResult = ProcessTextNode(node, dataHub);
                        break;
                    // 그룹 노드 처리
                    case "GROUP":
                        processResult = ProcessGroupNode(node);
                        break;
                    // 섹션 노드 처리
                    case "SECTION":
                        processResult = ProcessSectionNode(node);
                        break;
                    // 인스턴스 노드 처리
                    case "INSTANCE":
                        processResult = ProcessInstanceNode(node);
                        break;
                    // FRAME 노드 처리
                    case "FRAME":
                        processResult = ProcessFrameNode(node);
                        break;
                    default:
                        // An unknown type throws. Because children are built by recursion, the
                        // exception ends the whole build, not just this node.
                        throw new JsonParser_Exception("UXMLblahblah" + node.type);
                }
            }

            // An empty tag name falls back to "Unidentified". It has no colon, so it ends up in
            // the fig namespace.
            tagName = string.IsNullOrEmpty(processResult.TagName) ? "Unidentified" : processResult.TagName;
            additionalClasses = processResult.AdditionalClasses;
            style = processResult.Style;
            dataConnector = processResult.DataConnector;
            text = processResult.Text;

            // A nameless node is named from its id, so a node with id "12:3" becomes
            // "Entity_12:3".
            var nodeName = string.IsNullOrEmpty(node.name) ? $"Entity_{node.id}" : node.name;

            string baseTagName;
            XNamespace useNamespace;

            // The prefix decides the namespace: "UI" maps to uiNs, and any other prefix maps to
            // figNs. For example, "UI:VisualElement" gives uiNs plus "VisualElement". Only the
            // text between the first and second colon is kept as the local name.
            if (tagName.Contains(":"))
            {
                var parts = tagName.Split(':');
                baseTagName = parts[1];
                string tagPrefix = parts[0];

                switch (tagPrefix)
                {
                    case "UI":
                        useNamespace = uiNs;
                        break;
                    default:
                        useNamespace = figNs;
                        break;
                }
            }
            else
            {
                baseTagName = tagName;
                useNamespace = figNs;
            }

            // XElement 생성
            var element = new XElement(useNamespace + baseTagName);

            // 속성 추가
            element.Add(new XAttribute("name", nodeName));

            if (!string.IsNullOrEmpty(node.id))
                element.Add(new XAttribute("id", node.id));

            // InstanceNode일 경우 componentParentName 추가
            if (node.type == "INSTANCE")
            {
                var componentParentName = node.nodeParameters_InstanceNode?.componentNode?.componentParentName;
                if (componentParentName != null)
                    element.Add(new XAttribute("component_parent_name", componentParentName));
            }
            // The hook runs only when both the pro flag is set and a handler is attached. It
            // receives the element after name, id and component_parent_name are set, and before
            // the remaining attributes and children are added.
            if (IsProVersion)
            {
                if (OnBuildUxml != null)
                    OnBuildUxml(node, element);
            }

            if (!string.IsNullOrEmpty(dataConnector))
                element.Add(new XAttribute("data-connector", dataConnector));

            if (!string.IsNullOrEmpty(text))
                element.Add(new XAttribute("text", text));

            // 추가 클래스를 USS Class에 추가
            if (additionalClasses.Count > 0)
                element.Add(new XAttribute("class", string.Join(" ", additionalClasses)));

            // CSS 스타일 추가
            if (style.Length > 0)
                element.Add(new XAttribute("style", style.TrimEnd(';')));

            // 자식 요소들을 재귀적으로 처리
            var childNodes = (node.childrenNames ?? new List<LayerObject_Names>())
                .Select(child => nodeMap.TryGetValue(child.id, out var childNode) ? childNode : null)
                .Where(child => child != null)
                .ToList();

            foreach (var child in childNodes)
            {
                element.Add(BuildUxmlElement(child, nodeMap, figNs, uiNs, dataHub));
            }

            return element;
        }

        private static string FindSpriteDirectory(string assetPath)
        {
            if (string.IsNullOrEmpty(assetPath))
                return null;
            var directory = Path.GetDirectoryName(assetPath);
            // Looks for a folder named "Sprite" beside the asset. The result is null for an empty
            // path, for a path with no directory part, or when the folder does not exist.
            var spritesPath = string.IsNullOrEmpty(directory) ? null : NormalizePathSeparators(Path.Combine(directory, "Sprite"));
            return Directory.Exists(spritesPath) ? spritesPath : null;
        }

        // Format Blend Mixin
        private static string GetBlendMixin(LayerParameters_BlendMixin obj) =>
            obj?.minimalBlendMixin == null ? "" : GetMinimalBlendMixin(obj.minimalBlendMixin);

        public static ValueTuple<string, string> GenerateUxmlAndUss(SceneData sceneData, DataHubParams dataHub)
        {
            // Empty input returns placeholder comment strings instead of documents.
            if (sceneData.flattenLayers == null || !sceneData.flattenLayers.Any())
                return ("<!-- No UXML Document -->", "<!-- No USS Document -->");

            var (doc, root, figNs, uiNs) = CreateUxmlDocument(dataHub);

            // ToDictionary throws if two layers share an id, so layer ids must be unique.
            var nodeMap = sceneData.flattenLayers.ToDictionary(n => n.id);
            var rootNodes = FindRootNodes(sceneData);
            if (!rootNodes.Any())
                return ("<!-- No Root Node -->", "<!-- No Root Node --x>");

            // The tree is built into root before the styles are aggregated from doc, and
            // BuildCustomPropTree runs in between using the same roots and map. Swapping these
            // steps would hand the style pass a document that has not been filled yet.
            BuildElementTree(rootNodes, nodeMap, root, uiNs, figNs, dataHub);
            BuildCustomPropTree(rootNodes, nodeMap, dataHub);
            var uss = ExtractAndAggregateStyles(doc, uiNs, figNs);

            return (doc.ToString(), uss);
        }


        public static SceneData LoadSceneData(string filePath)
        {
            // A missing file throws before anything is read.
            if (!File.Exists(filePath))
            {
                throw new JsonParser_Exception($"File Not Find: {filePath}");
            }

            // The whole file is read into one string with UTF-8 decoding, then parsed into
            // SceneData in a single step.
            var jsonString = File.ReadAllText(filePath, Encoding.UTF8);

            return ParseJson(jsonString);
        }
    }
}
