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
        /// directory or no such file is there.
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
            if (!File.Exists(spritePath))
            {
                return null;
            }
            return spritePath;
        }
        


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
