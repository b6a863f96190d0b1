/*
 * Turns parsed design-tree nodes into UXML: a root document with ui and fig namespaces, one
 * XElement per node built recursively with name, id and data attributes, and shared USS text built
 * from per-element style hashes. BuildUxmlElementWithDataAttributes picks a processor per node and
 * turns the returned tag, classes, inline style, data connector and text into attributes before
 * descending into children found through nodeMap. ReplaceClassDefinitions works on a built
 * document, swapping each mergingClassHash attribute for a generated class and returning the
 * matching rule text. ProcessAsImageFrameNode builds the style and background image for a node
 * drawn as a picture, and registers that image with Addressables or a localization table through
 * the DataHubParams passed in.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using UnityEditor;
using UnityEngine;
using FigmaToUnityUiToolKit.Editor;
using FigmaToUnityUiToolKit.Editor.Internal.Asset;
using FigmaToUnityUiToolKit.Internal;
using UnityEditor.Localization;
using System.Xml.Linq;
using FigmaToUnityUiToolKit.Editor.Internal.Parser;

namespace FigmaToUnityUiToolKit.Editor.Internal.Parser
{
    static partial class JsonParser
    {
        /// <summary>
        /// Builds the element for one node and its whole subtree. A node whose visual parameters
        /// flag it as a visual node is always handled as an image, whatever its type; otherwise the
        /// type string picks the processor, and any type not listed throws JsonParser_Exception,
        /// which aborts the whole build.
        /// </summary>
        public static XElement BuildUxmlElementWithDataAttributes(
            LayerObject node,
            Dictionary<string, LayerObject> nodeMap,
            XNamespace figNs,
            XNamespace uiNs,
            DataHubParams dataHub)
        {
            var hasVisualNode = node.nodeParameters_VisualNode != null;
            // Missing visual parameters count as not a visual node, so such nodes fall through to
            // the type switch.
            var isVisualNode = hasVisualNode ? node.nodeParameters_VisualNode.isVisualNode : false;
            UxmlProcessResult result;

            if (isVisualNode)
            {
                result = ProcessAsImageNode(node, dataHub);
            }
            else
            {
                var type = node.type;
                switch (type)
                {
                    case "FRAME":
                        result = ProcessFrameNode(node);
                        break;

                    case "GROUP":
                        result = ProcessGroupNode(node);
                        break;

                    case "TEXT":
                        result = ProcessTextNode(node, dataHub);
                        break;

                    case "SECTION":
                        result = ProcessSectionNode(node);
                        break;

                    case "INSTANCE":
                        result = ProcessInstanceNode(node);
                        break;

                    // Shape types get only their shape, corner and per-corner styles; with no
                    // visual parameters the style stays empty and the element is a bare
                    // VisualElement.
                    case "RECTANGLE":
                    case "ELLIPSE":
                    case "VECTOR":
                    case "STAR":
                    case "LINE":
                    case "POLYGON":
                    case "BOOLEAN_OPERATION":
                        var nodeParam = node.nodeParameters_VisualNode;
                        var options = new StyleGenerationOptions() { IsTextNode = false };
                        var shapeStyle = new List<string>();
                        if (nodeParam != null)
                        {
                            shapeStyle.Add(GetDefaultShapeMixin(nodeParam.defaultShapeMixin, options));
                            shapeStyle.Add(GetCornerMixin(nodeParam.cornerMixin));
                            shapeStyle.Add(GetRectangleCornerMixin(nodeParam.rectangleCornerMixin));
                        }
                        // Empty fragments are filtered out before joining, so helpers that return
                        // "" leave no trace in the style.
                        result = new UxmlProcessResult
                        {
                            TagName = "uiNVisualElement",
                            Style = string.Join("", shapeStyle.Where(s => !string.IsNullOrEmpty(s)))
                        };
                        break;

                    default:
                        throw new JsonParser_Exception("Not supported - Type: " + node.type);
                }
            }

            // A processor may leave TagName empty; "ui-ignored" then has no capital N, so it takes
            // the figNs branch with that literal name.
            var tagName = string.IsNullOrEmpty(result.TagName) ? "ui-ignored" : result.TagName;
            var additionalClasses = result.AdditionalClasses;
            var style = result.Style;
            var dataConnector = result.DataConnector;
            var text = result.Text;

            // Unnamed nodes get a name from their id, e.g. id "abc" gives "Node-abc", so the name
            // attribute is never empty.
            string safeName = string.IsNullOrEmpty(node.name) ? "Node-" + node.id : node.name;

            string elementName;
            XNamespace ns;

            // The tag encodes prefix and element name around a capital N: "uiNVisualElement"
            // splits into "ui" and "VisualElement" and goes to uiNs, while "ui-fNImageFrame" gives
            // prefix "ui-f", which is not "ui", so ImageFrame lands in figNs.
            if (tagName.Contains("N"))
            {
                var parts = tagName.Split('N');
                var prefix = parts[0];
                elementName = parts[1];
                ns = prefix == "ui" ? uiNs : figNs;
            }
            else
            {
                elementName = tagName;
                ns = figNs;
            }

            var e = new XElement(ns + elementName);
            e.Add(new XAttribute("name", safeName));
            if (!string.IsNullOrEmpty(node.id))
                e.Add(new XAttribute("data-id", node.id));

            // The parent name is written only for instances whose component node carries one;
            // other types never get this attribute.
            if (node.type == "INSTANCE" && node.nodeParameters_InstanceNode?.componentNode?.componentParentName != null)
                e.Add(new XAttribute("parent-data-name", node.nodeParameters_InstanceNode.componentNode.componentParentName));

            // The hook runs only in the pro build and sees name, data-id and parent-data-name
            // already set; anything it adds comes before the connector, text, class and style
            // attributes in output order.
            if (IsProVersion && OnBuildUxml != null)
                OnBuildUxml(node, e);

            if (!string.IsNullOrEmpty(dataConnector))
                e.Add(new XAttribute("data-connector", dataConnector));

            if (!string.IsNullOrEmpty(text))
                e.Add(new XAttribute("data-text", text));

            // Processor classes are written space-separated in list order, e.g. ["a","b"] gives
            // class="a b".
            if (additionalClasses.Count > 0)
                e.Add(new XAttribute("class", string.Join(" ", additionalClasses)));

            // Trailing semicolons are trimmed, so "width:10px;height:5px;" is written as
            // "width:10px;height:5px".
            if (style.Length > 0)
                e.Add(new XAttribute("style", style.ToString().TrimEnd(';')));

            // Only process valid children (not null)
            var children = (node.childrenNames ?? new List<LayerObject_Names>())
                .Select(c => nodeMap.TryGetValue(c.id, out var child) ? child : null)
                .Where(child => child != null)
                .ToList();

            // Children keep the order of childrenNames; ids missing from nodeMap are skipped
            // without error, and a null list yields no children.
            foreach (var child in children)
            {
                // Each child gets the same map, namespaces and hub, so every node in the tree
                // registers into one DataHubParams.
                e.Add(BuildUxmlElement(child, nodeMap, figNs, uiNs, dataHub));
            }


            return e;
        }

        /// <summary>
        /// Gives elements that share a style hash one generated class and returns the USS rules for
        /// those classes. Example: an element named "Button A" with hash "width:10px_-_height:20px"
        /// gets class "ff_button-a" and the rule ".ff_button-a {", "    width:10px;", "
        /// height:20px;", "}". Elements without a hash are left unchanged.
        /// </summary>
        static string ReplaceClassDefinitions(XDocument doc, XNamespace figElementsNs, XNamespace uiNs)
        {
            var styleContent = new StringBuilder();
            // classMap holds one class per distinct hash, while usedNames stops two different
            // hashes from ending up with the same sanitized name.
            var classMap = new Dictionary<string, string>(); // hash → generated class name
            var usedNames = new HashSet<string>();

            // Both namespaces are passed so fig and ui elements are searched alike.
            var visualElements = ExtractVisualElementBlocks(doc, new List<XNamespace> { figElementsNs, uiNs });

            foreach (var element in visualElements)
            {
                var hashAttr = element.Attribute("mergingClassHash");
                string hash = hashAttr?.Value;

                if (string.IsNullOrEmpty(hash)) continue;

                // Reuse class name if hash already processed
                if (!classMap.TryGetValue(hash, out var className))
                {
                    string rawName = element.Attribute("name")?.Value ?? "class";
                    // The "ff_" prefix keeps the result non-empty and starting with a letter, so
                    // the digit guard in SanitizeClassName never fires here; only the first
                    // element with a given hash names its class.
                    string baseName = SanitizeClassName("ff_" + rawName);
                    string uniqueName = baseName;
                    int suffix = 1;

                    // If two hashes both sanitize to "ff_button-a", the second becomes
                    // "ff_button-a_1" and a third "ff_button-a_2".
                    while (usedNames.Contains(uniqueName))
                        uniqueName = $"{baseName}_{suffix++}"; // fallback for safety

                    usedNames.Add(uniqueName);
                    classMap[hash] = uniqueName;
                    className = uniqueName;

                    // The hash is the declarations joined by "_-_"; empty pieces are dropped, so a
                    // hash of only separators yields an empty rule.
                    var parts = hash.Split(new[] { "_-_" }, StringSplitOptions.RemoveEmptyEntries);

                    // Add class name
                    styleContent.AppendLine("." + uniqueName + " {");

                    // Add style block if parts exist
                    if (parts.Any())
                    {
                        foreach (var p in parts)
                            styleContent.AppendLine("    " + p + ";");
                    }

                    styleContent.AppendLine("}");
                }

                // Strip mergingClassHash attribute
                hashAttr.Remove();

                // Inject classAttr
                var classAttr = element.Attribute("class");
                // Existing classes are kept and the generated one is appended once; the match is
                // on whole space-separated tokens, so "ff_a" inside "ff_ab" does not count.
                if (classAttr != null)
                {
                    var classes = classAttr.Value.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries).ToList();
                    if (!classes.Contains(className))
                        classAttr.Value += " " + className;
                }
                else
                {
                    element.Add(new XAttribute("class", className));
                }
            }

            // Rules appear once per distinct hash, in the order their first element was met.
            return styleContent.ToString();
        }


        /// <summary>
        /// Makes a class-safe name: "ff_Hello World!" is lowercased, space and "!" become hyphens,
        /// and the trailing hyphen is trimmed, giving "ff_hello-world"; underscores are kept.
        /// </summary>
        static string SanitizeClassName(string input)
        {
            // Handle null or empty input
            if (string.IsNullOrEmpty(input)) return "";

            // Convert to lowercase
            var sanitized = input.ToLower();

            // Replace invalid characters with hyphens
            sanitized = Regex.Replace(sanitized, @"[^a-z0-9\-_]", "-");

            // Remove consecutive hyphens
            sanitized = Regex.Replace(sanitized, @"-+", "-");

            // Remove leading and trailing hyphens
            sanitized = sanitized.Trim('-');

            // A leading digit gets a "g" prefix, e.g. "9lives" becomes "g9lives"; input made only
            // of invalid characters comes back empty.
            if (sanitized.Length > 0 && char.IsDigit(sanitized[0])) sanitized = "g" + sanitized;

            return sanitized;
        }


        static string GetConstraintAlignment(LayerParameters_ConstraintMixin obj)
        {
            var toReturn = "";
            return toReturn;
        }

        static string GetConstraintLimits(LayerParameters_DefaultFrameMixin obj)
        {
            // Returns "" when either the mixin or its base frame part is null, so callers can
            // append the result without a null check.
            return obj?.baseFrameMixin == null ? "" : GetBaseFrameMixin(obj.baseFrameMixin);
        }

        /// <summary>
        /// Creates the empty document that elements are added to and returns the namespaces callers
        /// need to build those elements.
        /// </summary>
        static (XDocument doc, XElement root, XNamespace uiNs, XNamespace figNs) CreateUxmlDocument(DataHubParams dataHub)
        {
            XNamespace uiNs = "UnityEngine.UIElements";
            // ForUxPlus switches the fig prefix to a different namespace, changing which element
            // types the fig tags resolve to.
            XNamespace figNs = dataHub.ForUxPlus ? "FigmaToUnityUiToolKit.UxPlus" : "FigmaToUnityUiToolKit";

            var doc = new XDocument(new XDeclaration("1.0", "utf-8", null));
            var root = new XElement(uiNs + "UXML",
                new XAttribute("editor-extension-mode", "False"),
                new XAttribute(XNamespace.Xmlns + "ui", uiNs.NamespaceName),
                new XAttribute(XNamespace.Xmlns + "fig", figNs.NamespaceName));
            doc.Add(root);

            // The sheet is named after the import JSON, e.g. "Screens/Home.json" gives
            // src="Home.uss", with no folder part.
            var styleSheetName = Path.GetFileNameWithoutExtension(dataHub.ImportJsonPath) + ".uss";
            root.Add(new XElement(uiNs + "Style", new XAttribute("src", styleSheetName)));

            return (doc, root, uiNs, figNs);
        }

        /// <summary>
        /// Builds the style for a node rendered as a single picture and links its exported PNG as
        /// the background image. The style source depends on the type; the image is looked up
        /// beside the import JSON and registered in DataHub so the element can be resolved by name
        /// at runtime.
        /// </summary>
        static UxmlProcessResult ProcessAsImageFrameNode(LayerObject node, DataHubParams dataHub)
        {
            var style = new List<string>();
            StyleGenerationOptions options = new StyleGenerationOptions() { NeedsTransparent = true, NeedsBorder = false };
            var type = node.type;
            LayerNode_GroupNode groupParam = null;
            var hasGroupParam = false;
            LayerParameters_BaseFrameMixin baseFrameMixin = null;
            switch (type)
            {
                // Groups contribute scene and blend styles, and absolute placement only when they
                // have a layout mixin.
                case "GROUP":
                    groupParam = node.nodeParameters_GroupNode;
                    hasGroupParam = groupParam != null;
                    if (hasGroupParam)
                    {
                        style.Add(GetSceneNodeMixin(groupParam.sceneNodeMixin));
                        style.Add(GetBlendMixin(groupParam.blendMixin));
                        if(groupParam.layoutMixin != null)
                        {
                            style.Add("position:absolute;");
                            style.Add(GetLayoutMixinAbsolute(groupParam.layoutMixin));
                        }
                    }
                    break;
                // Frames and instances read the base frame mixin from their own parameter objects;
                // if that is missing, no style comes from this branch.
                case "FRAME":
                case "INSTANCE":
                    baseFrameMixin = null;
                    if (node.type == "FRAME" && node.nodeParameters_FrameNode != null)
                    {
                        baseFrameMixin = node.nodeParameters_FrameNode.defaultFrameMixin?.baseFrameMixin;
                    }
                    else if (node.type == "INSTANCE" && node.nodeParameters_InstanceNode != null)
                    {
                        baseFrameMixin = node.nodeParameters_InstanceNode.defaultFrameMixin?.baseFrameMixin;
                    }
                    if (baseFrameMixin != null)
                    {
                        style.Add(GetSceneNodeMixin(baseFrameMixin.sceneNodeMixin));
                        if (baseFrameMixin.layoutMixin != null)
                        {
                            // "position:absolute;" is emitted only together with layout values, so
                            // nodes without layout stay in normal flow.
                            style.Add("position:absolute;");
                            style.Add(GetLayoutMixinAbsolute(baseFrameMixin.layoutMixin));
                        }

                        if (baseFrameMixin.geometryMixin != null)
                        {
                            style.Add(GetGeometryMixinJoined(baseFrameMixin.geometryMixin, options));
                        }
                        style.Add(GetBlendMixin(baseFrameMixin.blendMixin));
                        style.Add(GetCornerMixin(baseFrameMixin.cornerMixin));
                        style.Add(GetRectangleCornerMixin(baseFrameMixin.rectangleCornerMixin));
                    }
                    break;
                // Every other type uses only its default shape mixin with the transparent-fill
                // options.
                default:
                    var nodeParam = node.nodeParameters_VisualNode;
                    if (nodeParam != null)
                    {
                        style.Add(GetDefaultShapeMixin(nodeParam.defaultShapeMixin, options));
                    }
                    break;
            }
            // The PNG name is derived from the node id and passed through FigmaIdToFileName; the
            // extension-less result is both the asset key and the connector name.
            var assetName = node.id + ".png";
            var processAssetName = FigmaToUnityUiToolKitUtility.FigmaIdToFileName(assetName);
            var assetPath = FindRelativeImagesPath(dataHub.ImportJsonPath);
            var imagePath = NormalizePathSeparators(Path.Combine(assetPath, processAssetName));
            var imageName = Path.GetFileNameWithoutExtension(processAssetName);
            
            // A missing or unloadable file only logs a warning; the style still points at the
            // expected path and no connector is added.
            if (File.Exists(imagePath))
            {
                // Load asset and report proper paths
                var spriteAsset = AssetDatabase.LoadAssetAtPath<UnityEngine.Object>(imagePath);
                if (spriteAsset != null)
                {
                    // Without a localization image table the sprite goes to Addressables in the
                    // configured group; with one, it becomes an entry in that asset table,
                    // labelled with the table name.
                    if (string.IsNullOrEmpty(dataHub.LocalizationImageTableName))
                    {
                        AddressablesUtility.AddAssetToAddressables(imagePath, dataHub.AddressablesGroupName, imageName, dataHub.AddressablesGroupName);
                        var addressAsset = new DataConnector_AddressableAsset(imageName, dataHub.AddressablesGroupName, imageName);
                        dataHub.DataHub.AddConnector(addressAsset);
                    }
                    else
                    {
                        // The entry key is the image name, matching the key of the collection
                        // connector added just after.
                        LocalizationUtility.AddOrUpdateAssetTableEntry(dataHub.LocalizationImageTableName, imageName, spriteAsset, true, null, null);
                        var assetGuid = AssetDatabase.AssetPathToGUID(imagePath);
                        AddressablesUtility.AddLabelToAsset(assetGuid, dataHub.LocalizationImageTableName);
                        var collectionKeyAsset = new DataConnector_CollectionKey(imageName, dataHub.LocalizationImageTableName, imageName);
                        dataHub.DataHub.AddConnector(collectionKeyAsset);
                    }
                }
                else
                {
                    UnityEngine.Debug.LogWarning($"[JsonParser] Could not load asset at path: {imagePath}");
                }
            }
            else
            {
                UnityEngine.Debug.LogWarning($"[JsonParser] Asset file not found: {imagePath}");
            }

            // Calculate relative path from ExportPath to Images folder, then append filename
            var relativePathFromExport = Path.GetRelativePath(dataHub.ExportPath, assetPath);
            // E.g. ExportPath "Assets/UI" and images folder "Assets/Images" give "../Images"
            // followed by the file name, with separators normalized.
            var finalImagePath = NormalizePathSeparators(Path.Combine(relativePathFromExport, processAssetName));
            
            // Every declaration ends in ';', so they are joined without a separator.
            style.Add($"background-image:url(\"{finalImagePath}\");");
            // This tag splits at N into prefix "ui-f" and name ImageFrame, which
            // BuildUxmlElementWithDataAttributes places in the fig namespace; DataConnector
            // becomes the data-connector attribute.
            return new UxmlProcessResult
            {
                TagName = "ui-fNImageFrame",
                Style = string.Join("", style.Where(s => !string.IsNullOrEmpty(s))),
                DataConnector = imageName
            };
        }
    }
}
