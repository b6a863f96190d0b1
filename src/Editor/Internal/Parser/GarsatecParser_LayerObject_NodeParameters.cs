/*
 * Node parameter classes, one per layer kind, built from the mixin records. Frames, components and
 * instances share a single default frame mixin through LayerNode_FrameBase. Visual and text nodes
 * share shape mixins through LayerNode_ShapeBase. Sections and groups hold their mixins directly.
 */
using System;

namespace FigmaToUnityUiToolKit.Editor.Internal.Parser
{
    /// <summary>
    /// Empty base that lets all node kinds be handled as one type.
    /// </summary>
    internal class LayerNodeBase
    {
    }

    internal class LayerNode_SectionNode : LayerNodeBase
    {
        public LayerParameters_MinimalFillsMixin minimalFillsMixin { get; set; }
        public LayerParameters_OpaqueNodeMixin opaqueNodeMixin { get; set; }
        public LayerParameters_AspectRatioLockMixin aspectRatioLockMixin { get; set; }
    }

    /// <summary>
    /// A group keeps its mixins at top level instead of inside a frame mixin, so the same setting
    /// sits one level shallower than on a frame.
    /// </summary>
    internal class LayerNode_GroupNode : LayerNodeBase, ISceneNodeMixinProvider, IBlendMixinProvider, ILayoutMixinProvider, IAspectRatioLockMixinProvider
    {
        public LayerParameters_SceneNodeMixin sceneNodeMixin { get; set; }
        public LayerParameters_ReactionMixin reactionMixin { get; set; }
        public LayerParameters_BlendMixin blendMixin { get; set; }
        public LayerParameters_LayoutMixin layoutMixin { get; set; }
        public LayerParameters_AspectRatioLockMixin aspectRatioLockMixin { get; set; }
    }

    internal abstract class LayerNode_FrameBase : LayerNodeBase
    {
        public LayerParameters_DefaultFrameMixin defaultFrameMixin { get; set; }
    }

    internal class LayerNode_FrameNode : LayerNode_FrameBase
    {
    }

    internal class LayerNode_ComponentNode : LayerNode_FrameBase
    {
        public LayerParameters_VariantMixin variantMixin { get; set; }
        public String componentName { get; set; }
        public String componentID { get; set; }
        public String componentParentName { get; set; }
        public String componentParentID { get; set; }
    }

    /// <summary>
    /// Embeds a full LayerNode_ComponentNode, so component name and ID are read through
    /// componentNode; button stays null when absent.
    /// </summary>
    internal class LayerNode_InstanceNode : LayerNode_FrameBase
    {
        public LayerParameters_VariantMixin variantMixin { get; set; }
        public LayerNode_ComponentNode componentNode { get; set; }
        public bool? button { get; set; }
    }

    internal abstract class LayerNode_ShapeBase : LayerNodeBase, IConstraintMixinProvider, IAspectRatioLockMixinProvider
    {
        public LayerParameters_DefaultShapeMixin defaultShapeMixin { get; set; }
        public LayerParameters_ConstraintMixin constraintMixin { get; set; }
        public LayerParameters_AspectRatioLockMixin aspectRatioLockMixin { get; set; }
    }


    internal class LayerNode_VisualNode : LayerNode_ShapeBase
    {
        public LayerParameters_CornerMixin cornerMixin { get; set; }
        public LayerParameters_RectangleCornerMixin rectangleCornerMixin { get; set; }
        public LayerParameters_IndividualStrokesMixin individualStrokesMixin { get; set; }

        /// <summary>
        /// Not nullable, so a missing key reads as false; visible stays null instead and is
        /// separate from sceneNodeMixin.visible.
        /// </summary>
        public bool isVisualNode { get; set; }
        public bool? visible { get; set; }
    }

    /// <summary>
    /// Text styling sits in nonResizableTextMixin, while alignment, resize, truncation and line
    /// limit are direct fields.
    /// </summary>
    internal class LayerNode_TextNode : LayerNode_ShapeBase
    {
        public LayerParameters_NonResizableTextMixin nonResizableTextMixin { get; set; }
        public String textAlignHorizontal { get; set; }
        public String textAlignVertical { get; set; }
        public String textAutoResize { get; set; }
        public String textTruncation { get; set; }
        public int? maxLines { get; set; }
        public bool? autoRename { get; set; }
        public String textStyleId { get; set; }
    }
}
