using UnityEditor;
using UnityEngine;
#if FIGMA_UIIMPORTER_LOCALIZATION
using UnityEditor.Localization;
using UnityEngine.Localization;
using UnityEngine.Localization.Tables;
#endif

namespace FigmaToUnityUiToolKit.Editor.Internal.Parser
{
}
