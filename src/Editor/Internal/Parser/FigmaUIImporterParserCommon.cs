using FigmaUIImporter;
using UnityEditor;
using UnityEngine;
using UnityEngine.UI;
using UXImporterUGUI;
#if FIGMA_UIIMPORTER_LOCALIZATION
using UnityEditor.Localization;
using UnityEngine.Localization;
using UnityEngine.Localization.Tables;
#endif

namespace FigmaToUnityUiToolKit.Editor.Internal.Parser
{
}
