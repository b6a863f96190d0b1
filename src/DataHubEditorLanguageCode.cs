/*
 * Lists two editor languages; Japanese, declared first, has value 0.
 */
using UnityEditor;
using UnityEngine;

namespace FigmaToUnityUiToolKit
{
    enum DataHubEditorLanguageCode
    {
        Japanese,
        English
    }
}
