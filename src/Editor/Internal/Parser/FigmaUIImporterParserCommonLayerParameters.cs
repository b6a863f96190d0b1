/*
 * Declares nine internal interfaces, each exposing one readable and writable property that holds a
 * single LayerParameters_ mixin object. One class can implement any combination of them, and code
 * can then get or replace each group through the interface alone.
 */
using Newtonsoft.Json.Linq;

namespace FigmaToUnityUiToolKit.Editor.Internal.Parser
{
    internal interface ISceneNodeMixinProvider
    {
        LayerParameters_SceneNodeMixin sceneNodeMixin { get; set; }
    }

    internal interface IGeometryMixinProvider
    {
        LayerParameters_GeometryMixin geometryMixin { get; set; }
    }

    internal interface ILayoutMixinProvider
    {
        LayerParameters_LayoutMixin layoutMixin { get; set; }
    }

    internal interface ICornerMixinProvider
    {
        LayerParameters_CornerMixin cornerMixin { get; set; }
    }

    internal interface IAspectRatioLockMixinProvider
    {
        LayerParameters_AspectRatioLockMixin aspectRatioLockMixin { get; set; }
    }

    /// <summary>
    /// Kept separate from ICornerMixinProvider, so a type can expose either corner property, both,
    /// or neither.
    /// </summary>
    internal interface IRectangleCornerMixinProvider
    {
        LayerParameters_RectangleCornerMixin rectangleCornerMixin { get; set; }
    }

    internal interface IAutoLayoutMixinProvider
    {
        LayerParameters_AutoLayoutMixin autoLayoutMixin { get; set; }
    }

    internal interface IBlendMixinProvider
    {
        LayerParameters_BlendMixin blendMixin { get; set; }
    }

    internal interface IConstraintMixinProvider
    {
        LayerParameters_ConstraintMixin constraintMixin { get; set; }
    }
}
