/*
 * Converts one parsed layer node, and recursively its visible children, into an XElement whose
 * tag, attributes and inline style depend on the node's kind. CreateUxmlElement sends visual nodes
 * to image processing and matches every other node's type string against a series of values; each
 * branch yields a UxmlProcessResult whose tag, classes, style, data connector and text become
 * attributes. Children are looked up by id in the shared nodeMap and built through
 * BuildUxmlElement. The remaining helpers produce style fragments (opacity, fills and strokes,
 * alignment, number formatting), and ExecCustomProc walks root nodes only when a custom-property
 * callback is set.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using FigmaToUnityUiToolKit.Internal;
using UnityEditor;
using UnityEngine;

namespace FigmaToUnityUiToolKit.Editor.Internal.Parser
{
    internal static partial class JsonParser
    {
       
        /// <summary>
        /// Builds the element in a fixed order: the name and id attributes come first, then the
        /// optional parent-component attribute, then the OnBuildUxml hook, then connector, text,
        /// class and style attributes, and finally the children. A node type that matches no branch
        /// throws JsonParser_Exception with the type appended to the message.
        /// </summary>
        public static XElement CreateUxmlElement(LayerObject node, Dictionary<string, LayerObject> nodeMap, XNamespace figNs,
            XNamespace uiNs, DataHubParams dataHub)
        {
            // ────────── 공통 처리 ──────────
            UxmlProcessResult processResult;

            // ────────── visual 여부 ──────────
            bool visual = node.nodeParameters_VisualNode?.isVisualNode ?? false;

            if (visual)
            {
                // 1) 이미지
                processResult = ProcessAsImageNode(node, dataHub);
            }
            else
            {
                // ────────── 타입별 분기 ──────────
                switch (node.type)
                {
                    // 2) 텍스트
                    case var _ when node.type == aa.a.vo():
                        processResult = ProcessTextNode(node, dataHub);
                        break;

                    // 3) 섹션 (스타일 + 컨테이너)
                    case var _ when node.type == aa.a.vn():
                        processResult = ProcessSectionNode(node);
                        break;

                    // 4) 프레임
                    case var _ when node.type == aa.a.vx():
                        processResult = ProcessFrameNode(node);
                        break;

                    // 5) 인스턴스
                    case var _ when node.type == aa.a.vt():
                        processResult = ProcessInstanceNode(node);
                        break;

                    // 6) 그룹
                    case var _ when node.type == aa.a.vq():
                        processResult = ProcessGroupNode(node);
                        break;

                    // 7) 모양 / 2-D 객체
                    case var _ when node.type == aa.a.vp()
                                    || node.type == aa.a.vr()
                                    || node.type == aa.a.vs()
                                    || node.type == aa.a.vu()
                                    || node.type == aa.a.vv()
                                    || node.type == aa.a.vw()
                                    || node.type == aa.a.wb():
                    {
                        // The three shape fragments are collected only when visual parameters
                        // exist, so a shape without them gets an empty Style string, since
                        // whitespace-only fragments are dropped before joining.
                        var visualNode = node.nodeParameters_VisualNode;
                        var options = new StyleGenerationOptions() { IsTextNode = false };
                        var shapeParts = new List<string>();

                        if (null != visualNode)
                        {
                            shapeParts.Add(GetDefaultShapeMixin(visualNode.defaultShapeMixin, options));
                            shapeParts.Add(GetCornerMixin(visualNode.cornerMixin));
                            shapeParts.Add(GetRectangleCornerMixin(visualNode.rectangleCornerMixin));
                        }

                        processResult = new UxmlProcessResult()
                        {
                            TagName = aa.a.vz(),
                            Style = string.Join(aa.a.wa(), shapeParts.Where(s => !string.IsNullOrWhiteSpace(s)))
                        };
                        break;
                    }

                    // 8) 알 수 없는 타입
                    default:
                        throw new JsonParser_Exception(aa.a.vy() + node.type);
                }
            }

            // An empty tag is replaced with a fallback, so the Contains check and the XName
            // construction below always receive a non-empty name.
            if(string.IsNullOrEmpty(processResult.TagName)) processResult.TagName=aa.a.wc();
            
            
        
            string elementName = processResult.TagName;
            List<string> classes = processResult.AdditionalClasses;
            string inlineStyle = processResult.Style;
            string dataConnector = processResult.DataConnector;
            string txt = processResult.Text;

            // A placeholder tag holds a namespace selector and a local name separated by the
            // U+0019 character. Part 0 picks the namespace, uiNs when it equals aa.a.wf() and
            // figNs otherwise, and part 1 becomes the element's local name.
            bool isComponentPlaceholder =  elementName.Contains(aa.a.we());

            // Unnamed nodes still get a distinct name attribute made from a fixed prefix plus the
            // node id, for example the prefix followed by "12:7".
            string figmaName = !string.IsNullOrEmpty(node.name) ? node.name : aa.a.wd() + node.id;

            string revisedElementName = elementName;
            XNamespace ns = figNs;

            if (true == isComponentPlaceholder)
            {
                string[] split = elementName.Split('\u0019');
                revisedElementName = split[1];

                string nsName = split[0];


                ns = nsName == aa.a.wf() ? uiNs : figNs;
            }


            var xml = new XElement(ns + revisedElementName,
                new XAttribute(aa.a.wg(), figmaName)
            );

            // id 추가
            if (!string.IsNullOrEmpty(node.id))
            {
                xml.Add(new XAttribute(aa.a.wh(), node.id));
            }

            // The null-conditional chain lets nodes of this type that lack instance or component
            // data skip the attribute without an exception.
            if (node.type == aa.a.wi()&&node.nodeParameters_InstanceNode?.componentNode?.componentParentName!=null)
            {
                string cpn = node.nodeParameters_InstanceNode.componentNode.componentParentName;
                xml.Add(new XAttribute(aa.a.wj(), cpn));
            }

            // ★ 여기서 OnBuildUxml 검사 & 호출
            if (IsProVersion && null != OnBuildUxml)
            {
                // The hook runs only when IsProVersion is true and a handler is attached. It sees
                // the element carrying just its name, id and optional parent attributes, because
                // the data connector, text, class, style and child content are added after it
                // returns.
                OnBuildUxml(node,xml);
            }

          
            if (!string.IsNullOrEmpty(dataConnector))
                xml.Add(new XAttribute(aa.a.wk(), dataConnector));

            if (!string.IsNullOrEmpty(txt))
                xml.Add(new XAttribute(aa.a.wl(), txt));

            // All additional classes are joined with a separator into a single attribute, and the
            // attribute is omitted when the list is empty.
            if (classes.Count > 0)
                xml.Add(new XAttribute(aa.a.wm(), string.Join(aa.a.wn(), classes)));

            // TrimEnd removes every trailing semicolon, so "width:10px;color:red;" is written as
            // "width:10px;color:red".
            if (inlineStyle.Length > 0)
                xml.Add(new XAttribute(aa.a.wo(), inlineStyle.ToString().TrimEnd(';')));

            // ────────── 자식 처리 ──────────
            var childNodes = (node.childrenNames ?? new List<LayerObject_Names>())
                .Select(childName => nodeMap[childName.id])
                .Where(child => child.nodeParameters_VisualNode?.visible != false)
                .ToList();

            // Each child id must be present in nodeMap, otherwise the lookup throws
            // KeyNotFoundException. Only children whose visible flag is explicitly false are
            // skipped, and a null flag or missing visual parameters keep the child. Children are
            // added in the order of childrenNames.
            foreach (var child in childNodes)
                xml.Add(BuildUxmlElement(child, nodeMap, figNs, uiNs, dataHub));

            return xml;
        }

        /// <summary>
        /// When an opacity value exists, it is written between a fixed prefix and suffix using the
        /// aa.a.wr() format and the invariant culture, so decimals use a dot whatever the machine
        /// locale. A null object or an absent opacity returns the fallback string.
        /// </summary>
        private static string GetBlendMixinOpacity(LayerParameters_MinimalBlendMixin obj)
        {
            if (obj != null && obj.opacity.HasValue)
                return $"{aa.a.wq()}{obj.opacity.Value.ToString(aa.a.wr(), CultureInfo.InvariantCulture)}{aa.a.ws()}";
            return aa.a.wp();
        }
        
        
        /// <summary>
        /// Fills are emitted before strokes, and blank fragments are dropped. A null object returns
        /// aa.a.og() without inspecting anything.
        /// </summary>
        private static string GetGeometryMixin(LayerParameters_GeometryMixin obj,
            StyleGenerationOptions options)
        {
            if (null == obj)
                return aa.a.og();

            var parts = new List<string>();

            if (null != obj.minimalFillsMixin)
                parts.Add(GetMinimalFillsMixin(obj.minimalFillsMixin,options));

            if (null != obj.minimalStrokesMixin)
            {
                parts.Add(GetMinimalStrokesMixin(obj.minimalStrokesMixin, options));
            }


            return string.Join(aa.a.wt(), parts.Where(s => !string.IsNullOrWhiteSpace(s)));

        }

        
        
        /// <summary>double → 3자리(기본) 고정 소수점, 임계값 미만이면 0 강제</summary>
        public static string FormatNumber(double value, double threshold = 0.001, int decimalPlaces = 3)
        {
            // The format string is built from decimalPlaces, so each call can change the
            // precision.
            string fmt = string.Format(aa.a.xq(), decimalPlaces);
            // The comparison is strict, so with the default threshold -0.0005 is formatted as zero
            // while exactly 0.001 keeps its own value.
            bool nearZero = System.Math.Abs(value) < threshold;
            return nearZero
                ? 0.ToString(fmt, CultureInfo.InvariantCulture)
                : value.ToString(fmt, CultureInfo.InvariantCulture);
        }


           /// <summary>
           /// Each axis is mapped on its own, and any unmatched or null value falls to that axis's
           /// else default. The result always places the vertical part first, then a separator,
           /// then the horizontal part.
           /// </summary>
           private static string ResolveAlignment(string horizontal, string vertical)
           {
               string horizontalPart;
               if (horizontal == aa.a.xd())
                   horizontalPart = aa.a.xh();
               else if (horizontal == aa.a.xb())
                   horizontalPart = aa.a.xa();
               else
                   horizontalPart = aa.a.xi();

               string verticalPart;
               if (vertical == aa.a.xf())
                   verticalPart = aa.a.xe();
               else if (vertical == aa.a.xj())
                   verticalPart = aa.a.wz();
               else
                   verticalPart = aa.a.xc();

               return verticalPart + aa.a.xg() + horizontalPart;
           }

        /// <summary>
        /// Without section parameters the result carries only the tag and no style. With them, a
        /// fixed leading fragment, the fills and the opaque-node fragment are joined, and only null
        /// or empty pieces are dropped here, whereas other branches also drop whitespace-only
        /// pieces.
        /// </summary>
        private static UxmlProcessResult ProcessSectionNode(LayerObject node)
        {
            UxmlProcessResult returnBaseStyle = new UxmlProcessResult()
            {
                TagName = aa.a.xk()
            };

           var sectionNode = node.nodeParameters_SectionNode;
           
           bool isNull= sectionNode == null;
           
           if(false==isNull)
           {
               var list = new  List<string>
               {
                   aa.a.xl(),
                   GetMinimalFillsMixin(sectionNode.minimalFillsMixin, new StyleGenerationOptions()),
                   GetOpaqueNodeMixin(sectionNode.opaqueNodeMixin),
               };
               returnBaseStyle = new UxmlProcessResult()
               {
                   TagName = aa.a.xk(),
                   Style = string.Join(aa.a.wt(), list.Where(s => !string.IsNullOrEmpty(s)))
               };
           }
               
          

            return returnBaseStyle;
        }

        /// <summary>
        /// Does nothing unless CallbackCustomProp is set, and otherwise calls BuildCustomProp once
        /// for each root, in list order, with the shared nodeMap and dataHub.
        /// </summary>
        private static void ExecCustomProc(List<LayerObject> rootNodes,
            Dictionary<string, LayerObject> nodeMap, DataHubParams dataHub)
        {
            if (null == CallbackCustomProp)
                return;

            foreach (var root in rootNodes)
            {
                BuildCustomProp(root,nodeMap,dataHub);
            }
        }
        
        /// <summary>
        /// Follows the same opacity logic as GetBlendMixinOpacity but uses its own prefix, format,
        /// suffix and fallback strings.
        /// </summary>
        private static string GetBlendMixinOpacityInline(LayerParameters_MinimalBlendMixin obj)
        {
            if (obj != null && obj.opacity.HasValue)
                return $"{aa.a.xn()}{obj.opacity.Value.ToString(aa.a.xo(), CultureInfo.InvariantCulture)}{aa.a.xp()}";

            return aa.a.xm();
        }
    }
}
