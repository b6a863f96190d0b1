/*
 * Defines the mixin records that make up a layer's parameters, each a small bag of properties for
 * one group of design-tool attributes. Larger mixins nest smaller ones, so a frame's fill colors
 * sit at baseFrameMixin.geometryMixin.minimalFillsMixin.fills. Numbers and flags are nullable so
 * that a key missing from the JSON stays null instead of reading as zero or false. Enum-like
 * settings stay raw strings.
 */
using System;
using System.Collections.Generic;

namespace FigmaToUnityUiToolKit.Editor.Internal.Parser
{
    internal class LayerPaint
    {
        public String type { get; set; }
        public int indexInFigma { get; set; }
    }

    /// <summary>
    /// Lists of fills and strokes are typed as this class, so every paint in them is read with
    /// color, visible and opacity, which stay null when the JSON lacks them.
    /// </summary>
    internal class LayerPaint_Solid : LayerPaint
    {
        public RGB color { get; set; }
        public bool? visible { get; set; }
        public float? opacity { get; set; }
    }

    /// <summary>
    /// Groups all paints of a stroke with one shared weight, alignment and join; per-side weights
    /// are kept separately in LayerParameters_IndividualStrokesMixin.
    /// </summary>
    internal class LayerStroke
    {
        public List<LayerPaint_Solid> strokes { get; set; }
        public float? strokeWeight { get; set; }
        public String strokeAlign { get; set; }
        public String strokeJoin { get; set; }
    }

    /// <summary>
    /// Pairs a child-side record (layoutAlign, layoutGrow, layoutPositioning) with a container-side
    /// record (layoutMode, padding, spacing).
    /// </summary>
    internal class InferredAutoLayoutResult
    {
        public LayerParameters_AutoLayoutChildrenMixin AutoLayoutChildrenMixin { get; set; }
        public LayerParameters_AutoLayoutMixin AutoLayoutMixin { get; set; }
    }

    /// <summary>
    /// A number with its unit kept as a string, shared by letter spacing, line height and
    /// decoration offset and thickness; value is null when absent.
    /// </summary>
    internal class LayerParameters_Text_Decoration
    {
        public float? value { get; set; }
        public String unit { get; set; }
    }

    internal class LayerParameters_Text_HyperLink
    {
        public String value { get; set; }
        public String type { get; set; }
    }

    internal class LayerParameters_Text_Font
    {
        public String family { get; set; }
        public String style { get; set; }
    }

    internal class LayerParameters_IndividualStrokesMixin
    {
        public float? strokeTopWeight { get; set; }
        public float? strokeBottomWeight { get; set; }
        public float? strokeLeftWeight { get; set; }
        public float? strokeRightWeight { get; set; }
    }

    /// <summary>
    /// Holds both the x/y and tx/ty pairs, plus the size with its min and max bounds; each is null
    /// when not exported.
    /// </summary>
    internal class LayerParameters_DimensionAndPositionMixin
    {
        public float? x { get; set; }
        public float? y { get; set; }
        public float? tx { get; set; }
        public float? ty { get; set; }
        public float? width { get; set; }
        public float? height { get; set; }
        public float? minWidth { get; set; }
        public float? maxWidth { get; set; }
        public float? minHeight { get; set; }
        public float? maxHeight { get; set; }
    }

    internal class LayerParameters_ConstraintMixin
    {
        public String horizontal { get; set; }
        public String vertical { get; set; }
    }

    internal class LayerParameters_MinimalFillsMixin
    {
        public List<LayerPaint_Solid> fills { get; set; }
    }

    internal class LayerParameters_MinimalStrokesMixin
    {
        public LayerStroke stroke { get; set; }
    }

    internal class LayerParameters_AspectRatioLockMixin
    {
        public Vector targetAspectRatio { get; set; }
    }

    internal class LayerParameters_MinimalBlendMixin
    {
        public float? opacity { get; set; }
        public String blendMode { get; set; }
    }

    /// <summary>
    /// A single radius for all corners; LayerParameters_RectangleCornerMixin holds per-corner
    /// radii, and frames and visual nodes carry both.
    /// </summary>
    internal class LayerParameters_CornerMixin
    {
        public float? cornerRadius { get; set; }
    }

    internal class LayerParameters_RectangleCornerMixin
    {
        public float? topLeftRadius { get; set; }
        public float? topRightRadius { get; set; }
        public float? bottomLeftRadius { get; set; }
        public float? bottomRightRadius { get; set; }
    }

    internal class LayerParameters_AutoLayoutChildrenMixin
    {
        public String layoutAlign { get; set; }
        public float? layoutGrow { get; set; }
        public String layoutPositioning { get; set; }
    }

    /// <summary>
    /// Container settings for auto layout: direction, wrapping, padding given both per side and per
    /// axis, and alignment and spacing on the primary and counter axes.
    /// </summary>
    internal class LayerParameters_AutoLayoutMixin
    {
        public String layoutMode { get; set; }
        public string layoutWrap { get; set; }
        public float? paddingLeft { get; set; }
        public float? paddingRight { get; set; }
        public float? paddingTop { get; set; }
        public float? paddingBottom { get; set; }
        public float? horizontalPadding { get; set; }
        public float? verticalPadding { get; set; }
        public String primaryAxisSizingMode { get; set; }
        public String counterAxisSizingMode { get; set; }
        public String primaryAxisAlignItems { get; set; }
        public String counterAxisAlignItems { get; set; }
        public String counterAxisAlignContent { get; set; }
        public float? itemSpacing { get; set; }
        public float? counterAxisSpacing { get; set; }
        public bool? itemReverseZIndex { get; set; }
        public bool? strokesIncludedInLayout { get; set; }
    }

    /// <summary>
    /// Text styling for a text node: paragraph and list spacing, font, case, decorations, letter
    /// spacing, line height, hyperlink and the characters themselves.
    /// </summary>
    internal class LayerParameters_NonResizableTextMixin
    {
        public float? paragraphIndent { get; set; }
        public float? paragraphSpacing { get; set; }
        public float? listSpacing { get; set; }
        public bool? hangingPunctuation { get; set; }
        public bool? hangingList { get; set; }
        public float? fontSize { get; set; }
        public LayerParameters_Text_Font fontName { get; set; }
        public int? fontWeight { get; set; }
        public String textCase { get; set; }
        public String textDecoration { get; set; }
        public String textDecorationStyle { get; set; }
        public LayerParameters_Text_Decoration textDecorationOffset { get; set; }
        public LayerParameters_Text_Decoration textDecorationThickness { get; set; }
        /// <summary>
        /// Typed as object, so Newtonsoft.Json stores whatever JSON appears here: a JToken for
        /// objects and arrays, or a plain value otherwise.
        /// </summary>
        public object textDecorationColor { get; set; }
        public LayerParameters_Text_Decoration letterSpacing { get; set; }
        public LayerParameters_Text_Decoration lineHeight { get; set; }
        public LayerParameters_Text_HyperLink hyperlink { get; set; }
        public String characters { get; set; }
    }

    internal class LayerParameters_FramePrototypingMixin
    {
        public String overflowDirection { get; set; }
        public int? numberOfFixedChildren { get; set; }
    }

    internal class LayerParameters_VariantMixin
    {
        /// <summary>
        /// Maps each variant property name to its selected value, both as strings.
        /// </summary>
        public Dictionary<String, String> variantProperties { get; set; }
    }

    /// <summary>
    /// Wraps the minimal blend record (opacity and blend mode) together with the mask flag.
    /// </summary>
    internal class LayerParameters_BlendMixin
    {
        public LayerParameters_MinimalBlendMixin minimalBlendMixin { get; set; }
        public bool? isMask { get; set; }
    }

    internal class LayerParameters_SceneNodeMixin
    {
        public LayerParameters_ExplicitVariableModesMixin explicitVariableModesMixin { get; set; }
        public bool? visible { get; set; }
        public bool? locked { get; set; }
    }

    /// <summary>
    /// Carries layoutAlign, layoutGrow and layoutPositioning both inside autoLayoutChildrenMixin
    /// and as its own fields, so the same setting can arrive in either place.
    /// </summary>
    internal class LayerParameters_LayoutMixin
    {
        public LayerParameters_DimensionAndPositionMixin dimensionAndPositionMixin { get; set; }
        public LayerParameters_AutoLayoutChildrenMixin autoLayoutChildrenMixin { get; set; }
        public float? rotation { get; set; }
        public string layoutAlign { get; set; }
        public float? layoutGrow { get; set; }
        public string layoutPositioning { get; set; }
    }

    /// <summary>
    /// Fills and strokes each sit in their own nested mixin, so a stroke weight is reached through
    /// minimalStrokesMixin.stroke.strokeWeight.
    /// </summary>
    internal class LayerParameters_GeometryMixin
    {
        public LayerParameters_MinimalFillsMixin minimalFillsMixin { get; set; }
        public LayerParameters_MinimalStrokesMixin minimalStrokesMixin { get; set; }
        public String strokeCap { get; set; }
        public float? strokeMiterLimit { get; set; }
    }

    internal class LayerParameters_DefaultFrameMixin
    {
        public LayerParameters_BaseFrameMixin baseFrameMixin { get; set; }
        public LayerParameters_FramePrototypingMixin framePrototypingMixin { get; set; }
    }

    /// <summary>
    /// Scene flags and geometry with no fills, strokes or layout; a section node reaches its
    /// position through this.
    /// </summary>
    internal class LayerParameters_OpaqueNodeMixin
    {
        public LayerParameters_SceneNodeMixin sceneNodeMixin { get; set; }
        public LayerParameters_DimensionAndPositionMixin dimensionAndPositionMixin { get; set; }
    }

    /// <summary>
    /// Parameters shared by shape-like nodes, the visual and text nodes: scene flags, blending,
    /// fills and strokes, and layout.
    /// </summary>
    internal class LayerParameters_DefaultShapeMixin : ISceneNodeMixinProvider, IBlendMixinProvider, IGeometryMixinProvider, ILayoutMixinProvider
    {
        public LayerParameters_SceneNodeMixin sceneNodeMixin { get; set; }
        public LayerParameters_BlendMixin blendMixin { get; set; }
        public LayerParameters_GeometryMixin geometryMixin { get; set; }
        public LayerParameters_LayoutMixin layoutMixin { get; set; }
    }

    /// <summary>
    /// The fullest parameter set, reached from frames, components and instances through
    /// LayerParameters_DefaultFrameMixin, holding scene, geometry, corner, blend, constraint,
    /// layout, stroke, auto-layout and aspect-ratio mixins.
    /// </summary>
    internal class LayerParameters_BaseFrameMixin : ISceneNodeMixinProvider,
        IGeometryMixinProvider,
        ICornerMixinProvider,
        IRectangleCornerMixinProvider,
        IBlendMixinProvider,
        IConstraintMixinProvider,
        ILayoutMixinProvider,
        IAutoLayoutMixinProvider,
        IAspectRatioLockMixinProvider
    {
        public LayerParameters_SceneNodeMixin sceneNodeMixin { get; set; }
        public LayerParameters_GeometryMixin geometryMixin { get; set; }
        public LayerParameters_CornerMixin cornerMixin { get; set; }
        public LayerParameters_RectangleCornerMixin rectangleCornerMixin { get; set; }
        public LayerParameters_BlendMixin blendMixin { get; set; }
        public LayerParameters_ConstraintMixin constraintMixin { get; set; }
        public LayerParameters_LayoutMixin layoutMixin { get; set; }
        public LayerParameters_IndividualStrokesMixin individualStrokesMixin { get; set; }
        public LayerParameters_AutoLayoutMixin autoLayoutMixin { get; set; }
        public LayerParameters_AspectRatioLockMixin aspectRatioLockMixin { get; set; }
        /// <summary>
        /// These object-typed fields take any JSON shape without a matching class;
        /// inferredAutoLayout is not read as InferredAutoLayoutResult.
        /// </summary>
        public object inferredAutoLayout { get; set; }
        public object layoutGrids { get; set; }
        public string gridStyleId { get; set; }
        public object clipsContent { get; set; }
        public object guides { get; set; }
    }

    /// <summary>
    /// Has no members, so no properties under a reaction key are kept on this object when it is
    /// read.
    /// </summary>
    internal class LayerParameters_ReactionMixin
    {
    }

    internal class LayerParameters_ExplicitVariableModesMixin
    {
        public Dictionary<string, string> explicitVariableModes { get; set; }
    }
}
