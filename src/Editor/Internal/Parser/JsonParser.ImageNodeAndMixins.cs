using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Numerics;
using System.Xml;
using System.Xml.Linq;
using FigmaToUnityUiToolKit.Editor.Internal.Asset;
using Newtonsoft.Json;
using UnityEditor;
using FigmaToUnityUiToolKit.Internal;
using System.Linq;

namespace FigmaToUnityUiToolKit.Editor.Internal.Parser
{
    internal static partial class JsonParser
    {
        // Processes LayerObject nodes that are determined to be Images based on a heuristic.
        // Generates a UXML element (typically an Image or a container with background image) and its corresponding USS style.
        // Adds the image asset to Unity and registers it for localization and build data.
        private static UxmlProcessResult ProcessAsImageNode(LayerObject node, DataHubParams dataHub)
        {
            // Accumulate styles for the node
            List<string> accumulatedStyles = new();
            StyleGenerationOptions options = new()
            {
                NeedsTransparent = true,
                NeedsBorder = false
            };

            // --- Determine if the node is a Group-like node or a pure Visual node and get relevant parameters ---
            var groupNodeParams = node.nodeParameters_GroupNode;
            // bool_hasGroupNodeParams checks the parameters object, while IsGroupNode() classifies by
            // node; a group-classified node without group parameters contributes no styles from
            // this block.
            var bool_hasGroupNodeParams = groupNodeParams != null;

            LayerNode_VisualNode visualNodeParams = null;
            LayerParameters_BaseFrameMixin baseFrameMixinParams = null;
            // Only one of the three branches runs, so a node contributes styles from exactly one
            // mixin source: group, frame/instance, or visual.
            if (node.IsGroupNode())
            {
                // Group-like node: add the group's own mixin styles.
                if (bool_hasGroupNodeParams)
                {
                    // Add SceneNodeMixin styles
                    accumulatedStyles.Add(GetSceneNodeMixin(groupNodeParams.sceneNodeMixin));

                    accumulatedStyles.Add(GetBlendMixin(groupNodeParams.blendMixin));

                    if (groupNodeParams.layoutMixin != null)
                    {
                        // Add always only
                        accumulatedStyles.Add(StyleName.position);
                        // StyleName.position is added just before the layout values so that left
                        // and top from the layout mixin take effect as absolute coordinates.
                        accumulatedStyles.Add(GetLayoutMixinAbsolute(groupNodeParams.layoutMixin));
                    }
                }
            }
            else if (node.type == "FRAME" || node.type == "INSTANCE")
            {
                // The node type and its matching parameter object must agree; a FRAME with only
                // instance parameters, or the reverse, leaves baseFrameMixinParams null and adds
                // no styles.
                if (node.type == "FRAME" && node.nodeParameters_FrameNode != null)
                {
                    baseFrameMixinParams = node.nodeParameters_FrameNode.defaultFrameMixin?.baseFrameMixin;
                }
                else if (node.type == "INSTANCE" && node.nodeParameters_InstanceNode != null)
                {
                    baseFrameMixinParams = node.nodeParameters_InstanceNode.defaultFrameMixin?.baseFrameMixin;
                }

                // Frame-like node: Get BaseFrameMixin (via DefaultFrameMixin) parameters.
                if (baseFrameMixinParams != null)
                {
                    // Add styles from BaseFrameMixin (SceneNodeMixin, LayoutMixin, GeometryMixin, BlendMixin, CornerMixin, RectangleCornerMixin)
                    accumulatedStyles.Add(GetSceneNodeMixin(baseFrameMixinParams.sceneNodeMixin));

                    if (baseFrameMixinParams.layoutMixin != null)
                    {
                        // Add always only
                        accumulatedStyles.Add(StyleName.position);
                        accumulatedStyles.Add(GetLayoutMixinAbsolute(baseFrameMixinParams.layoutMixin));
                    }
                    // Geometry uses the shared options (NeedsTransparent true, NeedsBorder false),
                    // unlike GetBaseFrameMixin, which passes default options.
                    if (baseFrameMixinParams.geometryMixin != null) accumulatedStyles.Add(GetGeometryMixinJoined(baseFrameMixinParams.geometryMixin, options));
                    accumulatedStyles.Add(GetBlendMixin(baseFrameMixinParams.blendMixin));
                    // Corner and rectangle-corner styles are both appended; when both produce a
                    // radius, the later rectangle-corner entry appears last in the joined style
                    // string.
                    accumulatedStyles.Add(GetCornerMixin(baseFrameMixinParams.cornerMixin));
                    accumulatedStyles.Add(GetRectangleCornerMixin(baseFrameMixinParams.rectangleCornerMixin));
                }
            }
            else
            {
                // Pure Visual node (or general node): Get DefaultShapeMixin parameters.
                visualNodeParams = node.nodeParameters_VisualNode;

                // Process visualNodeParams (for pure Visual node) to add DefaultShapeMixin styles
                if (visualNodeParams != null)
                {
                    accumulatedStyles.Add(GetDefaultShapeMixin(visualNodeParams.defaultShapeMixin, options));
                }
            }
            // --- End Style Accumulation ---


            // --- Determine image path and filename ---
            // Convert Figma node ID to filename using utility
            var id = node.id + ".png";
            // The ".png" extension is appended before conversion, so fileName carries it and the
            // key below strips it again, e.g. "12:34.png" becomes a file name whose key has no
            // extension.
            var fileName = FigmaToUnityUiToolKitUtility.FigmaIdToFileName(id); // Use FigmaIdToFileName

            // Reconstruct Unity Asset Path
            string imagesFolderPath = FindRelativeImagesPath(dataHub.ImportJsonPath);
            // The image path is rebuilt from the import JSON location; it must match where the
            // exported PNGs sit or the file check below fails.
            string unityAssetPath = Path.Combine(imagesFolderPath, fileName);
            // Ensure path separators are consistent for AssetDatabase.LoadAssetAtPath
            unityAssetPath = NormalizePathSeparators(unityAssetPath);


            // Determine Addressables Key/ Address (usually the filename without extension)
            // Use Path.GetFileNameWithoutExtension
            var assetKeyAndAddress = Path.GetFileNameWithoutExtension(fileName);

            // --- Add asset to Unity Editor and Addressables ---

            if (File.Exists(unityAssetPath)) // Use System.IO.File.Exists
            {
                // Load the asset to ensure it exists and is correctly typed (optional)
                var loadedAsset = AssetDatabase.LoadAssetAtPath<UnityEngine.Object>(unityAssetPath);
                // File presence alone is not enough: the asset must also be imported by the
                // AssetDatabase before it is registered anywhere.
                if (loadedAsset != null) // Check if loaded successfully
                {
                    // An empty or null localization table name selects the plain Addressables
                    // route; any other value routes the image through the localized asset table
                    // instead, never both.
                    if (string.IsNullOrEmpty(dataHub.LocalizationImageTableName))
                    {
                        // The group name is passed both as the group and as the label argument.
                        AddressablesUtility.AddAssetToAddressables(unityAssetPath, dataHub.AddressablesGroupName, assetKeyAndAddress, dataHub.AddressablesGroupName);

                        var assetConnector = new DataConnector_AddressableAsset(
                              assetKeyAndAddress,
                              dataHub.AddressablesGroupName,
                              assetKeyAndAddress);
                        dataHub.DataHub.AddConnector(assetConnector);
                    }
                    else
                    {
                        // Add to Localization Asset Table
                        LocalizationUtility.AddOrUpdateAssetTableEntry(dataHub.LocalizationImageTableName, assetKeyAndAddress, loadedAsset, true, null, null);

                        // The GUID is looked up after the table entry is added, and the table name
                        // is reused as the Addressables label.
                        var guid = AssetDatabase.AssetPathToGUID(unityAssetPath);
                        // Add to Addressables Label
                        AddressablesUtility.AddLabelToAsset(guid, dataHub.LocalizationImageTableName);

                        var assetConnector = new DataConnector_CollectionKey(
                            assetKeyAndAddress,
                            dataHub.LocalizationImageTableName,
                            assetKeyAndAddress);
                        dataHub.DataHub.AddConnector(assetConnector);
                    }
                }
                else
                {
                    UnityEngine.Debug.LogWarning("[SELBETIA Importer] Could not load image asset into Unity Editor: " + unityAssetPath);
                }
            }
            else
            {
                // A missing file only logs a warning; the UXML element and the background-image
                // style are still generated below.
                UnityEngine.Debug.LogWarning("[SELBETIA Importer] Image file not found: " + unityAssetPath);
            }
            // --- End asset handling ---


            // --- Construct the UXML element and its style ---

            // Build the image path relative to the export path
            string relativeImagePath = NormalizePathSeparators(Path.Combine(Path.GetRelativePath(dataHub.ExportPath, imagesFolderPath), fileName));

            // Add the background-image style property to the accumulated styles
            accumulatedStyles.Add(StyleName.backgroundImage + relativeImagePath + UssUrlSuffix);

            // Combine all accumulated styles into a single style string
            var combinedStyle = string.Join(Semicolon, accumulatedStyles.Where(s => !string.IsNullOrEmpty(s))); // Filter out empty strings

            // Return the processed node result
            return new UxmlProcessResult
            {
                TagName = UIToolkitClassIdentifiers.Image, // Use an Image element to display the background image
                Style = combinedStyle,                     // Apply the combined style
                DataConnector = assetKeyAndAddress
            };
        }
        #region Utility

        static string GetBaseFrameMixin(LayerParameters_DefaultFrameMixin obj)
        {
            if (obj == null) return string.Empty;
            // Unwraps the default frame mixin and delegates to the base-frame overload; a null at
            // either level gives an empty string.
            return GetBaseFrameMixin(obj.baseFrameMixin);
        }


        static string GetBaseFrameMixin(LayerParameters_BaseFrameMixin obj)
        {
            if (obj == null) return string.Empty;

            List<string> styles = new();
            var bool_hasSceneNodeMixin = obj.sceneNodeMixin != null;
            var bool_hasLayoutMixin = obj.layoutMixin != null;
            var bool_hasAutoLayoutMixin = obj.autoLayoutMixin != null;
            var bool_hasGeometryMixin = obj.geometryMixin != null;
            var bool_hasBlendMixin = obj.blendMixin != null;
            var bool_hasCornerMixin = obj.cornerMixin != null;
            var bool_hasRectangleCornerMixin = obj.rectangleCornerMixin != null;


            if (bool_hasSceneNodeMixin)
            {
                styles.Add(GetSceneNodeMixin(obj.sceneNodeMixin));
            }

            if (bool_hasLayoutMixin)
            {
                styles.Add(StyleName.position);
                styles.Add(GetLayoutMixinAbsolute(obj.layoutMixin));
            }

            if (bool_hasAutoLayoutMixin)
            {
                styles.Add(GetAutoLayoutMixin(obj.autoLayoutMixin));
            }

            if (bool_hasGeometryMixin)
            {
                // Default options are used here, so geometry output may differ from the image
                // path, which sets NeedsTransparent.
                styles.Add(GetGeometryMixinJoined(obj.geometryMixin, new()));
            }

            if (bool_hasBlendMixin)
            {
                styles.Add(GetBlendMixin(obj.blendMixin));
            }

            if (bool_hasCornerMixin)
            {
                styles.Add(GetCornerMixin(obj.cornerMixin));
            }

            if (bool_hasRectangleCornerMixin)
            {
                styles.Add(GetRectangleCornerMixin(obj.rectangleCornerMixin));
            }

            // Empty fragments are filtered before joining so absent or empty mixins leave no stray
            // separators.
            var result = string.Join(Semicolon, styles.Where(n => !string.IsNullOrEmpty(n)));
            return result;
        }

        public static List<XElement> FindElementsInNamespaces(XDocument uxmlDoc, List<XNamespace> targetNamespaces)
        {
            try
            {
                // Find all element nodes within the document whose tag name matches one of the namespaces found in the SSOT
                return uxmlDoc.Descendants() // Get all descendant elements
                                             // Filter elements whose namespace is included in the targetNamespaces list
                               .Where(element => targetNamespaces.Contains(element.Name.Namespace))
                               .ToList(); // Convert to a list
            }
            catch (XmlException xmlEx)
            {
                // XML and general errors are both rewrapped as JsonParser_Exception, with the
                // original exception kept as the inner exception.
                throw new JsonParser_Exception("Failed to parse UXML document: " + xmlEx.Message, xmlEx);
            }
            catch (Exception ex)
            {
                throw new JsonParser_Exception("An error occurred during parsing or processing: " + ex.Message, ex);
            }
        }


        static string GetCornerMixin(LayerParameters_CornerMixin obj)
        {
            // Missing mixin or missing cornerRadius gives an explicit zero radius instead of an
            // empty style.
            if (obj == null || obj.cornerRadius == null) return StyleName.border_radius_0px;
            return StyleName.border_radius +
                FormatDoubleToCssPx(obj.cornerRadius.Value) +
                PixelUnit;
        }

        // Properties of LayerParameters_MinimalBlendMixin
        static string GetBlendMixin(LayerParameters_MinimalBlendMixin obj)
        {
            // Missing opacity resolves to the full-opacity style rather than being left out, so
            // every caller of this method always contributes an opacity entry.
            if (obj == null || obj.opacity == null) return StyleName.opacity_100;
            return StyleName.opacity +
                obj.opacity.Value.ToString(NumberFormat_General, CultureInfo.InvariantCulture) +
                SuffixForOpacity;
        }

        static string GetDimensionAndPositionMixin(LayerParameters_DimensionAndPositionMixin obj)
        {
            if (obj == null) return string.Empty;

            List<string> styles = new();
            var bool_hasX = obj.tx != null;
            var bool_hasY = obj.ty != null;
            var bool_hasWidth = obj.width != null;
            var bool_hasHeight = obj.height != null;
            // We hope left to be included to be absolutely-positioned.
            // Left is included to be a value even when SceneNodeMixins:visible_false.
            if (bool_hasX) styles.Add(StyleName.left + FormatDoubleToCssPx(obj.tx!.Value) + PixelUnit);
            // Same as above, we hope top to be included to be absolutely-positioned.
            if (bool_hasY) styles.Add(StyleName.top + FormatDoubleToCssPx(obj.ty!.Value) + PixelUnit);
            // Width and height are emitted independently; a missing one is simply left out rather
            // than defaulted.
            if (bool_hasWidth) styles.Add(StyleName.width + FormatDoubleToCssPx(obj.width!.Value) + PixelUnit);
            if (bool_hasHeight) styles.Add(StyleName.height + FormatDoubleToCssPx(obj.height!.Value) + PixelUnit);

            string result = string.Join(Semicolon, styles);

            return result;
        }
        // Recommended: Synchronous method to normalize path separators to forward slashes '/' for cross-platform compatibility
        internal static string NormalizePathSeparators(string? path)
        {
            if (path == null)
            {
                // Null passes through unchanged, so callers must handle a null result.
                return null;
            }
            // Using Path.DirectorySeparatorChar is more robust if needed, but '/' works for Unity.
            return path.Replace('\\', '/');
        }

        static Vector2 GetPositionLeftTopInParent_AddMixin(LayerParameters_DimensionAndPositionMixin obj)
        {
            // Casts tx and ty with a null-forgiving operator, so a non-null mixin whose tx or ty
            // is null throws when cast; a null mixin yields the origin (0, 0).
            var value = obj == null ? Vector2.Zero : new Vector2((float)obj.tx!, (float)obj.ty!);
            return value;
        }

        static string GetDefaultShapeMixin(LayerParameters_DefaultShapeMixin obj, StyleGenerationOptions options)
        {
            if (obj == null) return string.Empty;

            List<string> styles = new();
            var bool_hasSceneNodeMixin = obj.sceneNodeMixin != null;
            var bool_hasLayoutMixin = obj.layoutMixin != null;
            var bool_hasGeometryMixin = obj.geometryMixin != null;
            var bool_hasBlendMixin = obj.blendMixin != null;

            if (bool_hasSceneNodeMixin)
            {
                styles.Add(GetSceneNodeMixin(obj.sceneNodeMixin));
            }

            if (bool_hasLayoutMixin)
            {
                styles.Add(StyleName.position);
                styles.Add(GetLayoutMixinAbsolute(obj.layoutMixin));
            }

            if (bool_hasGeometryMixin)
            {
                styles.Add(GetGeometryMixinJoined(obj.geometryMixin, options));
            }

            if (bool_hasBlendMixin)
            {
                styles.Add(GetBlendMixin(obj.blendMixin));
            }

            // Empty fragments are filtered out so only present mixins contribute to the joined
            // style.
            var result = string.Join(Semicolon, styles.Where(n => !string.IsNullOrEmpty(n)));
            return result;
        }

        #endregion
    }
}
