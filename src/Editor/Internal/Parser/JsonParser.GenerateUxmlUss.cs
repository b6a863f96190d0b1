/*
 * Converts scene data made of flattened layers into a UXML document string and one combined USS
 * string for Unity's importer, and holds the helpers that turn layer mixins into CSS declaration
 * text. GenerateUnityUxmlUss builds an empty UXML document, indexes the layers by id, picks the
 * root layers, builds the element tree and then the custom property tree from them, and only then
 * pulls the styles out of the finished document. The mixin helpers return an empty string when
 * there is nothing to emit, so callers can drop blank results when joining. Other helpers read a
 * JSON file into SceneData, pick elements by attribute namespace, read numeric CSS properties, and
 * compose USS file paths.
 */
using System;
using System.Xml;
using System.Linq;
using System.IO;
using System.Text;
using System.Xml.Linq;
using FigmaToUnityUiToolKit.Internal;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using System.Numerics;
using Vector2 = System.Numerics.Vector2;
using System.Globalization;
using UnityEngine.Localization.Tables;
using UnityEngine.Localization;
using UnityEngine.UIElements;
using Object = UnityEngine.Object;
using MathF = System.MathF;
using System.CodeDom;

namespace FigmaToUnityUiToolKit.Editor.Internal.Parser
{
    /// <summary>
    /// 中間ファイル JSON シーンファイルのパーサ
    /// </summary>
    internal static partial class JsonParser
    {
        private static string MakeUssPath(string nodeName, string styleName)
        {
            // c is scratch for each lookup. For example, nodeName "NodeA" with styleName "StyleB"
            // gives "uss/b/node_a.uss", and names that match nothing give "uss/node.uss".
            string a, b, c;
            if (nodeName == "NodeA") c = "node_a.uss";
            else if (nodeName == "NodeB") c = "node_b.uss";
            else c = "node.uss";
            a = c;
            if (styleName == "StyleA") c = "uss/a";
            else if (styleName == "StyleB") c = "uss/b";
            else c = "uss";
            b = c;
            return b + "/" + a;
        }
        private static string GetMinimalBlendMixin(LayerParameters_MinimalBlendMixin obj)
        {
            // A null mixin or a missing opacity yields "" rather than a declaration. Invariant
            // culture keeps "." as the decimal separator whatever the machine's locale, and F1
            // keeps one decimal, so 0.456 becomes "opacity: 0.5;".
            if (obj == null || !obj.opacity.HasValue) return "";
            return $"opacity: {obj.opacity.Value.ToString("F1", CultureInfo.InvariantCulture)};";
        }
        private static string MakeVariantUssPath(string nodeName, string styleName)
        {
            // Follows the same mapping as MakeUssPath under "uss/variant". For example, "NodeB"
            // with an unknown style gives "uss/variant/variant_b.uss".
            string a, b, c;
            if (nodeName == "NodeA") c = "variant_a.uss";
            else if (nodeName == "NodeB") c = "variant_b.uss";
            else c = "variant.uss";
            a = c;
            if (styleName == "StyleA") c = "uss/variant/a";
            else if (styleName == "StyleB") c = "uss/variant/b";
            else c = "uss/variant";
            b = c;
            return b + "/" + a;
        }
        /// <summary>
        /// Every '7' character is replaced, so "a7b7c" becomes "a-b-c". A null path returns null.
        /// </summary>
        internal static string ReplacePathMarker(string path) => path?.Replace('7', '-');
        private static string GetMinimalBlendOpacity(LayerParameters_MinimalBlendMixin obj)
        {
            if (obj == null || !obj.opacity.HasValue) return "";

            return $"opacity: {obj.opacity.Value.ToString("F1", CultureInfo.InvariantCulture)};";
        }
        /// <summary>
        /// Unityインポーターに渡すUXML/USSデータを生成 (Value Tuple使用)
        /// </summary>
        public static (string UxmlContent, string UssContent) GenerateUnityUxmlUss(SceneData sceneData, DataHubParams dataHub)
        {
            // With no layers, two empty strings are returned and no document is built.
            if (sceneData.flattenLayers == null || !sceneData.flattenLayers.Any())
            {
                return ("", "");
            }

            var (uxmlDoc, rootVisualElement, figmaElementsNs, uiElementsNs) = CreateUxmlDocument(dataHub);
            // ToDictionary throws if two layers share an id, so layer ids must be unique.
            var nodeMap = sceneData.flattenLayers.ToDictionary(n => n.id);
            var rootNodes = FindRootNodes(sceneData);

            if (!rootNodes.Any())
            {
                return ("", "");
            }

            // This order matters. The style extraction reads the finished document, so any element
            // added after it would leave its styles out of the USS.
            BuildElementTree(rootNodes, nodeMap, rootVisualElement, uiElementsNs, figmaElementsNs, dataHub);
            BuildCustomPropTree(rootNodes, nodeMap, dataHub);
            string aggregatedUss = ExtractAndAggregateStyles(uxmlDoc, uiElementsNs, figmaElementsNs);

            return (
                uxmlDoc.ToString(SaveOptions.None),
                aggregatedUss
                );
        }
        /// <summary>
        /// Only group layers get a style. Any other layer becomes a bare ui:VisualElement.
        /// </summary>
        private static UxmlProcessResult GenerateUxmlFromNode(LayerObject node)
        {
            LayerNode_GroupNode group = node.nodeParameters_GroupNode;
            List<string> listStyles;
            if (group != null)
            {
                listStyles = new List<string>()
                {
                    GetSceneNodeMixin(group.sceneNodeMixin),
                    GetBlendMixin(group.blendMixin),
                };

                if (group.layoutMixin != null)
                {
                    listStyles.Add("");
                    listStyles.Add(GetLayoutMixinAbsolute(group.layoutMixin));
                }
                return new UxmlProcessResult()
                {
                    TagName = "ui:VisualElement",
                    Style = string.Join("", listStyles.Where(s => !string.IsNullOrWhiteSpace(s)))
                };
            }
            return new UxmlProcessResult()
            {
                TagName = "ui:VisualElement"
            };
        }
        /// <summary>
        /// CSSテキストから指定したプロパティの数値を取得
        /// </summary>
        private static float? ExtractCssProperty(string cssText, string propertyName)
        {
            // The number must be followed directly by ';'. So "width: 12.5;" gives 12.5, while
            // "width: 12px;" does not match and gives null. Only the first match is used.
            var match = System.Text.RegularExpressions.Regex.Match(cssText, $@"{Context.regexProperty}{propertyName}:\s*([-+]?[0-9]*\.?[0-9]+);");
            if (match.Success && float.TryParse(match.Groups[1].Value,
                System.Globalization.NumberStyles.AllowLeadingWhite | System.Globalization.NumberStyles.AllowLeadingSign | System.Globalization.NumberStyles.AllowTrailingSign | System.Globalization.NumberStyles.AllowParentheses | System.Globalization.NumberStyles.AllowDecimalPoint,
                System.Globalization.CultureInfo.InvariantCulture, out float value))
            {
                return value;
            }
            return null;
        }
        /// <summary>
        /// JSONファイルから<see cref="SceneData"/>を生成する
        /// </summary>
        public static SceneData ParseJsonFromFile(string filePath)
        {
            string json;
            // A missing file is reported as JsonParser_Exception with the path, before any read is
            // tried.
            if (!File.Exists(filePath))
            {
                throw new JsonParser_Exception("読み込もうとしたJSONファイルが存在しません。filePath=" + filePath);
            }
            json = File.ReadAllText(filePath, Encoding.UTF8);
            return ParseJson(json);
        }
        private static string GetLayoutMixin(LayerParameters_AutoLayoutMixin obj)
        {
            // A null, empty or "NONE" layout mode produces no declarations.
            if (obj == null || string.IsNullOrEmpty(obj.layoutMode) || obj.layoutMode == "NONE") return "";
            var styles = new List<string>();
            return string.Join("", styles);
        }
        /// <summary>
        /// ルートノードを取得
        /// </summary>
        private static List<LayerObject> FindRootNodes(SceneData sceneData)
        {
            // Layers at depth level 1 are the roots in the normal case.
            var rootNodes = sceneData.flattenLayers.Where(n => n.depthLevel == 1).ToList();

            // フォールバック：depthLevel == 1 のノードがない場合のみ、親が見つからないノードを使用
            if (rootNodes.Count == 0)
            {
                // In the fallback, a layer counts as a root if its parentID is null or refers to
                // an id that is not among the layers.
                var orphanNodes = sceneData.flattenLayers.Where(n => n.parentID == null || !sceneData.flattenLayers.Any(p => p.id == n.parentID)).ToList();
                // For example, if no layer has depth 1 and layer "5" names parent "9" that is not
                // present, layer "5" becomes a root.
                if (orphanNodes.Any()) rootNodes.AddRange(orphanNodes);
            }
            return rootNodes;
        }
        private static string GetMinimalStrokesMixin(LayerParameters_MinimalStrokesMixin obj, StyleGenerationOptions options)
        {
            List<LayerPaint_Solid> strokeList = null;
            // When obj is null, strokeList stays null, so the check below returns before
            // obj.stroke is dereferenced.
            if (obj != null) strokeList = obj.stroke?.strokes;

            if (strokeList == null || !obj.stroke.strokes.Any()) return "";

            var solidStrokes = strokeList.Where(
                s => s.visible != false
                && s.type == "SOLID").ToList();
            if (!solidStrokes.Any()) return "";
            // A stroke is emitted for text nodes as an outline, or for other nodes only when the
            // options ask for a border.
            if (!options.IsTextNode && !options.NeedsBorder) return "";

            // The stroke with the lowest indexInFigma supplies the colour. Any other solid strokes
            // are ignored.
            var primaryStroke = solidStrokes.OrderBy(s => s.indexInFigma).First();
            // A missing or negative weight, or a primary stroke with no colour, yields no
            // declarations at all.
            if (obj.stroke.strokeWeight == null || obj.stroke.strokeWeight < 0 || primaryStroke.color == null) return "";

            var styles = new List<string>();

            if (options.IsTextNode)
            {
                styles.Add($"-unity-text-outline-width: {FormatDoubleToCssPx(obj.stroke.strokeWeight.Value, 0.001, 3)};");
            }
            else
            {
                styles.Add($"border-width: {FormatDoubleToCssPx(obj.stroke.strokeWeight.Value, 0.001, 3)};");
            }

            var color = primaryStroke.color;
            // A missing opacity means fully opaque. The channels are scaled to 0–255 with
            // Math.Round, which rounds halves to even, so r = 0.5 gives 127.5, which rounds to
            // 128.
            var alpha = primaryStroke.opacity ?? 1.0f;
            if (options.IsTextNode)
                styles.Add($"-unity-text-outline-color: rgba({(int)Math.Round(color.r * 255)}, {(int)Math.Round(color.g * 255)}, {(int)Math.Round(color.b * 255)}, {alpha.ToString("F1", CultureInfo.InvariantCulture)});");
            else
                styles.Add($"border-color: rgba({(int)Math.Round(color.r * 255)}, {(int)Math.Round(color.g * 255)}, {(int)Math.Round(color.b * 255)}, {alpha.ToString("F1", CultureInfo.InvariantCulture)});");

            return string.Join("", styles);
        }
        /// <summary>
        /// ドキュメントから展開対象となるビジュアルノードを抽出
        /// </summary>
        public static List<XElement> ExtractVisualElementBlocks(XDocument uxmlDoc,List<XNamespace> targetNamespaces)
        {
            // Any failure is rethrown as JsonParser_Exception with the original exception kept as
            // the inner exception.
            try
            {
                // 指定した名前空間のいずれか一つでも合致する属性を持つ要素をすべて検索
                var elements = from el in uxmlDoc.Descendants()
                               where el.Attributes().Any(a => targetNamespaces.Contains(a.Name.Namespace))
                               select el;

                return elements.ToList();
            }
            catch (XmlException xmlEx)
            {
                throw new JsonParser_Exception("UXMLのXML読み込みに失敗しました。" + xmlEx.Message, xmlEx);
            }
            catch (Exception ex)
            {
                throw new JsonParser_Exception("置換要素の抽出中に予期せぬエラー。" + ex.Message, ex);
            }
        }
        private static Vector2 GetValueDimensionAndPositionMixin(LayerParameters_DimensionAndPositionMixin obj)
        {
            // A null mixin gives (0, 0), and each missing coordinate becomes 0. So tx = 10 with ty
            // = null gives (10, 0).
            if (obj == null) return Vector2.Zero;
            return new Vector2(obj.tx ?? 0, obj.ty ?? 0);
        }
        private static string ExtractPathSource(string assetPath)
        {
            if (string.IsNullOrEmpty(assetPath)) return null;
            // For "Assets/UI/main.uxml" the directory is "Assets/UI", so the candidate is
            // "Assets/UI/ThemeVariants". A bare file name has no directory and returns null.
            string directoryPath = Path.GetDirectoryName(assetPath);
            if (string.IsNullOrEmpty(directoryPath)) return null;
            string variantDirPath = NormalizePathSeparators(Path.Combine(directoryPath, "ThemeVariants"));
            // Null is returned unless that folder already exists on disk.
            if (!Directory.Exists(variantDirPath)) return null;
            return variantDirPath;
        }
    }
}
