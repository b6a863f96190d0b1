using console = UnityEngine.Debug;
using System.Linq.Expressions;
using System.Net.Http;
using FigmaToUnityUiToolKit.Editor.Internal.Parser;
using FigmaToUnityUiToolKit.Tool;
using JsonDiffPatchDotNet;
using Newtonsoft.Json.Serialization;
using UnityEditor;
using UnityEditor.UIElements;
using UnityEngine;
using UnityEngine.UIElements;
#if ENABLE_URP
using UnityEngine.UIElements;
#endif

namespace FigmaToUnityUiToolKit.Tool
{
}
