/*
 * Plain value types for parsed layers: LayerObject adds nothing to LayerObjectBase, Transform
 * holds a matrix as nested rows, and RGBA extends RGB with an alpha channel.
 */
using System.Collections.Generic;

namespace FigmaToUnityUiToolKit.Editor.Internal.Parser
{
    internal class LayerObject : LayerObjectBase
    {
    }

    internal class Transform
    {
        public List<List<float>> Matrix { get; set; }
    }

    internal class Vector
    {
        public float x { get; set; }
        public float y { get; set; }
    }

    internal class RGB
    {
        public float r { get; set; }
        public float g { get; set; }
        public float b { get; set; }
    }

    internal class RGBA : RGB
    {
        public float a { get; set; }
    }
}
