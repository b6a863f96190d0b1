/*
 * Checks three things: the parse of Figma JSON into the scene model, the diff analyzer behind its
 * round-trip check, and the UXML and USS generated from the flattened layers. Parse tests expect a
 * JsonParser_Exception naming the path of an unknown field. Analyzer tests feed diffs, hand-built
 * or made by JsonDiffPatch, and compare the reported change types and paths. Generation tests set
 * up a project and generate, then inspect root elements, element types, data-connector attributes,
 * shared style classes, and the image and font URLs in the USS.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using FigmaToUnityUiToolKit.Editor.Internal.Parser;
using JsonDiffPatchDotNet;
using Newtonsoft.Json.Linq;
using Xunit;

namespace FigmaToUnityUiToolKit.Tests;

/// <summary>The parse with its round-trip check, and the UXML/USS generation from the layers.</summary>
public class ParserTests : EditorTest
{
    /// <summary>
    /// Qualifies element names so a test can assert an element is the UIElements type, not just one
    /// with the same local name.
    /// </summary>
    static readonly XNamespace Ui = "UnityEngine.UIElements";

    /// <summary>
    /// Flattens each reported change to "Type Path" so results compare as plain string arrays.
    /// </summary>
    static string[] Changes(JToken diff) => new JsonDiffPatchAnalyzer().AnalyzeDiff(diff).Select(c => $"{c.Type} {c.Path}").ToArray();

    [Fact]
    public void ParseRefusesAJsonWithAFieldTheModelDoesNotHave()
    {
        var json = Figma(Layer("1:1", "Home", "FRAME", depth: 1, parameters: new { cornerSmoothing = 0.5 }));

        // The message carries the JSON path down to the offending field, here the first layer's
        // cornerSmoothing.
        var error = Assert.Throws<JsonParser_Exception>(() => JsonParser.ParseJson(json));
        Assert.Contains("flattenLayers[0].cornerSmoothing", error.Message);
    }

    [Fact]
    public void ParseAcceptsAFloatTheModelRoundsWithinThreePlaces()
    {
        var json = Figma(Layer("1:1", "Home", "FRAME", depth: 1,
            parameters: new { nodeParameters_FrameNode = new { defaultFrameMixin = new { baseFrameMixin = new { cornerMixin = new { cornerRadius = 0.123456789 } } } } }));

        var scene = JsonParser.ParseJson(json);

        Assert.Equal(0.123456789f, scene.flattenLayers[0].nodeParameters_FrameNode.defaultFrameMixin.baseFrameMixin.cornerMixin.cornerRadius);
    }

    [Fact]
    public void AnalyzerReportsAddedDeletedAndModifiedValuesWithTheirPaths()
    {
        var diff = new JsonDiffPatch().Diff(
            JObject.Parse("""{ "a": 1, "gone": 2, "fill": { "color": "red" } }"""),
            JObject.Parse("""{ "a": 1, "fill": { "color": "blue" }, "new": true }"""));

        // Sorted ordinally because only the set of changes is checked; the unchanged "a" is absent
        // and the nested change is named by a dotted path.
        Assert.Equal(["Added new", "Deleted gone", "Modified fill.color"], Changes(diff).Order(System.StringComparer.Ordinal));
    }

    [Theory]
    [InlineData("1.0001", "1.0004", false)] // floats equal once rounded to three places
    [InlineData("1.001", "1.002", true)]
    [InlineData("5", "5.0", false)]         // an int and a float of the same value
    [InlineData("5", "5.0004", true)]
    public void AnalyzerIgnoresFloatRoundingAndIntFloatPairsOfTheSameValue(string before, string after, bool reported)
    {
        // A two-element array is the diff form of a modified value. Two floats compare after
        // rounding to three places (1.0001 and 1.0004 both give 1.000), while an int and a float
        // are ignored only at the same value: 5 against 5.0004 is reported.
        var diff = new JObject { ["v"] = new JArray(JToken.Parse(before), JToken.Parse(after)) };

        Assert.Equal(reported ? ["Modified v"] : [], Changes(diff));
    }

    [Fact]
    public void AnalyzerPathsIntoArrayDiffsUseTheItemIndex()
    {
        // In this array diff "_t": "a" marks an array, "_0" with trailing 0, 0 deletes original
        // item 0, "1" holds a nested change and "2" with one value adds an item.
        var diff = JObject.Parse("""
            { "layers": { "_t": "a", "_0": [ { "id": "a" }, 0, 0 ], "1": { "name": [ "x", "y" ] }, "2": [ { "id": "c" } ] } }
            """);

        Assert.Equal(["Deleted layers[0]", "Modified layers[1].name", "Added layers[2]"], Changes(diff));
    }

    static string[] RootNames(params object[] layers) =>
        Generate(Figma(layers)).Uxml.Root.Elements().Where(e => e.Name.LocalName != "Style").Select(e => (string)e.Attribute("name")).ToArray();

    [Fact]
    public void RootsAreTheLayersOfDepthLevelOne()
    {
        NewProject();

        // B is not a root though its parent 9:9 is unknown, because depth-one layers exist.
        Assert.Equal(["A", "C"], RootNames(
            Layer("1:1", "A", "FRAME", depth: 1),
            Layer("1:2", "B", "FRAME", depth: 2, parent: "9:9"),
            Layer("1:3", "C", "FRAME", depth: 1)));
    }

    [Fact]
    public void WithoutDepthLevelOneRootsAreTheLayersWhoseParentIsMissingOrUnknown()
    {
        NewProject();

        // C's parent 1:1 exists, so only A, with no parent, and B, with an unknown one, are roots.
        Assert.Equal(["A", "B"], RootNames(
            Layer("1:1", "A", "FRAME"),
            Layer("1:2", "B", "FRAME", parent: "9:9"),
            Layer("1:3", "C", "FRAME", parent: "1:1")));
    }

    [Theory]
    [InlineData("FRAME")]
    [InlineData("GROUP")]
    [InlineData("INSTANCE")]
    [InlineData("RECTANGLE")]
    public void FramesGroupsInstancesAndShapesBecomeVisualElements(string type)
    {
        NewProject();

        var (uxml, _) = Generate(Figma(Layer("1:1", "Layer", type, depth: 1)));

        Assert.Equal(Ui + "VisualElement", Element(uxml, "Layer").Name);
    }

    [Fact]
    public void TextBecomesALabelAndAVisualNodeAnImageBothWithTheirDataConnector()
    {
        NewProject();
        AddLocales("en");

        var (uxml, _) = Generate(HomeJson);

        var title = Element(uxml, "Title");
        Assert.Equal("Label", title.Name.LocalName);
        Assert.Equal("Hello", (string)title.Attribute("text"));
        Assert.Equal("1_2", (string)title.Attribute("data-connector"));
        var logo = Element(uxml, "Logo");
        Assert.Equal(Ui + "Image", logo.Name);
        Assert.Equal("1_4", (string)logo.Attribute("data-connector"));
    }

    [Fact]
    public void ALayerOfAnUnknownTypeStopsTheGenerationNamingTheType()
    {
        NewProject();

        var error = Assert.Throws<JsonParser_Exception>(() => Generate(Figma(Layer("1:1", "Note", "STICKY", depth: 1))));
        Assert.Contains("STICKY", error.Message);
    }

    [Fact]
    public void IdenticalStylesShareOneClassAndDifferentStylesOnSameNamedLayersGetASuffix()
    {
        NewProject();

        // Item and Other both have width 10 and share figma-item; the second Item differs, so it
        // gets figma-item_1.
        var (uxml, uss) = Generate(Figma(Frame("1:1", "Item", 10), Frame("1:2", "Item", 20), Frame("1:3", "Other", 10)));

        Assert.Equal(["figma-item", "figma-item_1", "figma-item"], uxml.Root.Elements(Ui + "VisualElement").Select(e => (string)e.Attribute("class")));
        Assert.Empty(uxml.Descendants().Attributes("style"));
        // Lines are tab-indented and the raw literal ends with a blank line, so the expected USS
        // ends in a newline; ReplaceLineEndings matches the platform's line endings.
        Assert.Equal("""
            .figma-item {
            	position: absolute;
            	width: 10.000px;
            }
            .figma-item_1 {
            	position: absolute;
            	width: 20.000px;
            }

            """.ReplaceLineEndings(), uss);
    }

    static readonly string GhostJson = Figma(Layer("9:9", "Ghost", "RECTANGLE", depth: 1, parameters: new { nodeParameters_VisualNode = new { isVisualNode = true } }));

    [Fact]
    public void AnImageWhosePngIsMissingIsLoggedAndStillWritten()
    {
        NewProject();

        var (uxml, uss) = Generate(GhostJson);

        // The missing file only logs a warning; the data-connector, which is the layer id with ':'
        // as '_', and the background image URL are still written.
        Assert.Contains("[warning] [SELBETIA Importer] Image file not found: Assets/Figma/Images/9_9.png", Output.ToString());
        Assert.Equal("9_9", (string)Element(uxml, "Ghost").Attribute("data-connector"));
        Assert.Contains("background-image: url('../Figma/Images/9_9.png');", uss);
    }

    [Fact]
    public void ATextUsesTheProjectFontOfItsFamilyOutsidePackagesElseTheDefaultFont()
    {
        var project = NewProject();
        AddLocales("en");
        Directory.CreateDirectory(Path.Combine(project, "FontPackage"));
        File.WriteAllBytes(Path.Combine(project, "FontPackage/Roboto-Regular.ttf"), []);
        WriteManifest(project, ("com.example.fonts", Path.Combine(project, "FontPackage")));

        var (_, uss) = Generate(HomeJson);

        // Splitting on '}' leaves one chunk per rule, so each class's font can be checked alone;
        // the query after '?' is not asserted.
        var blocks = uss.Split('}');
        Assert.Matches(@"url\('Assets/Fonts/Inter-Regular\.ttf\?[^']*'\) Inter-Regular;", blocks.Single(b => b.Contains(".figma-title ")));
        // The Roboto file sits only in the package folder registered in the manifest, and the
        // caption gets the default font.
        Assert.Contains("url('Assets/Fonts/Default.ttf?", blocks.Single(b => b.Contains(".figma-caption ")));
    }
}
