/*
 * Pairs a flattened list of parsed layers with a separate list of visual-node layers.
 */
using System.Collections.Generic;

namespace FigmaToUnityUiToolKit.Editor.Internal.Parser
{
    internal class SceneData
    {
        public List<LayerObject> flattenLayers { get; set; }
        public List<LayerObject> visualNode { get; set; }
    }
}
