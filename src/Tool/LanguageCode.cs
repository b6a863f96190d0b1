/*
 * Defines the selectable interface languages and the keys for each user-facing string, such as
 * labels, dialog titles and import messages.
 */
using System;
using FigmaToUnityUiToolKit.Editor.Internal.Parser;
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;
using FigmaToUnityUiToolKit.Tool;

namespace FigmaToUnityUiToolKit.Tool
{
    /// <summary>
    /// English is declared first, so it has value 0 and is what default(LanguageCode) yields.
    /// </summary>
    enum LanguageCode
    {
        English,
        Spanish,
        Japanese,
        Korean,
        Polish,
        Portuguese,
        ChineseSimplified
    }

    /// <summary>
    /// Values count from 0 in declaration order, so inserting a member shifts every later value
    /// wherever they are stored or used as indices.
    /// </summary>
    enum StringCode
    {
        ImportJson,
        OutputDir,
        LoadJsonAndExport,
        OutputFigmaUIRoot,
        Language,
        CannotOperateDuringPlayback,
        InputSettings,
        OutputSettings,
        ReferenceSettings,
        FontSettings,
        LocalizationTable,
        CancelImport,
        DefaultFont,
        Dialog_Error,
        Dialog_Success,
        Dialog_OK,
        Dialog_No,
        CancelImport_Error_NotSelected,
        CancelImport_Confirm_Title,
        CancelImport_Confirm_Message,
        CancelImport_Confirm_Yes,
        CancelImport_Success_Message,
        CancelImport_Failed_Message,
        Import_Success_Message
    }
}
