/*
 * Models one exported layer for Newtonsoft.Json: its identity and parent fields, its nesting
 * depth, a tree of child layers beside a list of lightweight child name records, and a separate
 * nullable slot for each node kind's parameters.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace FigmaToUnityUiToolKit.Editor.Internal.Parser
{
    /// <summary>
    /// Carries the same five identifying fields as LayerObjectBase but no parameters or children,
    /// so a child can be listed by name alone.
    /// </summary>
    internal class LayerObject_Names
    {
        public string id { get; set; }
        public string name { get; set; }
        public string type { get; set; }
        public string parentID { get; set; }
        public string parentName { get; set; }
    }

    internal class LayerObjectBase
    {
        public string id { get; set; }
        public string name { get; set; }
        public string type { get; set; }
        public string parentID { get; set; }
        public string parentName { get; set; }
        /// <summary>
        /// Nesting depth in the export; the top-level layers have 1.
        /// </summary>
        public int? depthLevel { get; set; }
        public string hierarchyType { get; set; }
        /// <summary>
        /// Written only when true, so an export without the flag reads back unchanged.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public bool isRoot { get; set; }
        public List<LayerObject_Names> childrenNames { get; set; }
        /// <summary>
        /// Each child is a full LayerObject, so the tree recurses to any depth.
        /// </summary>
        public List<LayerObject> children { get; set; }

        public LayerNode_SectionNode nodeParameters_SectionNode { get; set; }
        public LayerNode_FrameNode nodeParameters_FrameNode { get; set; }
        public LayerNode_GroupNode nodeParameters_GroupNode { get; set; }
        public LayerNode_ComponentNode nodeParameters_ComponentNode { get; set; }
        public LayerNode_InstanceNode nodeParameters_InstanceNode { get; set; }
        public LayerNode_VisualNode nodeParameters_VisualNode { get; set; }
        public LayerNode_TextNode nodeParameters_TextNode { get; set; }

        /// <summary>
        /// Exact, case-sensitive comparison, so a null or differently cased type gives false.
        /// </summary>
        public bool IsGroupNode() => type == "GROUP";
    }
}
