using console = UnityEngine.Debug;
using System.Linq.Expressions;
using System.Net.Http;
using Codice.Client.Common.GameUI;
using Codice.Client.Common.TreeGrouper;
using FigmaToUnityUiToolKit.Editor.Internal.Parser;
using FigmaToUnityUiToolKit.Tool;
using JsonDiffPatchDotNet;
using Newtonsoft.Json.Serialization;
using UnityEditor;
using UnityEditor.Presets;
using UnityEditor.SceneManagement;
using UnityEditor.TextCore;
using UnityEditor.UIElements;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UIElements;
using static FigmaToUnityUiToolKit.Editor.Internal.Parser.FigmaUIImporterParser;
#if ENABLE_URP
using UnityEngine.UIElements;
#endif

namespace FigmaToUnityUiToolKit.Tool
{
}
