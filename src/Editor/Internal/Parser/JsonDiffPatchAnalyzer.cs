using System; // For string comparison
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq; // For LINQ to JSON
using UnityEngine;

namespace FigmaToUnityUiToolKit.Editor.Internal.Parser
{
    internal class JsonDiffPatchAnalyzer
    {
        public enum DiffChangeType
        {
            Added,      // New element was added: { key: [value] }
            Deleted,    // Element was deleted: { key: [oldValue, 0, 0] }  
            Modified,   // Value changed: { key: [oldValue, newValue] }
            Moved,      // Element moved (typically shows as deleted + added)
            NestedObjectOrArrayChange // Truncated or complex nested structure change: { _t: "a", "key": ... }
        }

        /// <summary>
        /// Only the fields that fit the Type are set; OldValue stays null for Added, and NewValue
        /// stays null for Deleted.
        /// </summary>
        public class DiffChange
        {
            public string Path { get; set; }
            public DiffChangeType Type { get; set; }
            public JToken OldValue { get; set; } // Original value, if applicable
            public JToken NewValue { get; set; } // New value, if applicable


            public override string ToString()
            {
                return Type switch
                {
                    DiffChangeType.Added => $"[ADD] Path: {Path}, Value: {NewValue}",
                    DiffChangeType.Deleted => $"[DEL] Path: {Path}, OldValue: {OldValue}",
                    DiffChangeType.Modified => $"[MOD] Path: {Path}, OldValue: {OldValue}, NewValue: {NewValue}",
                    DiffChangeType.Moved => $"[MOVE] Path: {Path} (May appear as Delete + Add if identity changed)",
                    DiffChangeType.NestedObjectOrArrayChange => $"[NESTED_CHGON] Path: {Path}",
                    _ => $"[UNKNOWN] Path: {Path}"
                };
            }
        }

        /// <summary>
        /// Analyzes a JToken representing a jsondiffpatch formatted diff and translates it into a structured list of changes.
        /// </summary>
        /// <param name="diffJson">The JToken of the 'diff' block from jsondiffpatch.</param>
        /// <returns>A list of detailed changes.</returns>
        public List<DiffChange> AnalyzeDiff(JToken diffJson)
        {
            var changes = new List<DiffChange>();
            // All the public Analyze methods run the same traversal from an empty root path. A
            // null or JSON-null diff gives an empty list.
            TraverseDiffInternal(diffJson, "", changes);
            return changes;
        }

        /// <summary>
        /// Analyzes a JToken representing a jsondiffpatch formatted diff for comparing figma.json files.
        /// </summary>
        /// <param name="diffJson">The JToken of the 'diff' block from jsondiffpatch comparing two figma.json files.</param>
        /// <returns>A list of detailed changes.</returns>
        public List<DiffChange> AnalyzeFigmaJsonDiff(JToken diffJson)
        {
            var changes = new List<DiffChange>();
            TraverseDiffInternal(diffJson, "", changes);
            return changes;
        }

        /// <summary>
        /// Analyzes a JToken representing a jsondiffpatch formatted diff for comparing styles.json files.
        /// </summary>
        /// <param name="diffJson">The JToken of the 'diff' block from jsondiffpatch comparing two styles.json files.</param>
        /// <returns>A list of detailed changes.</returns>
        public List<DiffChange> AnalyzeStylesJsonDiff(JToken diffJson)
        {
            var changes = new List<DiffChange>();
            TraverseDiffInternal(diffJson, "", changes);
            return changes;
        }

        /// <summary>
        /// Analyzes a JToken representing a jsondiffpatch formatted diff of further JSON files.
        /// </summary>
        /// <param name="diffJson">The JToken of the 'diff' block from jsondiffpatch.</param>
        /// <returns>A list of detailed changes.</returns>
        public List<DiffChange> AnalyzeJsonDiff(JToken diffJson)
        {
            var changes = new List<DiffChange>();
            TraverseDiffInternal(diffJson, "", changes);
            return changes;
        }

        /// <summary>
        /// Paths build up during recursion, with dots for properties and brackets for array
        /// indices, e.g. "children[3].name". Each change is added to the caller's list in the order
        /// it is met.
        /// </summary>
        private void TraverseDiffInternal(JToken diffToken, string currentPath, List<DiffChange> changes)
        {
            if (diffToken == null || diffToken.Type == JTokenType.Null)
            {
                return;
            }

            // Only arrays and objects are handled; a bare primitive at any level adds nothing.
            if (diffToken is JArray diffArray)
            {
                if (diffArray.Count == 1) // Added: [newValue]
                {
                    // Only add if the value is not null (explicit null additions in diff might be odd)
                    if (diffArray[0] != null && diffArray[0].Type != JTokenType.Null)
                    {
                        changes.Add(new DiffChange { Path = currentPath, Type = DiffChangeType.Added, NewValue = diffArray[0] });
                    }
                }
                else if (diffArray.Count == 2) // Modified: [oldValue, newValue]
                {
                    JToken oldValue = diffArray[0];
                    JToken newValue = diffArray[1];

                    // A two-element pair counts as modified unless one of the numeric checks below
                    // clears it.
                    bool isReallyModified = true;
                    // Check for float rounding issues if both are floats
                    if (oldValue.Type == JTokenType.Float && newValue.Type == JTokenType.Float)
                    {
                        // Values go through float first, so digits past float precision are lost
                        // before rounding; the rounded results are then compared as doubles.
                        float oldFloat = oldValue.Value<float>();
                        float newFloat = newValue.Value<float>();
                        // Compare rounded values
                        if (System.Math.Round(oldFloat, 3) == System.Math.Round(newFloat, 3))
                        {
                            isReallyModified = false;
                        }
                    }
                    else if ((oldValue.Type == JTokenType.Integer && newValue.Type == JTokenType.Float) || (oldValue.Type == JTokenType.Float && newValue.Type == JTokenType.Integer))
                    {
                        double oldDouble = oldValue.Value<double>();
                        double newDouble = newValue.Value<double>();
                        // Mixed integer and float pairs are compared exactly, with no rounding, so
                        // 5 and 5.0 are skipped but 5 and 5.0004 are still reported.
                        if (oldDouble == newDouble)
                        {
                            isReallyModified = false;
                        }
                    }

                    if (isReallyModified)
                    {
                        changes.Add(new DiffChange { Path = currentPath, Type = DiffChangeType.Modified, OldValue = oldValue, NewValue = newValue });
                    }
                }
                else if (diffArray.Count == 3 && diffArray[1].Type == JTokenType.Integer && (int)diffArray[1] == 0 && diffArray[2].Type == JTokenType.Integer && (int)diffArray[2] == 0) // Deleted: [oldValue, 0, 0]
                {
                    changes.Add(new DiffChange { Path = currentPath, Type = DiffChangeType.Deleted, OldValue = diffArray[0] });
                }

            }
            else if (diffToken is JObject diffObject) // Recursive diffs or _t:"a" array diffs
            {
                // The "_t": "a" marker is what tells an array diff apart from an object diff, and
                // the marker itself is never treated as a change.
                bool isArrayDiff = diffObject.ContainsKey("_t") && diffObject["_t"].ToString() == "a";

                if (isArrayDiff)
                {
                    // Iterate through properties for array diffs (_index, index, _index_movedTo_newIndex)
                    foreach (var prop in diffObject.Properties())
                    {
                        if (prop.Name == "_t") continue; // Skip the _t marker itself

                        string itemPath;
                        // The leading underscore is stripped, so an entry keyed by an old index
                        // and one keyed by a new index share the same bracket path form, e.g. "_2"
                        // and "2" both become "[2]".
                        if (prop.Name.StartsWith("_")) // _ItemIndex (deleted or moved_from)
                        {
                            itemPath = $"{currentPath}[{prop.Name.Substring(1)}]";
                        }
                        else if (int.TryParse(prop.Name, out int _)) // ItemIndex (modified)
                        {
                            itemPath = $"{currentPath}[{prop.Name}]";
                        }
                        else // Should not happen in strict _t: "a" array diff, but good to handle defensively if path derived from object props.
                        {
                            // Non-index keys fall back to the dotted property path, the same form
                            // used for ordinary objects.
                            itemPath = string.IsNullOrEmpty(currentPath) ? prop.Name : $"{currentPath}.{prop.Name}";
                        }

                        TraverseDiffInternal(prop.Value, itemPath, changes);
                    }
                }
                else // General Object Diff
                {
                    foreach (var prop in diffObject.Properties())
                    {
                        // The root path is empty, so top-level keys get no leading dot, e.g.
                        // "name" and then "name.fills".
                        string propPath = string.IsNullOrEmpty(currentPath) ? prop.Name : $"{currentPath}.{prop.Name}";
                        TraverseDiffInternal(prop.Value, propPath, changes);
                    }
                }
            }
        }
    }
}
