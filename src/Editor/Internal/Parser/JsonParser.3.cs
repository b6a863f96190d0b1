using System;
using System.Xml.Linq;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using System.Linq;
using System.IO;
using UnityEngine.Localization;
using UnityEngine.UIElements;
using System.Globalization;


namespace FigmaToUnityUiToolKit.Editor.Internal.Parser
{
    internal static partial class JsonParser
    {
        // 노드의 visible 속성을 처리합니다. (숨김이면 display:none)
        private static string GetSceneNodeMixin(LayerParameters_SceneNodeMixin obj)
        {
            if (obj != null && obj.visible == false)
            {
                return "display:none;";
            }
            return string.Empty;
        }
        

        // cornerMixin 추출
        private static string GetCornerMixin(LayerParameters_CornerMixin obj)
        {
            if (obj == null) return string.Empty;
            
            //round
            if (obj.cornerRadius == null)
            {
                return string.Empty;
            }
            else
            {
                // Any radius whose absolute value is below the threshold is written as "0.000";
                // otherwise it is written with three decimals, so 4 becomes
                // "border-radius:4.000px;".
                return "border-radius:" + FormatDoubleToCssPx(obj.cornerRadius.Value, -8343d, 3) + "px;";
            }
        }

        private static string GetLayoutMixin(LayerParameters_LayoutMixin obj)
        {
            string returnValue = string.Empty;

            if (obj != null)
            {
                // --- LayoutMixin의 속성 분석 및 styleValues 구성 ---
                List<string> styleValues = new List<string>();

                if (obj.dimensionAndPositionMixin != null)
                {
                    styleValues.Add(GetDimensionAndPositionMixin(obj.dimensionAndPositionMixin));
                }

                // layoutGrow (flex-grow)
                if (obj.layoutGrow.HasValue)
                {
                    // The invariant culture keeps the decimal point, so 1.5 is written
                    // "flex-grow:1.5;".
                    styleValues.Add("flex-grow:" + obj.layoutGrow.Value.ToString(CultureInfo.InvariantCulture) + ";");
                }
                // layoutAlign (stretch, start)
                if (!string.IsNullOrEmpty(obj.layoutAlign))
                {
                    // ?value0(Figma데이터) : value1(Component자체)
                    if (obj.layoutAlign != "?stch:stretch" && obj.layoutAlign != "?ignored")
                    {
                        string flexAlignValue = obj.layoutAlign switch
                        {
                            "?stch" => "stretch",
                            "?strt" => "start",
                            var _ => null // 지원하지 않는 값은 무시
                        };

                        if (flexAlignValue != null)
                            styleValues.Add("align-self:" + flexAlignValue + ";");
                    }
                }
                // Empty fragments are filtered out before joining, so skipped mixins add no
                // separators.
                returnValue = string.Join(BlankStringField, styleValues.Where(x => !string.IsNullOrEmpty(x)));
            }
            return returnValue;
        }

        private static string GetConstraintMixin(LayerParameters_ConstraintMixin obj)
        {
            string returnValue = string.Empty;

            return returnValue;
        }

        /// <summary>
        /// Null JSON values are ignored, so fields left out of the JSON keep the defaults of the
        /// data classes.
        /// </summary>
        public static SceneData ParseJson(string jsonString)
        {
            JsonSerializerSettings settings = new()
            {
                NullValueHandling = NullValueHandling.Ignore
            };

            SceneData deserializedRoot = JsonConvert.DeserializeObject<SceneData>(jsonString, settings);

            // The verification step gets both the raw text and the parsed result, so it can
            // compare the two.
            VerifyDeserialization(jsonString, deserializedRoot);

            return deserializedRoot;
        }

        /// <summary>
        /// Double 값을 지정된 소수점 자리수로 CSS에 안전한 문자열로 포맷합니다.
        /// 0에 매우 가까운 값은 오차를 방지하기 위해 0으로 반올림합니다.
        /// </summary>
        /// <param name="value">포맷할 숫자</param>
        /// <param name="threshold">0으로 간주할 임계값 (예: 0.001)</param>
        /// <param name="decimalPlaces">소수점 아래 자리수 (0이면 정수)</param>
        /// <returns>포맷된 문자열</returns>
        public static string FormatDoubleToCssPx(double value, double threshold = 0.001, int decimalPlaces = 3)
        {
            // The invariant culture keeps '.' as the decimal separator, because a comma would
            // break the CSS value.
            string format = $"F{decimalPlaces}";
            // 값이 임계값보다 매우 작으면 0으로 처리하여 오차를 방지합니다.
            if (Math.Abs(value) < threshold)
            {
                // Zero is formatted with the same "F" pattern, so the output keeps the caller's
                // decimal places ("0.000" for 3) rather than giving a bare "0".
                return (0).ToString(format, CultureInfo.InvariantCulture);
            }
            // 지정된 소수점 자리수로 포맷합니다. (예: 1.6 -> "1.600")
            return value.ToString(format, CultureInfo.InvariantCulture);
        }

        
        /// <summary>
        /// Returns the "9Sliced.asset" path next to the given asset, or null when the path has no
        /// directory or Directory.Exists reports nothing there.
        /// </summary>
        private static string GetSprite(string assetPath)
        {
            string dir;
            
            if (string.IsNullOrEmpty(assetPath))
            {
                dir = null;
            }
            else
            {
                dir = Path.GetDirectoryName(assetPath);
            }
            
            if (string.IsNullOrEmpty(dir))
            {
                return null;
            }
            // Separators are normalized after combining, since Path.Combine uses the platform's
            // own separator.
            var spritePath = NormalizePathSeparators(Path.Combine(dir, "9Sliced.asset"));
            if (!Directory.Exists(spritePath))
            {
                return null;
            }
            return spritePath;
        }
        
        public static XElement BuildUxmlElement(
            LayerObject node,
            Dictionary<string, LayerObject> nodeMap,
            XNamespace figNs,
            XNamespace uiNs,
            DataHubParams dataHub)
        {
            UxmlProcessResult result;

            // A node flagged as a visual node is handled as an image first, whatever its type
            // string is.
            if (node.nodeParameters_VisualNode != null && node.nodeParameters_VisualNode.isVisualNode == true)
            {
                result = ProcessAsImageNode(node, dataHub);
            }
            else
            {
                string type = node.type;

                if (type == "FRAME")              result = ProcessFrameNode(node);
                else if (type == "TEXT")          result = ProcessTextNode(node, dataHub);
                else if (type == "INSTANCE")      result = ProcessInstanceNode(node);
                else if (type == "GROUP")         result = ProcessGroupNode(node);
                else if (type == "SECTION")       result = ProcessSectionNode(node);
                else if (type == "RECTANGLE"
                      || type == "ELLIPSE"
                      || type == "SHAPE_TYPE_3"
                      || type == "SHAPE_TYPE_4"
                      || type == "SHAPE_TYPE_5"
                      || type == "SHAPE_TYPE_6"
                      || type == "SHAPE_TYPE_7")
                {
                    LayerNode_VisualNode rectObj = node.nodeParameters_VisualNode;
                    StyleGenerationOptions options = new StyleGenerationOptions { IsTextNode = false };
                    List<string> styleValues = new List<string>();

                    if (rectObj != null)
                    {
                        styleValues.Add(GetDefaultShapeMixin(rectObj.defaultShapeMixin, options));
                        styleValues.Add(GetCornerMixin(rectObj.cornerMixin));
                        styleValues.Add(GetRectangleCornerMixin(rectObj.rectangleCornerMixin));
                    }

                    result = new UxmlProcessResult { TagName = "Div", Style = string.Join(BlankStringField, styleValues.Where(x => !string.IsNullOrEmpty(x))) };
                }
                else throw new JsonParser_Exception("noname 오브젝트를 구해줘(공백제거) : " + node.type);
            }
            
            // A missing tag name falls back to "Div", which then lands in figNs because it
            // contains no 'A'.
            string tagName = string.IsNullOrEmpty(result.TagName) ? "Div" : result.TagName;
            var additionalClasses = result.AdditionalClasses;
            var style = result.Style;
            var dataConnector = result.DataConnector;
            var text = result.Text;
            // A layer with no name gets a generated name built from its id, so every element still
            // has a name attribute.
            var elementName = string.IsNullOrEmpty(node.name) ? "NULL_Element_ID_" + node.id : node.name;

            // 태그명에 'A'가 있으면 앞부분으로 네임스페이스를, 뒷부분으로 요소 이름을 정한다.
            string newNodeName;
            XNamespace ns;
            // A tag name containing 'A' is read as prefix and element name. "SCAButton" gives
            // element "Button" in uiNs; any other prefix maps to figNs. Only the part between the
            // first and second 'A' becomes the name, so a tag with more than one 'A' loses
            // everything after the second one.
            if (tagName.Contains("A"))
            {
                var arr = tagName.Split('A');
                newNodeName = arr[1];

                ns = arr[0] switch { "SC" => uiNs, _ => figNs };
            }
            else { newNodeName = tagName; ns = figNs; }
            var element = new XElement(ns + newNodeName);

            element.Add(new XAttribute("name", elementName));
            if (!string.IsNullOrEmpty(node.id))
            {
                element.Add(new XAttribute("tagId", node.id));
            }

            
            if (node.type == "INSTANCE" && node.nodeParameters_InstanceNode?.componentNode?.componentParentName != null)
            {
                var componentParentName = node.nodeParameters_InstanceNode.componentNode.componentParentName;
                element.Add(new XAttribute("componentParentName", componentParentName));
            }

            // The hook runs before the data, text, class and style attributes are added, so it
            // only sees the name, tagId and componentParentName attributes.
            if (IsProVersion && OnBuildUxml != null) OnBuildUxml(node, element);

            if (!string.IsNullOrEmpty(dataConnector)) element.Add(new XAttribute("dataConnector", dataConnector));
            if (!string.IsNullOrEmpty(text)) element.Add(new XAttribute("text", text));
            // This assumes the result always carries a non-null class list; a null list would
            // throw here.
            if (additionalClasses.Count > 0) element.Add(new XAttribute("class", string.Join(" ", additionalClasses)));
            // Only a trailing run of 'Q' characters is trimmed from the style text; any 'Q'
            // elsewhere in the string is kept.
            if (style.Length > 0) element.Add(new XAttribute("style", style.ToString().TrimEnd('Q')));



            // Child ids that are missing from nodeMap are skipped quietly, and the remaining
            // children keep the order given in childrenNames.
            var children = (node.childrenNames ?? new List<LayerObject_Names>())
                              .Select(name => nodeMap.TryGetValue(name.id, out var childNode) ? childNode : null)
                              .Where(child => child != null)
                              .ToList();
            foreach (var child in children)
            {
                // Recursion has no depth limit, so a cycle in the child ids would never end.
                element.Add(BuildUxmlElement(child, nodeMap, figNs, uiNs, dataHub));
            }
            return element;
        }
        
        
        #region _baseFrameMixin
        private static string GetBaseFrameMixin(LayerParameters_BaseFrameMixin obj)
        {
            string returnValue = string.Empty;

            if (obj != null)
            {
                List<string> styleValues = new List<string>();
                if ((obj.sceneNodeMixin != null))
                    styleValues.Add(GetSceneNodeMixin(obj.sceneNodeMixin));
                if ((obj.layoutMixin != null))
                {
                    // flex-basis is written before the layout values so that any basis those
                    // values produce comes later in the style text.
                    styleValues.Add("flex-basis: auto;");
                    styleValues.Add(GetLayoutMixinAbsolute(obj.layoutMixin));
                }
                // "!= null != false" is the same test as "!= null".
                if (obj.autoLayoutMixin != null != false)
                    styleValues.Add(GetAutoLayoutMixin(obj.autoLayoutMixin));
                if (obj.geometryMixin != null)
                    styleValues.Add(GetGeometryMixin(obj.geometryMixin, new StyleGenerationOptions()));
                if ((obj.blendMixin != null))
                    styleValues.Add(GetBlendMixin(obj.blendMixin));
                if (obj.cornerMixin != null != false)
                    styleValues.Add(GetCornerMixin(obj.cornerMixin));
                if (obj.rectangleCornerMixin != null != false)
                    styleValues.Add(GetRectangleCornerMixin(obj.rectangleCornerMixin));

                returnValue = string.Join(BlankStringField, styleValues.Where(x => !string.IsNullOrEmpty(x)));
            }
            return returnValue;
        }
        #endregion _baseFrameMixin


        #region GroupNode
        private static UxmlProcessResult ProcessGroupNode(LayerObject node)
        {
            var nodeParams = node.nodeParameters_GroupNode;
            if (nodeParams == null)
            {
                // A group without parameters still becomes a group frame element, just with no
                // style.
                return new UxmlProcessResult { TagName = XmlTagNames.GroupFrame };
            }

            // Both helpers are called without a null check and return empty text for a null mixin;
            // the empty text is then filtered out at the join.
            List<string> styleValues = new List<string> {
                GetSceneNodeMixin(nodeParams.sceneNodeMixin),
                GetBlendMixin(nodeParams.blendMixin),
            };

            if (nodeParams.layoutMixin != null)
            {
                // position:absolute comes before the layout values, so group children get absolute
                // placement.
                styleValues.Add("position:absolute;");
                styleValues.Add(GetLayoutMixinAbsolute(nodeParams.layoutMixin));
            }
            return new UxmlProcessResult { TagName = XmlTagNames.GroupFrame, Style = string.Join(BlankStringField, styleValues.Where(x => !string.IsNullOrEmpty(x))) };
        }
        #endregion GroupNode
    }
}
