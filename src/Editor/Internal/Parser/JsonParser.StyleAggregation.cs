/*
 * Turns Figma JSON into UXML and USS text and reads or rewrites numeric CSS properties with
 * regular expressions. CreateBaseUxmlDocument returns the root element and the two namespaces,
 * which the tree builders take as parameters when they add one element per root node.
 * ExtractAndAggregateStyles rewrites an XDocument: it moves each inline Style attribute into a
 * generated USS class and returns the class text. Node size and position readers fall back to zero
 * when layout data is missing. VerifyDeserialization checks that re-serializing a SceneData
 * reproduces the source JSON and reports any failure as JsonParser_Exception.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Xml.Linq;
using System.Globalization;
using System.Numerics;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using JsonDiffPatchDotNet;
namespace FigmaToUnityUiToolKit.Editor.Internal.Parser
{
    /// <summary>
    /// Main converter class for transforming JSON data from Figma to UXML format
    /// </summary>
    internal static partial class JsonParser
    {
        /// <summary>
        /// Extrae un valor numérico de una propiedad CSS
        /// </summary>
        private static float? GetCssNumericValue(string cssText, string propertyName)
        {
            // The pattern is built from Context fragments wrapped around the property name, and
            // group 1 holds the numeric text. Only the first match in cssText is used.
            var match = Regex.Match(cssText, Context.regexProperty + propertyName + Context.regexPropertyEnd);
            // A leading minus is read, so "-4" gives -4; exponents are not. Parsing uses the
            // invariant culture so that "1.5" reads the same on any system locale.
            if (match.Success && float.TryParse(match.Groups[1].Value,
                                              NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint | NumberStyles.AllowTrailingWhite,
                                              CultureInfo.InvariantCulture,
                                              out float value))
            {
                return value;
            }
            // Reached when the property is absent or its text does not parse, for example "auto",
            // so callers must handle a missing value.
            return null;
        }
        public static SceneData ParseJsonFile(string filePath)
        {
            // A missing file is reported as JsonParser_Exception with the path in the message, so
            // callers only need to catch the parser's own exception type for this case.
            if (!File.Exists(filePath))
            {
                throw new JsonParser_Exception($"Archivo no encontrado: {filePath}");
            }
            string jsonContent = File.ReadAllText(filePath, Encoding.UTF8);
            return ParseJson(jsonContent);
        }
        /// <summary>
        /// Update property value in CSS
        /// </summary>
        private static string UpdateCssProperty(string cssText, string propertyName, string newValue)
        {
            // Group 1 is the prefix that stays, and the rest of the match is replaced by newValue.
            // Regex.Replace rewrites every match, so repeated declarations all change. If the
            // property is absent the text comes back unchanged and nothing is added.
            var evaluator = new MatchEvaluator(match =>
            {
                string prefix = match.Groups[1].Value;
                return $"{prefix}{newValue}";
            });
            string pattern = Context.regexPropertyPrefix + propertyName + Context.regexPropertySuffix;
            return Regex.Replace(cssText, pattern, evaluator);
        }
        /// <summary>
        /// Obtiene la posición del nodo
        /// </summary>
        private static Vector2 GetNodePosition(LayerParameters_LayoutMixin obj)
        {
            // A null layout or a missing mixin yields (0,0) instead of throwing.
            if (obj == null || obj.dimensionAndPositionMixin == null) return Vector2.Zero;
            return GetValueDimensionAndPositionMixin(obj.dimensionAndPositionMixin);
        }
        /// <summary>
        /// Process instance node
        /// </summary>
        private static UxmlProcessResult ProcessInstanceNode(LayerObject node)
        {
            // An instance node without parameters still becomes a c_view element, just with no
            // Style set.
            LayerNode_InstanceNode obj = node.nodeParameters_InstanceNode;
            if (obj == null)
                return new UxmlProcessResult { TagName = Context.c_view };
            string style = GetDefaultFrameMixin(obj.defaultFrameMixin);
            return new UxmlProcessResult { TagName = Context.c_view, Style = style };
        }
        private static void AppendRootElements(
            List<LayerObject> rootNodes,
            Dictionary<string, LayerObject> nodeMap,
            XElement uxmlRoot,
            XNamespace figElementsNs,
            XNamespace uiNs,
            DataHubParams dataHub)
        {
            // Root nodes are converted in list order, so their order becomes the child order under
            // the UXML root. The nodeMap is passed along to BuildUxmlElement with each node.
            foreach (LayerObject node in rootNodes)
            {
                uxmlRoot.Add(BuildUxmlElement(node, nodeMap, figElementsNs, uiNs, dataHub));
            }
        }
        public static Vector2? GetCssVector2(string cssText, string xName, string yName)
        {
            // Extraer valores CSS
            float? x = ExtractCssValue(cssText, xName);
            float? y = ExtractCssValue(cssText, yName);
            // Both coordinates must be present. For example, if only the x property is found, the
            // result is null and no partial vector is built.
            if (x.HasValue && y.HasValue)
            {
                return new Vector2(x.Value, y.Value);
            }
            return null;
        }
        private static void BuildCustomPropTree(
            List<LayerObject> rootNodes,
            Dictionary<string, LayerObject> nodeMap,
            DataHubParams dataHub)
        {
            // With no callback registered the whole walk is skipped and BuildCustomProp is never
            // called.
            if (CallbackCustomProp == null)
            {
                return;
            }
            foreach (LayerObject node in rootNodes)
            {
                BuildCustomProp(node, nodeMap, dataHub);
            }
        }
        /// <summary>
        /// Extracts style attributes from FigElement and ui:VisualElement, aggregates identical styles,
        /// returns the USS class definitions, and replaces inline attributes with class reference.
        /// </summary>
        /// <param name="doc">The XDocument containing the UXML.</param>
        /// <param name="figElementsNs">Figma namespace.</param>
        /// <param name="uiNs">UIElements namespace.</param>
        private static string ExtractAndAggregateStyles(XDocument doc, XNamespace figElementsNs, XNamespace uiNs)
        {
            // USS blocks are accumulated here in the order their styles are first met while
            // walking the elements.
            var ussDefinitions = new StringBuilder();
            // Map from normalized style string to assigned class name
            var styleToClassMap = new Dictionary<string, string>();
            // Set of all generated class names to avoid collisions
            var generatedClassNames = new HashSet<string>();
            // Extraer todos los bloques <FigElement>...</FigElement>
            var allVisualElementBlocks = FindElementsInNamespaces(doc, new List<XNamespace> { figElementsNs, uiNs });
            // Iterar sobre cada FigElement
            foreach (var element in allVisualElementBlocks)
            {
                // Obtener la declaración Style="..."
                var styleAttr = element.Attribute(Context.s_style);
                string styleString = styleAttr?.Value;
                if (string.IsNullOrEmpty(styleString))
                    continue;
                string className;
                // Style strings are compared as raw text, so "a:1;b:2" and "b:2; a:1" get separate
                // classes. An element whose string was already seen reuses that class, and no new
                // USS block is written for it.
                if (!styleToClassMap.TryGetValue(styleString, out className))
                {
                    // Generar un nombre de clase único basado en el nombre del FigElement
                    string elementName = element.Attribute(Context.s_name)?.Value ?? Context.c_unnamedElement;
                    string baseClassName = SanitizeClassName(Context.c_figmaPrefix + elementName);
                    className = baseClassName;
                    int suffix = 1;
                    // If another style already took the name, a counter starting at 1 is formatted
                    // onto the base name until the name is free. For example, two different styles
                    // on elements named "Button" give the base name and then the first suffixed
                    // form.
                    while (generatedClassNames.Contains(className))
                    {
                        className = string.Format(Context.c_classSuffixFormat, baseClassName, suffix++);
                    }
                    generatedClassNames.Add(className);
                    styleToClassMap.Add(styleString, className);
                    // Convertir el estilo a propiedades USS individuales
                    var ussProperties = styleString
                        .Split(new[] { Context.c_declarationSeparator }, StringSplitOptions.RemoveEmptyEntries)
                        .Select(p => p.Trim())
                        .Where(p => !string.IsNullOrEmpty(p));
                    // Escribir la clase USS
                    ussDefinitions.AppendLine($"{Context.c_classPrefix}{className}{Context.c_paramStart}");
                    // Agregar cada propiedad como una línea separada con tabulación
                    if (ussProperties.Any())
                    {
                        foreach (var prop in ussProperties)
                        {
                            ussDefinitions.AppendLine($"{Context.c_tab}{prop}{Context.c_cssEnd}");
                        }
                    }
                    // The block is closed even when there were no declarations, so every generated
                    // class gets a complete block.
                    ussDefinitions.AppendLine(Context.c_paramEnd);
                }
                // Eliminar atributo Style e inyectar clase
                styleAttr.Remove();
                var classAttr = element.Attribute(Context.unityNsClass);
                if (classAttr != null)
                {
                    // Existing classes are split on spaces, and the generated name is appended
                    // only if it is not already listed, so running the pass twice does not
                    // duplicate it.
                    var classes = classAttr.Value.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                    if (!classes.Contains(className))
                    {
                        classAttr.Value += Context.c_space + className;
                    }
                }
                else
                {
                    element.Add(new XAttribute(Context.unityNsClass, className));
                }
            }
            // Returns an empty string when no element carried a non-empty Style.
            return ussDefinitions.ToString();
        }
        private static string FindRelativeImagesPath(string assetPath)
        {
            // assetPath es como "Assets/Folder/FileName.json"
            string assetDir = string.Empty;
            // The loop body runs at most once, because every path ends in break or return.
            while (true)
            {
                if (string.IsNullOrEmpty(assetPath))
                    break;
                // For "Assets/Folder/FileName.json" the directory is "Assets/Folder", and the
                // images folder name is appended to it. A path with no directory part stops the
                // search.
                assetDir = Path.GetDirectoryName(assetPath);
                if (string.IsNullOrEmpty(assetDir))
                    break;
                string projectRoot = NormalizePathSeparators(Path.Combine(assetDir, Context.c_imagesFolder)); // "Assets/Images"
                bool directoryExists = Directory.Exists(projectRoot);
                if (directoryExists)
                {
                    return projectRoot;
                }
                break;
            }
            // Null means the path was empty, had no directory, or the images folder does not exist
            // on disk.
            return null;
        }
        /// <summary>
        /// Crea la estructura base del documento UXML
        /// </summary>
        private static (XDocument doc, XElement uxmlRoot, XNamespace figElementsNs, XNamespace uiNs) CreateBaseUxmlDocument(DataHubParams dataHub)
        {
            XNamespace figElementsNs = Context.c_figmaNs;
            // The element namespace switches to the UX plus namespace when ForUxPlus is set. The
            // default xmlns on the root is c_uiNs in both cases.
            XNamespace uiNs = dataHub.ForUxPlus ? Context.c_uxPlusNs : Context.c_uiNs;
            var doc = new XDocument(
                new XDeclaration(Context.dXmlVersion, Context.dUtf8, null));
            var uxmlRoot = new XElement(figElementsNs + Context.c_ui,
                new XAttribute(Context.s_xmlns, Context.c_uiNs),
                new XAttribute(XNamespace.Xmlns + Context.c_figPrefix, figElementsNs.NamespaceName),
                new XAttribute(XNamespace.Xmlns + Context.c_uiPrefix, uiNs.NamespaceName));
            doc.Add(uxmlRoot);
            // Referencia a USS
            string ussFileName = Path.GetFileNameWithoutExtension(dataHub.ImportJsonPath) + Context.c_ussExtension;
            uxmlRoot.Add(new XElement(figElementsNs + Context.c_style,
                new XAttribute(Context.s_src, ussFileName)));
            return (doc, uxmlRoot, figElementsNs, uiNs);
        }
        public static string SetCssVector2(string cssText, Vector2 newValue, string xName, string yName)
        {
            // Values are formatted with c_nf1 and the invariant culture, so the decimal separator
            // does not depend on the system locale. Properties missing from cssText are not
            // inserted.
            string updatedCss = UpdateCssProperty(cssText, xName, newValue.X.ToString(Context.c_nf1, CultureInfo.InvariantCulture));
            updatedCss = UpdateCssProperty(updatedCss, yName, newValue.Y.ToString(Context.c_nf1, CultureInfo.InvariantCulture));
            return updatedCss;
        }
        public static Vector2? GetCssPoint(string cssText, string xName, string yName)
        {
            // Extraer valores CSS
            float? x = ExtractCssValue(cssText, xName);
            float? y = ExtractCssValue(cssText, yName);
            if (x.HasValue && y.HasValue)
            {
                return new Vector2(x.Value, y.Value);
            }
            return null;
        }
        private static void BuildElementTree(
            List<LayerObject> rootNodes,
            Dictionary<string, LayerObject> nodeMap,
            XElement uxmlRoot,
            XNamespace figElementsNs,
            XNamespace uiNs,
            DataHubParams dataHub)
        {
            foreach (LayerObject node in rootNodes)
            {
                uxmlRoot.Add(BuildUxmlElement(node, nodeMap, figElementsNs, uiNs, dataHub));
            }
        }
        /// <summary>
        /// Verifica que la deserialización fue exitosa comparando el JSON original
        /// con el objeto deserializado
        /// </summary>
        private static void VerifyDeserialization(string originalJson, SceneData deserializedObject)
        {
            try
            {
                // Serializar de vuelta a JSON para comparar
                var originalObj = JObject.Parse(originalJson);
                // Round-trips the object back to JSON and parses both sides into JObjects, so the
                // comparison runs on structure rather than on raw text formatting.
                var serializedJson = JsonConvert.SerializeObject(deserializedObject);
                var serializedObj = JObject.Parse(serializedJson);
                // Comparar objetos JSON
                bool areEqual = JToken.DeepEquals(originalObj, serializedObj);
                if (!areEqual)
                {
                    // Analizar diferencias
                    var jdp = new JsonDiffPatch();
                    // The diff is computed only when the trees differ. The method throws only if
                    // the analyzer reports at least one difference, so a diff it filters out lets
                    // verification pass.
                    JToken patchResult = jdp.Diff(originalObj, serializedObj);
                    var analyzer = new JsonDiffPatchAnalyzer();
                    var differences = analyzer.AnalyzeDiff(patchResult);
                    if (differences.Count > 0)
                    {
                        var message = new System.Text.StringBuilder();
                        message.AppendLine("Diferencias encontradas en la deserialización:");
                        foreach (var diff in differences)
                        {
                            message.AppendLine(diff.ToString());
                        }
                        throw new JsonParser_Exception(
                            $"Verificación de deserialización falló:\n{message}");
                    }
                }
            }
            catch (Exception ex) when (!(ex is JsonParser_Exception))
            {
                throw new JsonParser_Exception(
                    $"Error durante la verificación de deserialización: {ex.Message}", ex);
            }
        }
        /// <summary>
        /// Obtiene los estilos del frame por defecto
        /// </summary>
        private static string GetDefaultFrameMixin(LayerParameters_DefaultFrameMixin obj)
        {
            // An empty string here means an instance node with a missing frame mixin ends up with
            // an empty Style.
            if (obj == null || obj.baseFrameMixin == null)
                return string.Empty;
            return GetBaseFrameMixin(obj.baseFrameMixin);
        }
        /// <summary>
        /// Obtiene el tamaño del nodo
        /// </summary>
        private static Vector2 GetNodeSize(LayerParameters_LayoutMixin obj)
        {
            if (obj == null || obj.dimensionAndPositionMixin == null) return Vector2.Zero;
            // Missing width or height counts as 0. For example, width 120 with no height gives
            // (120, 0).
            return new Vector2(obj.dimensionAndPositionMixin.width ?? 0, obj.dimensionAndPositionMixin.height ?? 0);
        }
    }
}
