using System.Collections.Concurrent;
using Newtonsoft.Json;
using UnityEditor;
#if UNITY_2021_1_OR_NEWER
using UnityEditor.SceneManagement;
#else
using UnityEditor.Experimental.SceneManagement;
#endif
using UnityEditor.U2D;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using UnityEngine.TextCore.LowLevel;
using UnityEngine.UI;
using UXImporterUGUI;
#if FIGMA_UIIMPORTER_TMP
using TMPro;
#endif
#if FIGMA_UIIMPORTER_LOCALIZATION
using UnityEditor.Localization;
using UnityEngine.Localization;
using UnityEngine.Localization.Tables;
#endif

namespace FigmaToUnityUiToolKit.Editor.Internal.Parser
{
}
