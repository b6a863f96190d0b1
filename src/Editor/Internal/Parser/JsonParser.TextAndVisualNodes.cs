/*
 * Turns parsed layer nodes into UXML element results, meaning a tag name, an inline style string,
 * a data connector key and optional text, and registers each node's image or text and font assets
 * with Addressables or Localization tables. ProcessVisualNode and ProcessTextNode are the entry
 * points per node type; both collect style fragments from the mixin helpers, drop empty fragments,
 * and join the rest with spaces. Both also add a connector to dataHub.DataHub, keyed by a name
 * derived from the node id, so the element can later be bound to its asset. ParseJsonElement
 * separately filters an existing UXML document by a three-character prefix of each element's name
 * attribute.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using FigmaToUnityUiToolKit.Editor.Internal.Asset;
using FigmaToUnityUiToolKit.Internal;
using UnityEditor;
using UnityEngine;

namespace FigmaToUnityUiToolKit.Editor.Internal.Parser
{
    internal static partial class JsonParser
    {
        // ---------------------------------------------------
        // 이제 UxmlDoc(XDocument) -> UxmlDoc(XDocument)
        // no xmlns prefix
        // ---------------------------------------------------
        public static List<XElement> ParseJsonElement(XDocument uxmlDoc, List<XNamespace> targetNamespaces)
        {
            // Each name attribute is trimmed, lowercased, stripped of underscores, has '>' turned
            // into '_', and is cut to its first three characters before the membership test; for
            // example " Btn_Ok" becomes "btnok" and then "btn". Elements with no name attribute
            // are compared as an empty string.
            try
            {
                return uxmlDoc.Descendants()
                    .Where(el =>
                        targetNamespaces.Contains(el.Attribute("name")?.Value
                            .Trim().ToLower()
                            .Replace("_", "").Replace(">", "_").Substring(0, 3) ?? string.Empty))
                    .ToList();
            }
            catch (XmlException e)
            {
                // XmlException is caught before the general handler so XML errors get their own
                // message; both are rethrown as JsonParser_Exception with the original kept as the
                // inner exception.
                throw new JsonParser_Exception("Error parsing XML with no-prefix namespaces: " + e.Message, e);
            }
            catch (Exception e)
            {
                // A name shorter than three characters after normalising makes Substring throw,
                // and that surfaces here as a conversion error.
                throw new JsonParser_Exception("Error converting UXML to Node: " + e.Message, e);
            }
        }


        // ---------------------------------------------------
        // "3px", etc. 처리
        // ---------------------------------------------------
        private static string GetRectangleCornerMixin(LayerParameters_RectangleCornerMixin obj)
        {
            // Returns USS text for corner radii, and an empty string when there is nothing to
            // emit.
            var style = string.Empty;

            if (obj == null)
            {
                return style;
            }

            // The shorthand is used only when all four radii are equal and set; for example 4, 4,
            // 4, 4 gives "border-radius: 4px;". When all four are null they compare equal, but
            // HasValue fails, so the else branch runs and adds nothing.
            if (obj.topLeftRadius == obj.topRightRadius && obj.topLeftRadius == obj.bottomLeftRadius &&
                obj.topLeftRadius == obj.bottomRightRadius && obj.topLeftRadius.HasValue)
            {
                style =
                    $"border-radius: {FormatDoubleToCssPx(obj.topLeftRadius.Value)}px;";
            }
            else
            {
                // Mixed radii emit one longhand property per corner that has a value, and skip
                // unset corners. For example, top-left 2 and bottom-right 8 give two properties
                // joined with no separator.
                var borderRadiusStyleList = new List<string>();
                if (obj.topLeftRadius.HasValue)
                {
                    borderRadiusStyleList.Add(
                        $"border-top-left-radius: {FormatDoubleToCssPx(obj.topLeftRadius.Value)}px;");
                }

                if (obj.topRightRadius.HasValue)
                {
                    borderRadiusStyleList.Add(
                        $"border-top-right-radius: {FormatDoubleToCssPx(obj.topRightRadius.Value)}px;");
                }

                if (obj.bottomLeftRadius.HasValue)
                {
                    borderRadiusStyleList.Add(
                        $"border-bottom-left-radius: {FormatDoubleToCssPx(obj.bottomLeftRadius.Value)}px;");
                }

                if (obj.bottomRightRadius.HasValue)
                {
                    borderRadiusStyleList.Add(
                        $"border-bottom-right-radius: {FormatDoubleToCssPx(obj.bottomRightRadius.Value)}px;");
                }

                style = string.Join(string.Empty, borderRadiusStyleList);
            }

            return style;
        }

        /// <summary>
        /// Builds a -unity-text-align keyword from the vertical part and then the horizontal part;
        /// for example ("CENTER", "BOTTOM") gives "lower-center".
        /// </summary>
        private static string MapTextAlign(string h, string v)
        {
            // https://help.figma.com/hc/en-us/articles/360039956914-Adjust-text-properties

            var horizontal = string.Empty;

            switch (h)
            {
                case "LEFT":
                    horizontal = "left";
                    break;
                case "CENTER":
                    horizontal = "center";
                    break;
                // Any horizontal value other than LEFT or CENTER, null included, falls through to
                // right.
                default:
                    horizontal = "right";
                    break;
            }

            var vertical = string.Empty;

            switch (v)
            {
                case "TOP":
                    vertical = "upper";
                    break;
                case "CENTER":
                    vertical = "middle";
                    break;
                // Likewise, anything other than TOP or CENTER becomes lower.
                default:
                    vertical = "lower";
                    break;
            }

            return $"{vertical}-{horizontal}";
        }

        // layoutMixin -> position, top, left, width, height, rotation (with transform-origin)
        private static string GetLayoutMixinAbsolute(LayerParameters_LayoutMixin obj)
        {
            var rtn = string.Empty;

            // A null mixin yields an empty string, which callers drop when they filter out empty
            // fragments.
            if (obj == null) return rtn;
            {
                var styles = new List<string>();

                if (obj.dimensionAndPositionMixin != null)
                {
                    styles.Add(GetDimensionAndPositionMixin(obj.dimensionAndPositionMixin));
                }

                if (obj.rotation.HasValue)
                {
                    // The source rotation is negated before it is written, so 90 becomes "rotate:
                    // -90.000deg;". The invariant culture keeps the decimal point a dot whatever
                    // the editor locale is.
                    var rotation = -obj.rotation.Value;
                    styles.Add($"rotate: {rotation.ToString("F3", CultureInfo.InvariantCulture)}deg;");
                }

                rtn = string.Join(" ", styles.Where(s => !string.IsNullOrEmpty(s)));
            }

            return rtn;
        }

        // ----------------------
        // LayerNode 타입별 처리
        // ----------------------

        // TYPE = GROUP, FRAME, INSTANCE, 그 외 도형
        private static UxmlProcessResult ProcessVisualNode(LayerObject node, DataHubParams dataHub)
        {
            // Fragments can be empty strings from helpers that have nothing to emit; they are
            // filtered out when the final style is joined.
            var styles = new List<string>();
            // The options ask the geometry and shape helpers for transparency and no border; the
            // same instance is shared by the FRAME/INSTANCE and default branches.
            var styleOptions = new StyleGenerationOptions() { NeedsTransparent = true, NeedsBorder = false };

            switch (node.type)
            {
                // TYPE = GROUP
                case "GROUP":
                {
                    var groupNode = node.nodeParameters_GroupNode;

                    if (groupNode != null)
                    {
                        styles.Add(GetSceneNodeMixin(groupNode.sceneNodeMixin));
                        styles.Add(GetBlendMixin(groupNode.blendMixin));

                        if (groupNode.layoutMixin != null)
                        {
                            // Groups are placed absolutely, but only when layout data exists;
                            // without it the group gets no position or size.
                            styles.Add("position: absolute;");
                            styles.Add(GetLayoutMixinAbsolute(groupNode.layoutMixin));
                        }
                    }

                    break;
                }

                // TYPE = FRAME or INSTANCE
                case "FRAME":
                case "INSTANCE":
                {
                    LayerParameters_BaseFrameMixin baseFrameMixin = null;

                    // Each branch requires the node type and its matching parameter object to
                    // agree. For example, a FRAME node with only instance parameters leaves
                    // baseFrameMixin null and adds no frame styles.
                    if (node.type == "FRAME" && node.nodeParameters_FrameNode != null)
                    {
                        // FrameNode
                        baseFrameMixin = node.nodeParameters_FrameNode.defaultFrameMixin?.baseFrameMixin;
                    }
                    else if (node.type == "INSTANCE" && node.nodeParameters_InstanceNode != null)
                    {
                        // InstanceNode
                        baseFrameMixin = node.nodeParameters_InstanceNode.defaultFrameMixin?.baseFrameMixin;
                    }

                    if (baseFrameMixin != null)
                    {
                        styles.Add(GetSceneNodeMixin(baseFrameMixin.sceneNodeMixin));

                        if (baseFrameMixin.layoutMixin != null)
                        {
                            // Frames clip their children; as with groups, this is tied to having
                            // layout data.
                            styles.Add("overflow: hidden;");
                            styles.Add(GetLayoutMixinAbsolute(baseFrameMixin.layoutMixin));
                        }

                        if (baseFrameMixin.geometryMixin != null)
                        {
                            styles.Add(GetGeometryMixinJoined(baseFrameMixin.geometryMixin, styleOptions));
                        }

                        styles.Add(GetBlendMixin(baseFrameMixin.blendMixin));
                        styles.Add(GetCornerMixin(baseFrameMixin.cornerMixin));
                        styles.Add(GetRectangleCornerMixin(baseFrameMixin.rectangleCornerMixin));
                    }

                    break;
                }

                default:
                {
                    // Every other type, such as shapes and vectors, is styled only through its
                    // default shape mixin.
                    LayerNode_VisualNode visualNode = node.nodeParameters_VisualNode;

                    if (visualNode != null)
                    {
                        styles.Add(GetDefaultShapeMixin(visualNode.defaultShapeMixin, styleOptions));
                    }

                    break;
                }
            }

            // -----------------------------------------------------------
            // node id 기반 이미지 파일을 Addressables / Localization 에 등록
            // -----------------------------------------------------------
            var imageFileName = FigmaToUnityUiToolKitUtility.FigmaIdToFileName(node.id + ".png");
            // Image lookup runs for every node type, not only for shapes. The file name is derived
            // from the node id, so one node maps to one image file.
            var imagesPath = FindRelativeImagesPath(dataHub.ImportJsonPath);
            var imageAssetPath = NormalizePathSeparators(Path.Combine(imagesPath, imageFileName));
            var assetName = Path.GetFileNameWithoutExtension(imageFileName);

            // A missing or unloadable file only logs a warning. The background-image style and the
            // connector key below are still emitted.
            if (File.Exists(imageAssetPath))
            {
                var imageAsset = AssetDatabase.LoadAssetAtPath<UnityEngine.Object>(imageAssetPath);
                if (imageAsset != null)
                {
                    // With no image table configured, the image goes into the Addressables group
                    // under its asset name. Otherwise it becomes an entry in the localized asset
                    // table, and the asset is labelled with the table name.
                    if (string.IsNullOrEmpty(dataHub.LocalizationImageTableName))
                    {
                        AddressablesUtility.AddAssetToAddressables(imageAssetPath, dataHub.AddressablesGroupName, assetName, dataHub.AddressablesGroupName);
                        var addressableConnector = new DataConnector_AddressableAsset(assetName, dataHub.AddressablesGroupName, assetName);
                        dataHub.DataHub.AddConnector(addressableConnector);
                    }
                    else
                    {
                        LocalizationUtility.AddOrUpdateAssetTableEntry(dataHub.LocalizationImageTableName, assetName, imageAsset, true, null, null);
                        var imageGuid = AssetDatabase.AssetPathToGUID(imageAssetPath);
                        AddressablesUtility.AddLabelToAsset(imageGuid, dataHub.LocalizationImageTableName);
                        var collectionConnector = new DataConnector_CollectionKey(assetName, dataHub.LocalizationImageTableName, assetName);
                        dataHub.DataHub.AddConnector(collectionConnector);
                    }
                }
                else
                {
                    Debug.LogWarning("Failed to load image asset: " + imageAssetPath);
                }
            }
            else
            {
                Debug.LogWarning("Image file not found: " + imageAssetPath);
            }

            var relativeImagePath = NormalizePathSeparators(Path.Combine(Path.GetRelativePath(dataHub.ExportPath, imagesPath), imageFileName));
            styles.Add($"background-image: url('{relativeImagePath}');");

            return new UxmlProcessResult()
            {
                TagName = "VisualElement",
                Style = string.Join(" ", styles.Where(s => !string.IsNullOrEmpty(s))),
                DataConnector = assetName
            };
        }

        // nonResizableTextMixin -> (font-size style, characters, font family)
        private static (string, string, string) GetNonResizableTextMixin(LayerParameters_NonResizableTextMixin mixin)
        {
            // A null mixin yields three empty strings, so the caller gets no font size, no text
            // and no font search.
            if (mixin == null)
            {
                return (string.Empty, string.Empty, string.Empty);
            }

            var fontSizeStyle = string.Empty;

            if (mixin.fontSize.HasValue)
            {
                fontSizeStyle = $"font-size: {FormatDoubleToCssPx(mixin.fontSize.Value)}px;";
            }

            var characters = mixin.characters ?? string.Empty;
            // The third value is the font family name; the caller uses it as a search term for
            // font assets.
            var fontFamily = mixin.fontName?.family ?? string.Empty;

            return (fontSizeStyle, characters, fontFamily);
        }

        // TYPE = TEXT
        private static UxmlProcessResult ProcessTextNode(LayerObject node, DataHubParams dataHub)
        {
            // The Label tag is set up front so that a node without text parameters still produces
            // a Label, though with no style, no text and no table registration.
            var textNode = node.nodeParameters_TextNode;
            var rtnProcessResult = new UxmlProcessResult() { TagName = "Label" };
            if (textNode == null)
                return rtnProcessResult;

            (var textSpacingStyle, var content, var fontPath) = GetNonResizableTextMixin(textNode.nonResizableTextMixin);

            // Unlike visual nodes, text asks the shape helper for color output and marks the node
            // as text.
            var styleOptions = new StyleGenerationOptions() { NeedsColor = true, IsTextNode = true };

            var styles = new List<string>()
            {
                GetDefaultShapeMixin(textNode.defaultShapeMixin, styleOptions),
                GetConstraintMixin(textNode.constraintMixin),
                textSpacingStyle,
            };

            // text align
            if (textNode.textAlignHorizontal != null && textNode.textAlignVertical != null)
            {
                // Alignment is written only when both axes are present; a single axis alone is
                // ignored.
                styles.Add($"-unity-text-align: {MapTextAlign(textNode.textAlignHorizontal, textNode.textAlignVertical)};");
            }

            styles.Add("text-overflow: Overflow;");
            styles.Add("white-space: Normal;");
            styles.Add("overflow: visible;");

            // -----------------------------------------------------------
            // 폰트 경로를 AssetDatabase 로 찾아 약 경로를 style 에 추가
            // -----------------------------------------------------------
            UnityEngine.Font fontAsset = null;
            // The family name is passed as a free-text AssetDatabase search filtered to Font
            // assets, so it can match several fonts.
            if (!string.IsNullOrEmpty(fontPath))
            {
                // Figma에서 넘어온 폰트 이름(로컬명)을 AssetDatabase 전체에서 검색
                var guids = AssetDatabase.FindAssets($"t:Font {fontPath}");

                string foundAssetPath = null;
                // 결과 중 "Packages"가 포함되지 않은 항목을 첫 번째로 찾음
                foreach (var guid in guids)
                {
                    var path = AssetDatabase.GUIDToAssetPath(guid);
                    // The test is a substring check on the whole path, so any path containing
                    // "Packages" anywhere is skipped. The first remaining result in search order
                    // wins.
                    if (!path.Contains("Packages"))
                    {
                        foundAssetPath = path;
                        break;
                    }
                }

                // 최종적으로 에셋 경로를 찾았다면 로드
                if (!string.IsNullOrEmpty(foundAssetPath))
                {
                    var loadedFont = AssetDatabase.LoadAssetAtPath<UnityEngine.Font>(foundAssetPath);
                    if (loadedFont != null)
                    {
                        fontAsset = loadedFont;
                    }
                    else
                    {
                        // A path that was found but did not load as a Font leaves fontAsset null,
                        // so the default font below takes over.
                        Debug.LogWarning($"Font '{fontPath}' found, but path '{foundAssetPath}' is not a valid Font.");
                    }
                }
            }

            // fontPath가 없거나 찾지 못했다면, dataHub의 defaultFont 사용
            if (fontAsset == null)
            {
                // dataHub.DefaultFont may itself be null, in which case no font style is added.
                fontAsset = dataHub.DefaultFont;
            }

            // 최종 폰트가 있다면 USS에 font: url(...) 적용
            if (fontAsset != null)
            {
                // A font with no asset path, such as one not stored in the project, adds no font
                // style, but it is still passed to the asset table below.
                var originalFontPath = AssetDatabase.GetAssetPath(fontAsset);

                if (!string.IsNullOrEmpty(originalFontPath))
                {
                    // The GUID from the font's path is inserted into the url query next to a fixed
                    // fileID, and the font's name follows the url.
                    var fontGuid = AssetDatabase.AssetPathToGUID(originalFontPath);
                    // 실제 URL 형식에 맞추어 USS에 삽입
                    styles.Add($"font: url('{originalFontPath}?fileID=12800000&guid={fontGuid}') {fontAsset.name};");
                }
            }
            // -----------------------------------------------------------

            // 텍스트 / 폰트를 Localization 테이블에 등록
            var textFileName = FigmaToUnityUiToolKitUtility.FigmaIdToFileName(node.id + ".png");
            // The entry key comes from the node id through the same file-name scheme as images, so
            // text and image entries share one key form.
            var entryKey = Path.GetFileNameWithoutExtension(textFileName);

            // The text goes into the string table and the chosen font into the font asset table
            // under the same key. Both calls run even when the content is empty or fontAsset is
            // null.
            LocalizationUtility.AddOrUpdateStringTableEntry(dataHub.LocalizationStringTableName, entryKey, content, true, dataHub.LocalizationExportPath);
            LocalizationUtility.AddOrUpdateAssetTableEntry(dataHub.LocalizationFontTableName, entryKey, fontAsset, true, dataHub.LocalizationExportPath, dataHub.AddressablesGroupName);

            // The connector ties both tables to this element through entryKey, and the result's
            // DataConnector uses that same key.
            var textSetConnector = new DataConnector_TextSet(entryKey, dataHub.LocalizationStringTableName, entryKey, dataHub.LocalizationFontTableName, entryKey);
            dataHub.DataHub.AddConnector(textSetConnector);

            return new UxmlProcessResult()
            {
                TagName = "Label",
                Style = string.Join(" ", styles.Where(s => !string.IsNullOrEmpty(s))),
                DataConnector = entryKey,
                Text = content
            };
        }
    }
}
