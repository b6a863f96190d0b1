/*
 * Turns parsed Figma layer nodes into UXML output pieces. Each produceUxml method reads the node's
 * type-specific parameter block, joins the style fragments returned by the mixin helpers into one
 * inline style string, and returns a UxmlProcessResult with a tag name. The image path also
 * registers the exported PNG with either an Addressables group or a Localization asset table, and
 * records a data connector on the shared DataHubParams hub. ConvertVisualElementsToClasses later
 * rewrites elements that carry a data-visual-element attribute into class attributes and returns
 * the matching stylesheet text.
 */
using System.Collections.Generic;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using System.Xml.Linq;
using UnityEngine;
using UnityEditor;
using System.Text.RegularExpressions;
using Debug = UnityEngine.Debug;
using UnityEngine.Localization;
using UnityEditor.Localization;
using FigmaToUnityUiToolKit.Editor.Internal.Asset;
using FigmaToUnityUiToolKit.Internal;

namespace FigmaToUnityUiToolKit.Editor.Internal.Parser
{
    internal static partial class JsonParser
    {

        /// <summary>
        /// 数値を指定桁数で丸めて文字列化します。しきい値以下なら 0 を返します。
        /// </summary>
        public static string GetNumText(double value, double threshold = 0.001, int decimalPlaces = 3)
        {
            // The format string is built from the shared constant and the requested decimal count.
            // Invariant culture keeps the decimal separator a dot whatever the editor's locale is.
            var format = string.Format(Constants.NUMBER_FORMAT_OPTION, decimalPlaces);
            // The comparison is strict, so a value exactly equal to the threshold is formatted as
            // itself. With the defaults, -0.0004 takes the zero branch and prints the integer 0
            // through the same format string.
            bool isZero = Math.Abs(value) < threshold;

            return isZero
                ? 0.ToString(format, CultureInfo.InvariantCulture)
                : value.ToString(format, CultureInfo.InvariantCulture);
        }

        // CSS テキストから指定プロパティの px 値を正規表現で取得
        private static float? ExtractCssValue(string cssText, string propertyName)
        {
            // 正規表現: プロパティ名{任意の空白}:{任意の空白}[数字(整数 | 浮動小数)]px
            var match = Regex.Match(cssText, $"{Context.regexProperty}{propertyName}\\s*:\\s*([\\d\\.]+)px");
            // The captured group only allows digits and dots, so negative values never match. A
            // match such as "1.2.3" satisfies the character class but fails TryParse, and the
            // method returns null.
            if (match.Success && float.TryParse(match.Groups[1].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out float value))
            {
                return value;
            }
            // Null covers three cases: the property is absent, it is written in a unit other than
            // px, or its number could not be parsed. Only the first match in the text is
            // considered.
            return null;
        }

        /// <summary>
        /// Does nothing unless a CallbackCustomProp is registered. Otherwise it runs
        /// BuildCustomProp once per root, and every call shares the same nodeMap and dataHub.
        /// </summary>
        private static void ExecuteCallbackCustomProp(List<LayerObject> rootNodes, Dictionary<string, LayerObject> nodeMap, DataHubParams dataHub)
        {
            if (CallbackCustomProp is null) return;
            foreach (var root in rootNodes)
                BuildCustomProp(root, nodeMap, dataHub);
        }

        /// <summary>
        /// Has the same body as ExecuteCallbackCustomProp. It also skips all work when no callback
        /// is registered.
        /// </summary>
        private static void ExecuteCallbackCustomPropForRoots(List<LayerObject> rootNodes, Dictionary<string, LayerObject> nodeMap, DataHubParams dataHub)
        {
            if (CallbackCustomProp is null) return;
            foreach (var root in rootNodes)
                BuildCustomProp(root, nodeMap, dataHub);
        }


        /// <summary>
        /// Chooses the nodes that layout runs on. Nodes marked as root or section hierarchy are
        /// preferred. Only when none exist does it fall back to a filtered list of every flattened
        /// layer.
        /// </summary>
        private static List<LayerObject> CollectLayoutTargets(SceneData sceneData)
        {
            var targets = sceneData.flattenLayers.Where(n => n.hierarchyType == Constants.PARSE_HIERARCHY_ROOT || n.hierarchyType == Constants.PARSE_HIERARCHY_SECTION)
                         .ToList();
            // Any root or section node wins outright, and the fallback filter is never applied.
            if (targets.Count > 0) return targets;

            // The fallback keeps every non-group node whose type appears in none of the
            // PARSE_FILTER_OUT_DATA_NODE entries.
            var nodes = sceneData.flattenLayers.Where(n => n.type != Constants.TYPE_GROUP && Constants.PARSE_FILTER_OUT_DATA_NODE.All(p => !p.Contains(n.type)))
                         .ToList();


            // Targets is empty at this point, so it becomes exactly the fallback list. If nothing
            // passes the filter, the method returns an empty list.
            if (nodes.Any()) targets.AddRange(nodes);

            return targets;
        }


        /// 全ての要素をStyle指定版
        /// <summary>
        /// Visual Element方式で生成する要素をstyle=""を利用した方式に変更する
        /// </summary>
        private static UxmlProcessResult produceUxmlGroup(LayerObject node)
        {
            List<string> stylePart;
            UxmlProcessResult result;

            // GroupNodeのスタイル定義を追加(GroupType Only)
            var groupNode = node.nodeParameters_GroupNode;
            // Without group parameters the result carries only the group tag and leaves Style
            // unset.
            if (groupNode is null)
            {
                result = new UxmlProcessResult
                {
                    TagName = Constants.UXML_GROUP
                };
                return result;
            }

            stylePart = new List<string>() {
                JsonParser.GetSceneNodeMixin(groupNode.sceneNodeMixin),
                JsonParser.GetBlendMixin(groupNode.blendMixin)
             };
            // Absolute positioning is emitted only when layout data exists, and the absolute
            // marker is placed before the layout values.
            if (groupNode.layoutMixin is not null)
            {
                stylePart.Add(Constants.STYLE_ABSOLUTE);
                stylePart.Add(JsonParser.GetLayoutMixinAbsolute(groupNode.layoutMixin));
            }

            // Null or empty fragments are dropped and the rest are joined with no separator, so
            // each fragment must carry its own terminator.
            result = new UxmlProcessResult
            {
                TagName = Constants.UXML_GROUP,
                Style = string.Join("", stylePart.Where(x => !string.IsNullOrEmpty(x)))
            };

            return result;
        }

        /// <summary>
        /// Builds an image element. Its style comes from whichever parameter block matches the node
        /// type, and a background-image URL is always appended. The PNG named after the node id is
        /// registered for runtime loading when the asset can be found.
        /// </summary>
        private static UxmlProcessResult produceUxmlImage(LayerObject node, DataHubParams dataHub)
        {
            // スタイルの設定
            List<string> stylePart = new List<string>();
            // These options are passed to the geometry and shape helpers below: they ask for the
            // transparent variant and no border.
            StyleGenerationOptions styleOptions = new StyleGenerationOptions() { NeedsTransparent = true, NeedsBorder = false };

            LayerNode_GroupNode groupNode = null;
            bool needsDefaultFrameMixin = false;
            var type = node.type;
            // Groups, frames and instances, and every other type each read a different parameter
            // block. A missing block adds no style, leaving only the background image.
            switch (type)
            {
                case Constants.TYPE_GROUP:
                    // スタイルの設定
                    groupNode = node.nodeParameters_GroupNode;
                    if (groupNode != null)
                    {
                        stylePart.Add(JsonParser.GetSceneNodeMixin(groupNode.sceneNodeMixin));
                        stylePart.Add(JsonParser.GetBlendMixin(groupNode.blendMixin));

                        needsDefaultFrameMixin = groupNode.layoutMixin != null;
                        if (needsDefaultFrameMixin)
                        {
                            stylePart.Add(Constants.STYLE_ABSOLUTE);
                            stylePart.Add(JsonParser.GetLayoutMixinAbsolute(groupNode.layoutMixin));
                        }
                    }
                    break;
                case Constants.TYPE_FRAME:
                case Constants.TYPE_INSTANCE:
                    // Frame and instance share this case, and the type check decides which
                    // parameter block supplies the base frame mixin.
                    LayerParameters_BaseFrameMixin baseFrameMixin = null;
                    if (node.type == Constants.TYPE_FRAME && node.nodeParameters_FrameNode is not null)
                    {
                        baseFrameMixin = node.nodeParameters_FrameNode.defaultFrameMixin?.baseFrameMixin;
                    }
                    else if (node.type == Constants.TYPE_INSTANCE && node.nodeParameters_InstanceNode is not null)
                    {
                        baseFrameMixin = node.nodeParameters_InstanceNode.defaultFrameMixin?.baseFrameMixin;
                    }

                    if (baseFrameMixin is not null)
                    {
                        // スタイルの設定
                        stylePart.Add(JsonParser.GetSceneNodeMixin(baseFrameMixin.sceneNodeMixin));
                        if (baseFrameMixin.layoutMixin is not null)
                        {
                            stylePart.Add(Constants.STYLE_ABSOLUTE);
                            stylePart.Add(JsonParser.GetLayoutMixinAbsolute(baseFrameMixin.layoutMixin));
                        }
                        if (baseFrameMixin.geometryMixin is not null)
                        {
                            stylePart.Add(JsonParser.GetGeometryMixinJoined(baseFrameMixin.geometryMixin, styleOptions));
                        }
                        stylePart.Add(JsonParser.GetBlendMixin(baseFrameMixin.blendMixin));
                        stylePart.Add(JsonParser.GetCornerMixin(baseFrameMixin.cornerMixin));
                        stylePart.Add(JsonParser.GetRectangleCornerMixin(baseFrameMixin.rectangleCornerMixin));
                    }
                    break;
                // Any other type, such as a shape, takes its style from the visual node's default
                // shape mixin.
                default:
                    var visualNode = node.nodeParameters_VisualNode;
                    if (visualNode != null)
                    {
                        stylePart.Add(JsonParser.GetDefaultShapeMixin(visualNode.defaultShapeMixin, styleOptions));
                    }
                    break;
            }


            // The node id plus ".png" is mapped to a file name. Its extension-less form,
            // fileRefName, serves as the Addressables address, the localization key and the
            // connector key.
            string figId = node.id + ".png";
            string fileName = FigmaToUnityUiToolKitUtility.FigmaIdToFileName(figId);
            var relativeDir = JsonParser.FindRelativeImagesPath(dataHub.ImportJsonPath);
            var imagePath = JsonParser.NormalizePathSeparators(Path.Combine(relativeDir, fileName));
            var fileRefName = Path.GetFileNameWithoutExtension(fileName);
            // File.Exists is given a relative path, so it resolves against the process's current
            // directory.
            if (File.Exists(imagePath))
            {
                var image = AssetDatabase.LoadAssetAtPath<UnityEngine.Object>(imagePath);
                if (image != null)
                {
                    // addressablesにグループ追加する
                    if (string.IsNullOrEmpty(dataHub.LocalizationImageTableName))
                    {
                        // アセットを Addressables グループに登録
                        AddressablesUtility.AddAssetToAddressables(imagePath, dataHub.AddressablesGroupName, fileRefName,dataHub.AddressablesGroupName);
                        // The connector records the address and group so the image can be looked
                        // up by fileRefName.
                        var dataConnectorAddressableAsset = new DataConnector_AddressableAsset(fileRefName,
                            dataHub.AddressablesGroupName,
                            fileRefName
                            );
                        dataHub.DataHub.AddConnector(dataConnectorAddressableAsset);
                    }
                    else
                    {
                        // Localization 用テーブルにキー登録
                        LocalizationUtility.AddOrUpdateAssetTableEntry(
                            dataHub.LocalizationImageTableName,
                            key: fileRefName,
                            assetObject: image
                        );
                        // The asset is labelled with the localization table name as well, using
                        // the GUID resolved from its path.
                        var guidImage = AssetDatabase.AssetPathToGUID(imagePath);
                        AddressablesUtility.AddLabelToAsset(guidImage, dataHub.LocalizationImageTableName);
                        // The connector pairs the key with the table name instead of an
                        // Addressables group.
                        var dataConnectorAssetKeyCollection = new DataConnector_CollectionKey(fileRefName,
                            dataHub.LocalizationImageTableName,
                            fileRefName
                            );
                        dataHub.DataHub.AddConnector(dataConnectorAssetKeyCollection);
                    }
                }
                else
                {
                    // Reached when the file exists on disk but the AssetDatabase returned nothing
                    // for that path, so no registration or connector is made.
                    Debug.LogWarning($"[UIToolkit Gen] Image not found in Asset DB: {imagePath}");
                }
            }
            else
            {
                // Reached when the file itself is missing. The message is the same as for a failed
                // AssetDatabase load.
                Debug.LogWarning($"[UIToolkit Gen] Image not found in Asset DB: {imagePath}");
            }

            // The background URL is written relative to ExportPath, whereas imagePath above is
            // relative to the import JSON, so the stylesheet resolves the image from where the
            // markup is exported; it is emitted even when the asset was not found.
            var relativeImagePath = JsonParser.NormalizePathSeparators(Path.Combine(Path.GetRelativePath(dataHub.ExportPath, relativeDir), fileName));
            // The URL is placed inside double quotes and follows the background-image property
            // prefix.
            stylePart.Add($"{Constants.STYLE_BACKGROUND_IMAGE}url(\"{relativeImagePath}\");");

            // DataConnector is set to fileRefName even when neither registration branch ran.
            var result = new UxmlProcessResult
            {
                TagName = Constants.UXML_IMAGE,
                Style = string.Join("", stylePart.Where(x => !string.IsNullOrEmpty(x))),
                DataConnector = fileRefName
            };

            return result;
        }

        private static UxmlProcessResult produceUxmlInstance(LayerObject node)
        {
            var instanceNode = node.nodeParameters_InstanceNode;
            // With no instance parameters the container tag is returned without a style.
            if (instanceNode == null)
            {
                var result = new UxmlProcessResult
                {
                    TagName = Constants.UXML_TEMPLATECONTAINER
                };
                return result;
            }

            // nodeParameters_InstanceNode のスタイルを設定
            var style = GetDefaultFrameMixin(instanceNode.defaultFrameMixin);

            return new UxmlProcessResult
            {
                TagName = Constants.UXML_TEMPLATECONTAINER,
                Style = style
            };
        }

        private static string GetConstraintsMixin(LayerParameters_ConstraintMixin obj)
        {
            var value = "";
            return value;
        }

        // XMLを検索してタグを抽出し、class 付きの要素に置き換える
        /// <summary>
        /// <figma:VisualElement data-visual-element="..."> ブロックを
        /// class="…" 付きの <ui:VisualElement> タグ列に変換します。
        /// </summary>
        /// <param name="doc">置換対象の XDocument</param>
        /// <param name="figElementsNs">Figma 要素名前空間</param>
        /// <param name="uiNs">UXML 名前空間</param>
        /// <returns>生成したスタイル情報を改行区切りで連結した文字列</returns>
        static string ConvertVisualElementsToClasses(
            XDocument doc,
            XNamespace figElementsNs,
            XNamespace uiNs)
        {
            // ブロック内で動的に生成されるスタイルを追記
            var blockStyleSheet = new StringBuilder();

            // JSONキー → クラス名のマップ & 使用済みクラス名管理
            var jsonKeyToClassMap = new Dictionary<string, string>();
            // Two lookups keep class names consistent. The map makes identical attribute values
            // share one class and one CSS rule. The set keeps distinct values from ever reusing a
            // class name.
            var usedClasses = new HashSet<string>();

            // 対象となる開始タグを抽出
            var elementsToProcess = ExtractVisualElementBlocks(
                doc,
                new List<XNamespace> { figElementsNs, uiNs });

            // The candidates come from ExtractVisualElementBlocks, which searches both the Figma
            // and UXML namespaces.
            foreach (var fElement in elementsToProcess)
            {
                // data-visual-element 属性を取得
                var jsonAttr = fElement.Attribute("data-visual-element");
                var jsonValue = jsonAttr?.Value;
                // Elements with a missing or empty attribute are skipped and keep their attribute
                // and classes unchanged.
                if (string.IsNullOrEmpty(jsonValue)) continue;

                // -------- クラス名生成 --------
                string classToUse;
                // Example: two elements with the same value share one class. Two different values
                // of data-type Frame would get baseClass and then baseClass_1, and a third would
                // get baseClass_2.
                if (!jsonKeyToClassMap.TryGetValue(jsonValue, out classToUse))
                {
                    // "Element" is used when data-type is absent, and the result is passed through
                    // SanitizeClassName before any suffix is added.
                    var nodeType = fElement.Attribute("data-type")?.Value ?? "Element";
                    var baseClass = SanitizeClassName("element-" + nodeType);

                    // 重複を避けるためサフィックスを付与
                    classToUse = baseClass;
                    var dupIdx = 1;
                    while (usedClasses.Contains(classToUse))
                        classToUse = $"{baseClass}_{dupIdx++}";

                    usedClasses.Add(classToUse);
                    jsonKeyToClassMap.Add(jsonValue, classToUse);

                    // CSS断片を生成
                    var extraStyles = jsonValue
                                      .Split(new[] { '\u0012' }, StringSplitOptions.RemoveEmptyEntries)
                                      .Select(t => t.Trim())
                                      .Where(t => !string.IsNullOrEmpty(t));

                    blockStyleSheet.AppendLine($".{classToUse} {{");
                    // A rule block is still written when the value holds no declarations, so the
                    // class always exists in the stylesheet.
                    if (extraStyles.Any())
                    {
                        foreach (var kv in extraStyles)
                            blockStyleSheet.AppendLine($"    {kv};");
                    }
                    blockStyleSheet.AppendLine("}");
                }

                // -------- data-visual-element を削除 --------
                jsonAttr.Remove();

                // -------- class 属性付与 --------
                var classAttr = fElement.Attribute("class");
                // A new class attribute is created when none exists. Otherwise the class is
                // appended only if it is not already one of the space-separated tokens.
                if (classAttr is null)
                {
                    fElement.Add(new XAttribute("class", classToUse));
                }
                else
                {
                    // 既存クラスに無ければ追記
                    var existing = classAttr.Value.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                    if (!existing.Contains(classToUse))
                        classAttr.Value += " " + classToUse;
                }
            }

            // Rules appear in the order each distinct value was first met, one block per class.
            return blockStyleSheet.ToString();
        }
    }
}
