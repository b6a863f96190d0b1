/*
 * Editor window that turns a Figma JSON text asset into Unity UI Toolkit files: a UXML file, a USS
 * file and a DataHub asset in a chosen folder, which it then assigns to a scene object that
 * carries DataHubRoot. CreateGUI clones the window layout from the package, binds the fields,
 * restores saved paths from EditorPrefs and applies the chosen interface language. Value-change
 * callbacks keep the private fields in sync and decide which buttons are enabled. Export clears
 * Addressables groups and localization tables whose names come from the JSON file name, parses the
 * JSON, writes the files and hands the results to the scene object. Cancel deletes those same
 * groups, tables and assets. All window text comes from an in-memory table keyed by language and
 * string code, which is filled the first time a string is looked up.
 */
using System;
using System.Collections.Generic;
using System.IO;
using FigmaToUnityUiToolKit.Editor.Internal.Asset;
using FigmaToUnityUiToolKit.Editor.Internal.Parser;
using UnityEditor;
using UnityEditor.UIElements;
using UnityEngine;
using UnityEngine.UIElements;
using FigmaToUnityUiToolKit.Internal;

namespace FigmaToUnityUiToolKit.Tool
{
    /// <summary>
    /// Figma JSONファイルからデータを読み込み、Unity UI Toolkit (UXML/USS) を生成するEditor拡張。
    /// </summary>
    public class FigmaDesignToUITK : EditorWindow
    { 
        private const string PackageAsmdefGuid = "655d789a68801b0479c56a8f7424d268";

        // UI要素への参照フィールド
        private TextAsset _jsonAsset;
        /// <summary>
        /// Scene object that receives the generated DataHub and UXML. It is not saved to
        /// EditorPrefs; each GUI rebuild looks for any DataHubRoot in the open scenes, and the user
        /// can also pick one in the field.
        /// </summary>
        private GameObject _figmaUIRoot;
        /// <summary>
        /// Folder asset that receives the UXML, USS and DataHub files. It is typed as Object
        /// because the field accepts a DefaultAsset, and its asset path is used directly as a
        /// file-system directory.
        /// </summary>
        private UnityEngine.Object _outputDirectory;
        /// <summary>
        /// Folder passed to the generator as the localization export path. It is not saved to
        /// EditorPrefs and is filled again by SetDefaultLocalizationPath on each GUI rebuild.
        /// </summary>
        private UnityEngine.Object _outputLocalization;
        /// <summary>
        /// Font passed to the generator. It is optional: neither the button state nor the input
        /// check looks at it.
        /// </summary>
        private Font _defaultFont;
        /// <summary>
        /// These references point at elements of the layout cloned in CreateGUI. They are replaced
        /// on every rebuild, so they are only valid after BindUIElements has run.
        /// </summary>
        private ObjectField _jsonAssetField;
        private ObjectField _figmaUIRootField;
        private ObjectField _outputDirectoryField;
        private ObjectField _outputLocalizationField;
        private ObjectField _defaultFontField;
        private ToolbarMenu _languageMenu;
        private Button _exportButton;
        private Button _cancelImportButton;

        // メニュー項目を開いたときに呼ばれる静的メソッド
        /// <summary>
        /// FigmaDesignToUITKウィンドウを表示する。
        /// </summary>
        [MenuItem("Window/RalriTec studio/UX Importer for UUIT", false, 351)]
        public static void ShowWindow()
        {
            // 既に開いているウィンドウがあれば再利用し、なければ新しく開く
            var window = GetWindow<FigmaDesignToUITK>("UXImporter U6K");
            // ウィンドウの最小サイズを設定
            window.minSize = new Vector2(300, 200);
        }

        // EditorPrefsのキー
        private const string JsonAssetPathKey = "UXImportUITK_JsonAssetPath";
        /// <summary>
        /// EditorPrefs keys under which the JSON, output folder and font asset paths are stored. An
        /// empty string is saved when a field is cleared, and on load an empty string means
        /// "nothing to restore".
        /// </summary>
        private const string OutputDirKey = "UXImportUITK_OutputDirPath";
        private const string DefaultFontKey = "UXImportUITK_DefaultFontPath";
        
        /// <summary>
        /// Guard for lazy initialization. GetCode fills the string table the first time it is
        /// needed, even if OnEnable has not run yet.
        /// </summary>
        private bool _initedCode=false;
        /// <summary>
        /// String table indexed first by language and then by string code. Every language entry
        /// must hold every StringCode that GetCode is asked for, because a missing key makes the
        /// dictionary indexer throw.
        /// </summary>
        private Dictionary<LanguageCode, Dictionary<StringCode, string>> _languageCodes;
        /// <summary>
        /// Language used by GetCode. It is read from EditorPrefs in InitCode and changed by the
        /// language menu, which also saves it.
        /// </summary>
        private LanguageCode _currentLanguage;
        private const string LanguagePrefKey = "FigmaDesignToUITK_Language";        

        /// <summary>
        /// Maps the editor's system language to a supported LanguageCode. Any language not listed
        /// falls back to English; for example, SystemLanguage.French gives English. The result is
        /// only the fallback used when no preference has been saved yet.
        /// </summary>
        private LanguageCode GetDefaultLanguage()
        {
            SystemLanguage systemLanguage = Application.systemLanguage;
            LanguageCode defaultLanguage = LanguageCode.English;

            switch (systemLanguage)
            {
                case SystemLanguage.Japanese: defaultLanguage = LanguageCode.Japanese; break;
                case SystemLanguage.English: defaultLanguage = LanguageCode.English; break;
                case SystemLanguage.ChineseSimplified: defaultLanguage = LanguageCode.ChineseSimplified; break;
                case SystemLanguage.Korean: defaultLanguage = LanguageCode.Korean; break;
                case SystemLanguage.Spanish: defaultLanguage = LanguageCode.Spanish; break;
                case SystemLanguage.Portuguese: defaultLanguage = LanguageCode.Portuguese; break;
                case SystemLanguage.Polish: defaultLanguage = LanguageCode.Polish; break;
                default: defaultLanguage = LanguageCode.English; break;
            }
            return defaultLanguage;
        }
        /// <summary>
        /// Returns the name each language uses for itself, so the menu entry stays readable
        /// whatever the current interface language is. A LanguageCode without a case here shows its
        /// enum name.
        /// </summary>
        private string GetLanguageDisplayName(LanguageCode lang)
        {
            string nativeName = "";
            switch (lang)
            {
                case LanguageCode.English: nativeName = "English"; break;
                case LanguageCode.Japanese: nativeName = "日本語"; break;
                case LanguageCode.ChineseSimplified: nativeName = "简体中文"; break;
                case LanguageCode.Korean: nativeName = "한국어"; break;
                case LanguageCode.Spanish: nativeName = "Español"; break;
                case LanguageCode.Portuguese: nativeName = "Português"; break;
                case LanguageCode.Polish: nativeName = "Polski"; break;
                default: nativeName = lang.ToString(); break;
            }
            return nativeName;
        }
        
        /// <summary>
        /// Every piece of visible text goes through this lookup. The first call builds the table
        /// and reads the saved language, so it works no matter which lifecycle method runs first.
        /// </summary>
        private string GetCode(StringCode code)
        {
            if(_initedCode==false) InitCode();
            return _languageCodes[_currentLanguage][code];
        }
        /// <summary>
        /// Builds the full string table for all seven languages and then picks the current
        /// language. Because the language is always reloaded from EditorPrefs here, calling this
        /// again resets _currentLanguage to the saved value, which matches the in-memory value
        /// since the menu saves on every change.
        /// </summary>
        private void InitCode()
        {
            _initedCode = true; 
            _languageCodes = new ()
                    {
                        {
                            LanguageCode.English, new ()
                            {
                                {StringCode.ImportJson, "Import JSON"},
                                {StringCode.OutputDir, "Output Directory"},
                                {StringCode.LoadJsonAndExport, "Read Figma JSON and Export Files"},
                                {StringCode.CancelImport, "Cancel Export"},
                                {StringCode.OutputFigmaUIRoot, "Output Figma UI Root"},
                                {StringCode.Language, "Language"},
                                {StringCode.CannotOperateDuringPlayback, "Cannot operate during playback."},
                                {StringCode.InputSettings, "Input Settings"},
                                {StringCode.OutputSettings, "Output Settings"},
                                {StringCode.ReferenceSettings, "Reference Settings"},
                                {StringCode.FontSettings, "Font Settings"},
                                {StringCode.LocalizationTable, "Localization Table"},
                                {StringCode.Dialog_Error, "Error"},
                                {StringCode.Dialog_Success, "Success"},
                                {StringCode.Dialog_OK, "OK"},
                                {StringCode.Dialog_No, "No"},
                                {StringCode.CancelImport_Error_NotSelected, "Please select the output directory."},
                                {StringCode.CancelImport_Confirm_Title, "Cancel Export"},
                                {StringCode.CancelImport_Confirm_Message, "Are you sure you want to cancel the export?"},
                                {StringCode.CancelImport_Confirm_Yes, "Yes, Cancel"},
                                {StringCode.CancelImport_Success_Message, "Export was canceled and related files have been deleted."},
                                {StringCode.CancelImport_Failed_Message, "An error occurred while canceling the export.\n"},
                                {StringCode.Import_Success_Message, "Figma JSON has been successfully imported and exported."},
                                {StringCode.DefaultFont, "Default Font"} // 英語
                            }
                        },
                        {
                            LanguageCode.Japanese, new ()
                            {
                                {StringCode.ImportJson, "JSON取込"},
                                {StringCode.OutputDir, "出力ディレクトリ"},
                                {StringCode.LoadJsonAndExport, "FigmaJSONを読込しファイルを出力します"},
                                {StringCode.CancelImport, "出力をキャンセル"},
                                {StringCode.OutputFigmaUIRoot, "Figma UIルート配置先"},
                                {StringCode.Language, "言語"},
                                {StringCode.CannotOperateDuringPlayback, "再生中は操作できません"},
                                {StringCode.InputSettings, "入力設定"},
                                {StringCode.OutputSettings, "出力設定"},
                                {StringCode.ReferenceSettings, "参照設定"},
                                {StringCode.FontSettings, "フォント設定"},
                                {StringCode.LocalizationTable, "Localization Table"},
                                {StringCode.Dialog_Error, "エラー"},
                                {StringCode.Dialog_Success, "成功"},
                                {StringCode.Dialog_OK, "OK"},
                                {StringCode.Dialog_No, "いいえ"},
                                {StringCode.CancelImport_Error_NotSelected, "出力ディレクトリを選択してください。"},
                                {StringCode.CancelImport_Confirm_Title, "出力をキャンセル"},
                                {StringCode.CancelImport_Confirm_Message, "出力をキャンセルしてよろしいですか？"},
                                {StringCode.CancelImport_Confirm_Yes, "はい、キャンセルします"},
                                {StringCode.CancelImport_Success_Message, "出力がキャンセルされ、関連ファイルが削除されました。"},
                                {StringCode.CancelImport_Failed_Message, "出力のキャンセル中にエラーが発生しました。\n"},
                                {StringCode.Import_Success_Message, "Figma JSONの読み込みと書き出しに成功しました。"},
                                {StringCode.DefaultFont, "デフォルトフォント"} // 日本語
                            }
                        },
                        {
                            LanguageCode.ChineseSimplified, new ()
                            {
                                {StringCode.ImportJson, "导入JSON"},
                                {StringCode.OutputDir, "输出目录"},
                                {StringCode.LoadJsonAndExport, "读取Figma JSON并输出文件"},
                                {StringCode.CancelImport, "取消输出"},
                                {StringCode.OutputFigmaUIRoot, "Figma UI根目录位置"},
                                {StringCode.Language, "语言"},
                                {StringCode.CannotOperateDuringPlayback, "运行时无法操作。"},
                                {StringCode.InputSettings, "输入设置"},
                                {StringCode.OutputSettings, "输出设置"},
                                {StringCode.ReferenceSettings, "参考设置"},
                                {StringCode.FontSettings, "字体设置"},
                                {StringCode.LocalizationTable, "Localization Table"},
                                {StringCode.Dialog_Error, "错误"},
                                {StringCode.Dialog_Success, "成功"},
                                {StringCode.Dialog_OK, "OK"},
                                {StringCode.Dialog_No, "否"},
                                {StringCode.CancelImport_Error_NotSelected, "请选择输出目录。"},
                                {StringCode.CancelImport_Confirm_Title, "取消输出"},
                                {StringCode.CancelImport_Confirm_Message, "您确定要取消输出吗？"},
                                {StringCode.CancelImport_Confirm_Yes, "是的，取消"},
                                {StringCode.CancelImport_Success_Message, "输出已被取消，相关文件已被删除。"},
                                {StringCode.CancelImport_Failed_Message, "取消输出过程中发生错误。\n"},
                                {StringCode.Import_Success_Message, "Figma JSON已成功导入并输出。"},
                                {StringCode.DefaultFont, "默认字体"} // 簡体中文
                            }
                        },
                        {
                            LanguageCode.Korean, new ()
                            {
                                {StringCode.ImportJson, "JSON 가져오기"},
                                {StringCode.OutputDir, "출력 디렉터리"},
                                {StringCode.LoadJsonAndExport, "Figma JSON 읽기 및 파일 내보내기"},
                                {StringCode.CancelImport, "내보내기 취소"},
                                {StringCode.OutputFigmaUIRoot, "Figma UI 루트 위치"},
                                {StringCode.Language, "언어"},
                                {StringCode.CannotOperateDuringPlayback, "재생 중에는 작동할 수 없습니다."},
                                {StringCode.InputSettings, "입력 설정"},
                                {StringCode.OutputSettings, "출력 설정"},
                                {StringCode.ReferenceSettings, "참조 설정"},
                                {StringCode.FontSettings, "글꼴 설정"},
                                {StringCode.LocalizationTable, "Localization Table"},
                                {StringCode.Dialog_Error, "오류"},
                                {StringCode.Dialog_Success, "성공"},
                                {StringCode.Dialog_OK, "확인"},
                                {StringCode.Dialog_No, "아니요"},
                                {StringCode.CancelImport_Error_NotSelected, "출력 디렉터리를 선택하십시오."},
                                {StringCode.CancelImport_Confirm_Title, "내보내기 취소"},
                                {StringCode.CancelImport_Confirm_Message, "정말로 내보내기를 취소하시겠습니까?"},
                                {StringCode.CancelImport_Confirm_Yes, "예, 취소합니다"},
                                {StringCode.CancelImport_Success_Message, "내보내기가 취소되었으며 관련 파일이 삭제되었습니다."},
                                {StringCode.CancelImport_Failed_Message, "내보내기 취소 중 오류가 발생했습니다.\n"},
                                {StringCode.Import_Success_Message, "Figma JSON을(를) 성공적으로 가져오고 내보냈습니다."},
                                {StringCode.DefaultFont, "기본 글꼴"} // 한국어
                            }
                        },
                        {
                            LanguageCode.Spanish, new ()
                            {
                                {StringCode.ImportJson, "Importar JSON"},
                                {StringCode.OutputDir, "Directorio de Salida"},
                                {StringCode.LoadJsonAndExport, "Leer JSON de Figma y Exportar Archivos"},
                                {StringCode.CancelImport, "Cancelar Exportación"},
                                {StringCode.OutputFigmaUIRoot, "Ubicación del Nodo UI de Figma"},
                                {StringCode.Language, "Idioma"},
                                {StringCode.CannotOperateDuringPlayback, "No se puede operar durante la ejecución."},
                                {StringCode.InputSettings, "Configuración de Entrada"},
                                {StringCode.OutputSettings, "Configuración de Salida"},
                                {StringCode.ReferenceSettings, "Configuración de Referencia"},
                                {StringCode.FontSettings, "Configuración de Fuente"},
                                {StringCode.LocalizationTable, "Tabla de Localización"},
                                {StringCode.Dialog_Error, "Error"},
                                {StringCode.Dialog_Success, "Éxito"},
                                {StringCode.Dialog_OK, "OK"},
                                {StringCode.Dialog_No, "No"},
                                {StringCode.CancelImport_Error_NotSelected, "Por favor, seleccione el directorio de salida."},
                                {StringCode.CancelImport_Confirm_Title, "Cancelar Exportación"},
                                {StringCode.CancelImport_Confirm_Message, "¿Está seguro de que desea cancelar la exportación?"},
                                {StringCode.CancelImport_Confirm_Yes, "Sí, Cancelar"},
                                {StringCode.CancelImport_Success_Message, "La exportación ha sido cancelada y los archivos relacionados han sido eliminados."},
                                {StringCode.CancelImport_Failed_Message, "Ocurrió un error al cancelar la exportación.\n"},
                                {StringCode.Import_Success_Message, "Figma JSON se ha importado y exportado exitosamente."},
                                {StringCode.DefaultFont, "Fuente Predeterminada"} // 西班牙语
                            }
                        },
                        {
                            LanguageCode.Polish, new ()
                            {
                                {StringCode.ImportJson, "Importuj JSON"},
                                {StringCode.OutputDir, "Katalog wyjściowy"},
                                {StringCode.LoadJsonAndExport, "Wczytaj Figma JSON i eksportuj pliki"},
                                {StringCode.CancelImport, "Anuluj eksport"},
                                {StringCode.OutputFigmaUIRoot, "Lokalizacja korzenia UI Figma"},
                                {StringCode.Language, "Język"},
                                {StringCode.CannotOperateDuringPlayback, "Nie można działać podczas odtwarzania."},
                                {StringCode.InputSettings, "Ustawienia wejścia"},
                                {StringCode.OutputSettings, "Ustawienia wyjścia"},
                                {StringCode.ReferenceSettings, "Ustawienia odniesień"},
                                {StringCode.FontSettings, "Ustawienia czcionki"},
                                {StringCode.LocalizationTable, "Tabela lokalizacji"},
                                {StringCode.Dialog_Error, "Błąd"},
                                {StringCode.Dialog_Success, "Sukces"},
                                {StringCode.Dialog_OK, "OK"},
                                {StringCode.Dialog_No, "Nie"},
                                {StringCode.CancelImport_Error_NotSelected, "Wybierz katalog wyjściowy."},
                                {StringCode.CancelImport_Confirm_Title, "Anuluj eksport"},
                                {StringCode.CancelImport_Confirm_Message, "Czy na pewno chcesz anulować eksport?"},
                                {StringCode.CancelImport_Confirm_Yes, "Tak, anuluj"},
                                {StringCode.CancelImport_Success_Message, "Eksport został anulowany, a powiązane pliki zostały usunięte."},
                                {StringCode.CancelImport_Failed_Message, "Wystąpił błąd podczas anulowania eksportu.\n"},
                                {StringCode.Import_Success_Message, "Figma JSON został pomyślnie zaimportowany i wyeksportowany."},
                                {StringCode.DefaultFont, "Domyślna czcionka"} // ポーランド語
                            }
                        },
                        {
                            LanguageCode.Portuguese, new ()
                            {
                                {StringCode.ImportJson, "Importar arquivo JSON"},
                                {StringCode.OutputDir, "Diretório de Saída"},
                                {StringCode.LoadJsonAndExport, "Ler JSON do Figma e Exportar Arquivos"},
                                {StringCode.CancelImport, "Cancelar Exportação"},
                                {StringCode.OutputFigmaUIRoot, "Local da Raiz da UI do Figma"},
                                {StringCode.Language, "Idioma"},
                                {StringCode.CannotOperateDuringPlayback, "Não é possível operar durante a execução."},
                                {StringCode.InputSettings, "Configurações de Entrada"},
                                {StringCode.OutputSettings, "Configurações de Saída"},
                                {StringCode.ReferenceSettings, "Configurações de Referência"},
                                {StringCode.FontSettings, "Configurações de Fonte"},
                                {StringCode.LocalizationTable, "Tabela de Localização"},
                                {StringCode.Dialog_Error, "Erro"},
                                {StringCode.Dialog_Success, "Sucesso"},
                                {StringCode.Dialog_OK, "OK"},
                                {StringCode.Dialog_No, "Não"},
                                {StringCode.CancelImport_Error_NotSelected, "Por favor, selecione o diretório de saída."},
                                {StringCode.CancelImport_Confirm_Title, "Cancelar Exportação"},
                                {StringCode.CancelImport_Confirm_Message, "Tem certeza de que deseja cancelar a exportação?"},
                                {StringCode.CancelImport_Confirm_Yes, "Sim, Cancelar"},
                                {StringCode.CancelImport_Success_Message, "A exportação foi cancelada e os arquivos relacionados foram excluídos."},
                                {StringCode.CancelImport_Failed_Message, "Ocorreu um erro ao cancelar a exportação.\n"},
                                {StringCode.Import_Success_Message, "Figma JSON foi importado e exportado com sucesso."},
                                {StringCode.DefaultFont, "Fonte Padrão"} // ポルトガル語
                            }
                        }
                    };
            // The stored int is cast straight back to the enum. If nothing has been saved, the
            // system-language default is stored as an int and used instead.
            _currentLanguage = (LanguageCode)EditorPrefs.GetInt(LanguagePrefKey, (int)GetDefaultLanguage());
        }

        /// <summary>
        /// エディタウィンドウが有効になったときに呼び出される。
        /// </summary>
        private void OnEnable()
        { 
            // The table is rebuilt unconditionally on enable, which also resets _initedCode to
            // true, before the GUI is built so the labels can be localized.
            InitCode();
            // Subscribed here and removed in OnDisable, so a window that is enabled more than once
            // still holds a single handler.
            EditorApplication.playModeStateChanged += OnPlayModeStateChanged;
            // CreateGUI clears the root first, so it is safe for both this call and any other call
            // to it to run; the last call decides the contents.
            CreateGUI(); 
        }
        
        /// <summary>
        /// エディタウィンドウが無効になったときに呼び出される。
        /// </summary>
        private void OnDisable()
        {
            // Without this removal, a closed window would keep receiving play-mode events and
            // rebuild an element tree that is no longer shown.
            EditorApplication.playModeStateChanged -= OnPlayModeStateChanged;
        }
        
        /// <summary>
        /// エディタの再生モード変更イベントを処理する。
        /// </summary>
        private void OnPlayModeStateChanged(PlayModeStateChange state)
        {
            // Playモードに入ったら、GUIをクリアして代替UIを表示
            rootVisualElement.Clear();
            // This runs on every play-mode transition, both entering and exiting. CreateGUI checks
            // isPlaying itself, so the same call shows either the placeholder label or the full
            // form.
            CreateGUI();
        }

        /// <summary>
        /// エディタウィンドウのUI要素を初期化する。
        /// </summary>
        public void CreateGUI()
        {
            // Clearing first means repeated calls replace the tree instead of stacking a second
            // copy under the first.
            rootVisualElement.Clear();

            // While the editor is playing, the form is replaced by one centred message that fills
            // the window, and no fields are bound. Any stored field references from an earlier
            // build stay as they were.
            if (EditorApplication.isPlaying)
            {
                var playingLabel = new Label(GetCode(StringCode.CannotOperateDuringPlayback));
                playingLabel.style.unityTextAlign = TextAnchor.MiddleCenter;
                playingLabel.style.flexGrow = 1;
                rootVisualElement.Add(playingLabel);
                return;
            }

            // The layout is loaded by a path relative to the package root, so the window depends
            // on the package being found by FigmaUiToolkitEditorItems.
            var visualTree = LoadAssetFromPackage<VisualTreeAsset>(FigmaUiToolkitEditorItems.GetUXFigmaWindowPath());

            if (visualTree == null)
            {
                // If the layout cannot be loaded, the window shows the expected items path as
                // plain text instead of failing, and it skips binding because the named elements
                // do not exist.
                rootVisualElement.Add(new Label(FigmaUiToolkitEditorItems.GetUXFigmaWindowItemsPath()));
                return;
            }
            
            visualTree.CloneTree(rootVisualElement);
            // The stylesheet is optional: if it is missing, the form still works, just without its
            // styling.
            var styleSheet = LoadAssetFromPackage<StyleSheet>(FigmaUiToolkitEditorItems.GetUXFigmaStylePath());
            if (styleSheet != null)
            {
                rootVisualElement.styleSheets.Add(styleSheet);
            }
            
            // The order matters. BindUIElements must run first because every later step writes
            // into the bound fields, and UpdateButtonState runs last so it sees the values
            // restored by the steps in between.
            BindUIElements();
            LoadAndSetSavedPaths();
            FindAndSetFigmaUIRoot();
            SetDefaultLocalizationPath();
            SetupLanguageMenu();
            UpdateLocalization();
            UpdateButtonState();
        }
        
        /// <summary>
        /// Adopts the first DataHubRoot that Unity finds in the loaded scenes as the target. If
        /// there is none, _figmaUIRoot keeps whatever it held before and the field is left as
        /// cloned.
        /// </summary>
        private void FindAndSetFigmaUIRoot()
        {
            var figmaUIRootObj = FindAnyObjectByType<DataHubRoot>();
            if (figmaUIRootObj != null)
            {
                _figmaUIRoot = figmaUIRootObj.gameObject;
                // SetValueWithoutNotify updates the display without firing OnFigmaUIRootChanged.
                // This keeps the sequence in CreateGUI in control of when the button state is
                // computed.
                _figmaUIRootField.SetValueWithoutNotify(_figmaUIRoot);
            }
        }
        
        /// <summary>
        /// Builds one menu entry per LanguageCode value. The menu is cleared first so that
        /// rebuilding the GUI does not append duplicate entries.
        /// </summary>
        private void SetupLanguageMenu()
        {
            if (_languageMenu == null)
                return;

            _languageMenu.menu.MenuItems().Clear(); 
            // The foreach variable is a fresh variable in each iteration, so each pair of lambdas
            // captures its own language rather than the last one in the loop.
            foreach (LanguageCode lang in Enum.GetValues(typeof(LanguageCode)))
            {
                string displayName = GetLanguageDisplayName(lang);
                _languageMenu.menu.AppendAction(displayName, 
                    (DropdownMenuAction action) => 
                    {
                        // Choosing an entry switches the language, saves it so the next InitCode
                        // restores it, and relabels the window at once without rebuilding the
                        // tree.
                        _currentLanguage = lang;
                        EditorPrefs.SetInt(LanguagePrefKey, (int)_currentLanguage);
                        UpdateLocalization();
                    }, 
                    (DropdownMenuAction action) => 
                    {
                        // The status callback is evaluated by the menu when it is shown, so the
                        // check mark follows _currentLanguage even after a change made elsewhere.
                        return _currentLanguage == lang ? DropdownMenuAction.Status.Checked : DropdownMenuAction.Status.Normal;
                    });
            }
        }

        /// <summary>
        /// UIの要素への参照を取得し、必要に応じてイベントを登録する。
        /// </summary>
        private void BindUIElements()
        {
            // The query names must match the element names in the package's layout file. A renamed
            // element makes Q return null, and the next line that dereferences it throws.
            _jsonAssetField = rootVisualElement.Q<ObjectField>("Ux-ImportJson");
            _outputDirectoryField = rootVisualElement.Q<ObjectField>("Ux-OutputDirectory");
            _outputLocalizationField = rootVisualElement.Q<ObjectField>("Ux-OutputLocalization");
            _defaultFontField = rootVisualElement.Q<ObjectField>("Ux-DefaultFont"); 
            _figmaUIRootField = rootVisualElement.Q<ObjectField>("Ux-OutputFigmaUIRoot");
            _languageMenu = rootVisualElement.Q<ToolbarMenu>("Ux-LanguageSelect"); 
            _exportButton = rootVisualElement.Q<Button>("Ux-LoadJsonAndExport");
            _cancelImportButton = rootVisualElement.Q<Button>("Ux-CancelImport");
            
            // Handlers are attached to the freshly cloned elements. Because the previous tree was
            // cleared, a rebuild does not leave two handlers on the same button.
            _cancelImportButton.clicked += OnCancelImportClicked;

            // These object types limit what can be dropped into each field: a text asset for the
            // JSON, folder assets for the two directories, a Font, and a GameObject for the root.
            _jsonAssetField.objectType = typeof(TextAsset);
            _outputDirectoryField.objectType = typeof(DefaultAsset);
            _outputLocalizationField.objectType = typeof(DefaultAsset);
            _defaultFontField.objectType = typeof(Font);
            _figmaUIRootField.objectType = typeof(GameObject);

            _jsonAssetField.RegisterValueChangedCallback(OnJsonAssetChanged);
            _outputDirectoryField.RegisterValueChangedCallback(OnOutputDirectoryChanged);
            _outputLocalizationField.RegisterValueChangedCallback(OnOutputLocalizationChanged);
            _defaultFontField.RegisterValueChangedCallback(OnDefaultFontChanged);
            _figmaUIRootField.RegisterValueChangedCallback(OnFigmaUIRootChanged);
            
            _exportButton.clicked += ProcessFigmaJson;
        }
        
        /// <summary>
        /// Picks a default localization folder by searching the asset database with a package-cache
        /// filter. It takes the parent directory of the first match and uses it only if Unity
        /// regards that path as a valid folder. With no match, the field keeps whatever value it
        /// had.
        /// </summary>
        private void SetDefaultLocalizationPath()
        {
            var assets = AssetDatabase.FindAssets("t:DefaultAsset PackageCache/com.renlaro-games.figma-to-unity-ui-toolkit");
            if (assets.Length > 0)
            {
                // Only the first GUID is used. If the search returns several assets, their order
                // decides which folder is chosen.
                var path = AssetDatabase.GUIDToAssetPath(assets[0]);
                var folder = Path.GetDirectoryName(path);
                if (AssetDatabase.IsValidFolder(folder))
                {
                    var folderAsset = AssetDatabase.LoadAssetAtPath<DefaultAsset>(folder);
                    _outputLocalization = folderAsset;
                    _outputLocalizationField.SetValueWithoutNotify(folderAsset);
                }
            }
        }
        
        /// <summary>
        /// Restores the JSON, output folder and font chosen in an earlier session from their stored
        /// asset paths. A stored path that no longer points to an asset of the right type loads as
        /// null, so the field simply shows empty.
        /// </summary>
        private void LoadAndSetSavedPaths()
        {
            string savedJsonPath = EditorPrefs.GetString(JsonAssetPathKey, "");
            string savedOutputDir = EditorPrefs.GetString(OutputDirKey, "");
            
            string savedDefaultFontPath = EditorPrefs.GetString(DefaultFontKey, "");

            if (!string.IsNullOrEmpty(savedJsonPath))
            {
                // Both the private field and the ObjectField are set, without notification, so the
                // callbacks do not write the same path straight back to EditorPrefs.
                _jsonAsset = AssetDatabase.LoadAssetAtPath<TextAsset>(savedJsonPath);
                _jsonAssetField.SetValueWithoutNotify(_jsonAsset);
            }
            if (!string.IsNullOrEmpty(savedOutputDir))
            {
                _outputDirectory = AssetDatabase.LoadAssetAtPath<DefaultAsset>(savedOutputDir);
                _outputDirectoryField.SetValueWithoutNotify(_outputDirectory);
            }

            if (!string.IsNullOrEmpty(savedDefaultFontPath))
            {
                _defaultFont = AssetDatabase.LoadAssetAtPath<Font>(savedDefaultFontPath);
                _defaultFontField.SetValueWithoutNotify(_defaultFont);
            }
        }
        
        // 補助メソッド：UPM環境内のアセットをAssetDatabaseから取得
        private T LoadAssetFromPackage<T>(string relativePath) where T : UnityEngine.Object
        {
            // Joins the package root with a package-relative path and normalizes the separators,
            // because Path.Combine uses the platform separator while AssetDatabase paths use
            // forward slashes.
            var packageRoot = FigmaUiToolkitEditorItems.GetPackageRootPath();
            var assetPath = JsonParser.NormalizePathSeparators(Path.Combine(packageRoot, relativePath));
            return AssetDatabase.LoadAssetAtPath<T>(assetPath);
        }
        
        /// <summary>
        /// The value-change handlers below copy the new object into the matching private field,
        /// save its asset path where the field is persisted, and re-evaluate the buttons. A cleared
        /// field stores an empty string, which the loader then ignores.
        /// </summary>
        private void OnJsonAssetChanged(ChangeEvent<UnityEngine.Object> evt)
        {
            _jsonAsset = evt.newValue as TextAsset;
            string path = _jsonAsset != null ? AssetDatabase.GetAssetPath(_jsonAsset) : string.Empty;
            EditorPrefs.SetString(JsonAssetPathKey, path);
            UpdateButtonState();
        }

        private void OnFigmaUIRootChanged(ChangeEvent<UnityEngine.Object> evt)
        {
            // The scene root is not persisted, because it is a scene object and not a project
            // asset path.
            _figmaUIRoot = evt.newValue as GameObject;
            UpdateButtonState();
        }

        private void OnOutputDirectoryChanged(ChangeEvent<UnityEngine.Object> evt)
        {
            // The value is kept as a plain Object. The field's objectType limits the choice to
            // DefaultAsset, which is also how Unity represents folders.
            _outputDirectory = evt.newValue;
            string path = _outputDirectory != null ? AssetDatabase.GetAssetPath(_outputDirectory) : string.Empty;
            EditorPrefs.SetString(OutputDirKey, path);
            UpdateButtonState();
        }
        
        private void OnOutputLocalizationChanged(ChangeEvent<UnityEngine.Object> evt)
        {
            // It is only held for this session; the next GUI rebuild replaces it with the default
            // found by SetDefaultLocalizationPath.
            _outputLocalization = evt.newValue;
            UpdateButtonState();   
        }
        /// <summary>
        /// The font does not affect either button, so this handler saves the path without calling
        /// UpdateButtonState.
        /// </summary>
        private void OnDefaultFontChanged(ChangeEvent<UnityEngine.Object> evt)
        {
            _defaultFont = evt.newValue as Font;
            string path = _defaultFont != null ? AssetDatabase.GetAssetPath(_defaultFont) : string.Empty;
            EditorPrefs.SetString(DefaultFontKey, path);
        }

        /// <summary>
        /// Relabels the section headers, fields and buttons in the current language. Every element
        /// is checked for null, so this is harmless when it is called from the language menu after
        /// a rebuild that left some elements missing.
        /// </summary>
        private void UpdateLocalization()
        {
            var fontLabel = rootVisualElement.Q<Label>("Ux-FontSetting");
            var inputLabel = rootVisualElement.Q<Label>("Ux-InputSetting");
            var outputLabel = rootVisualElement.Q<Label>("Ux-OutputSetting");
            var referenceLabel = rootVisualElement.Q<Label>("Ux-ReferenceSetting");

            if (inputLabel != null) inputLabel.text = GetCode(StringCode.InputSettings);
            if (outputLabel != null) outputLabel.text = GetCode(StringCode.OutputSettings);
            if (referenceLabel != null) referenceLabel.text = GetCode(StringCode.ReferenceSettings);
            if (fontLabel != null) fontLabel.text = GetCode(StringCode.FontSettings);
            
            if (_jsonAssetField != null) _jsonAssetField.label = GetCode(StringCode.ImportJson);
            if (_outputDirectoryField != null) _outputDirectoryField.label = GetCode(StringCode.OutputDir);
            if (_outputLocalizationField != null) _outputLocalizationField.label = GetCode(StringCode.LocalizationTable);
            if (_defaultFontField != null) _defaultFontField.label = GetCode(StringCode.DefaultFont);
            if (_figmaUIRootField != null) _figmaUIRootField.label = GetCode(StringCode.OutputFigmaUIRoot);
            if (_languageMenu != null) _languageMenu.text = GetCode(StringCode.Language);
            if (_exportButton != null) _exportButton.text = GetCode(StringCode.LoadJsonAndExport);
            if (_cancelImportButton != null) _cancelImportButton.text = GetCode(StringCode.CancelImport);
        }

        /// <summary>
        /// 「生成」ボタンの有効/無効を現在のUIの状態から判断して更新する。
        /// </summary>
        private void UpdateButtonState()
        {
            // Export needs four inputs: the JSON, the output folder, the localization folder and
            // the scene root. Cancel needs only the first two, because that is all it uses to
            // rebuild the names it deletes. For example, with the JSON and output folder set but
            // no scene root, Cancel is enabled and Export is not.
            bool canExport = _jsonAsset != null && _outputDirectory != null && _outputLocalization != null && _figmaUIRoot != null;
            _exportButton?.SetEnabled(canExport);
            
            bool canCancelImport = _jsonAsset != null && _outputDirectory != null;
            _cancelImportButton?.SetEnabled(canCancelImport);
        }
        

        /// <summary>
        /// 「生成」ボタンがクリックされたときのメイン処理。
        /// </summary>
        private void ProcessFigmaJson()
        {
            // IsInputValid re-checks three of the inputs and shows a dialog for the first one
            // missing. The scene root is covered only by the button's enabled state.
            if (!IsInputValid()) return;
            try
            {
                var directoryPath = AssetDatabase.GetAssetPath(_outputDirectory);
                var localizationDirectory = AssetDatabase.GetAssetPath(_outputLocalization);
                var importPath = AssetDatabase.GetAssetPath(_jsonAsset);
                var fileName = Path.GetFileNameWithoutExtension(importPath);
                // The prefix is the first three characters of the file name, or fewer if the name
                // is shorter. For example, a file named ABCMenu gives ABC, a file named UI gives
                // UI, and an empty name gives an empty prefix.
                var companyName = fileName[..Math.Min(3, fileName.Length)]; // 会社名想定の識別子(3文字)
                var projectName = PlayerSettings.productName.Replace(" ", "");
                // For example, with file ABCMenu and product name "My Game", the spaces are
                // removed and the group becomes ABC-MyGame-ABCMenu. The string table gets the same
                // name, and the font table adds -Font.
                var addressableGroupName = $"{companyName}-{projectName}-{fileName}";
                // The group and both tables are cleared before the JSON is parsed. If parsing then
                // fails, they stay cleared, while any DataHub or files from an earlier export stay
                // in place.
                AddressablesUtility.ClearGroup(addressableGroupName);
                
                var localizationStringTableName = $"{companyName}-{projectName}-{fileName}";
                var localizationFontTableName = $"{companyName}-{projectName}-{fileName}-Font";
                LocalizationUtility.ClearTableCollection(localizationStringTableName);
                LocalizationUtility.ClearTableCollection(localizationFontTableName);
                
                // Asset paths are relative to the project folder, which is the working directory
                // in the editor, so they can be used directly with System.IO. CreateDirectory does
                // nothing if the folder already exists.
                Directory.CreateDirectory(directoryPath);
                if (!Directory.Exists(localizationDirectory))
                {
                    Directory.CreateDirectory(localizationDirectory);
                }
                
                var sceneData = ParseJson(_jsonAsset);
                // A null result means the JSON could not be turned into scene data. The function
                // returns before any DataHub is created or any file is written.
                if (sceneData == null)
                {
                    EditorUtility.DisplayDialog(
                        "Error", 
                        "Failed to read the Figma JSON.", 
                        "OK");
                    return;
                }

                // An existing DataHub at the target path is reused rather than replaced, so
                // references to it elsewhere stay valid across re-exports.
                var dataHub = CreateAndSaveDataHub(directoryPath, fileName);
                // These parameters carry everything the generator needs besides the parsed scene:
                // the DataHub to fill, the source and output paths, and the names of the group and
                // tables cleared above. The image table name is left empty for this window.
                var dataHubParams = new DataHubParams
                {
                    ForUxPlus = false,
                    DataHub = dataHub,
                    ImportJsonPath = importPath,
                    ExportPath = directoryPath,
                    AddressablesGroupName = addressableGroupName,
                    LocalizationStringTableName = localizationStringTableName,
                    LocalizationFontTableName = localizationFontTableName,
                    LocalizationImageTableName = String.Empty,
                    LocalizationExportPath = localizationDirectory,
                    DefaultFont = _defaultFont
                };
                // sceneDataを解析して、UXMLとUSSの文字列を生成
                var (uxmlContent, ussContent) = JsonParser.GenerateUnityUxmlUss(sceneData, dataHubParams);

                // The DataHub is marked dirty and saved after generation, so whatever the
                // generator stored on it through the parameters is written to disk.
                EditorUtility.SetDirty(dataHub);
                AssetDatabase.SaveAssets();

                // UXMLファイルの書き出し
                WriteOutputFile(directoryPath, fileName, FigmaUiToolkitEditorItems.GeneratedWindowItemsFileExtension, uxmlContent);

                // スタイルファイルの書き出し
                WriteOutputFile(directoryPath, fileName, FigmaUiToolkitEditorItems.GeneratedStyleFileExtension, ussContent);

                // Refresh makes Unity import the UXML and USS just written through System.IO.
                // Without it, the LoadAssetAtPath call below would not find the new UXML.
                AssetDatabase.Refresh();
                
                
                var uxmlRelativePath = Path.Combine(directoryPath, fileName + FigmaUiToolkitEditorItems.GeneratedWindowItemsFileExtension);
                var uxmlAsset = AssetDatabase.LoadAssetAtPath<VisualTreeAsset>(uxmlRelativePath);
                // The chosen scene root must carry a DataHubRoot component. The asset and the
                // parsed layout are then handed to it and the component is marked dirty so the
                // scene records the change.
                var dataHubRoot = _figmaUIRoot.GetComponent<DataHubRoot>();
                dataHubRoot.SetDataHub(dataHub, uxmlAsset);
                EditorUtility.SetDirty(dataHubRoot);

                EditorUtility.DisplayDialog(
                    GetCode(StringCode.Dialog_Success), 
                    GetCode(StringCode.Import_Success_Message), 
                    GetCode(StringCode.Dialog_OK));
            }
            catch (Exception ex)
            {
                // Any exception from the steps above, including from the generator or file writes,
                // ends up here. Files and assets already written before the failure are left as
                // they are.
                Debug.LogError($"Figmaデータの処理中にエラーが発生しました: {ex.Message}");
                EditorUtility.DisplayDialog(
                    "Error", 
                    $"Figmaデータの処理中にエラーが発生しました: {ex.Message}", 
                    "OK");
            }
        }
        
        /// <summary>
        /// Undoes an export: it deletes the Addressables group, both localization tables and the
        /// three generated assets, then detaches them from the scene root. It asks for confirmation
        /// first.
        /// </summary>
        private void OnCancelImportClicked()
        {
            // This check repeats the button's enabled condition, so the handler behaves the same
            // however it is reached.
            if (_jsonAsset == null || _outputDirectory == null)
            {
                EditorUtility.DisplayDialog(
                    GetCode(StringCode.Dialog_Error),
                    GetCode(StringCode.CancelImport_Error_NotSelected),
                    GetCode(StringCode.Dialog_OK)
                );
                return;
            }

            // DisplayDialog with two buttons returns true only for the first one, which here is
            // the localized "Yes, Cancel".
            bool confirm = EditorUtility.DisplayDialog(
                GetCode(StringCode.CancelImport_Confirm_Title),
                GetCode(StringCode.CancelImport_Confirm_Message),
                GetCode(StringCode.CancelImport_Confirm_Yes),
                GetCode(StringCode.Dialog_No)
            );

            if (!confirm) return;

            try
            {
                var directoryPath = AssetDatabase.GetAssetPath(_outputDirectory);
                var importPath = AssetDatabase.GetAssetPath(_jsonAsset);
                var fileName = Path.GetFileNameWithoutExtension(importPath);
                
                // 削除対象のファイルパスを特定
                var addressableGroupName = $"{fileName[..Math.Min(3, fileName.Length)]}-{Application.productName.Replace(" ", "")}-{fileName}";
                AddressablesUtility.DeleteGroup(addressableGroupName);
                
                var localizationStringTableName = $"{fileName[..Math.Min(3, fileName.Length)]}-{Application.productName.Replace(" ", "")}-{fileName}";
                var localizationFontTableName = $"{fileName[..Math.Min(3, fileName.Length)]}-{Application.productName.Replace(" ", "")}-{fileName}-Font";
                LocalizationUtility.DeleteTableCollection(localizationStringTableName);
                LocalizationUtility.DeleteTableCollection(localizationFontTableName);
                
                var dataHubAssetPath = Path.Combine(directoryPath, fileName + FigmaUiToolkitEditorItems.GeneratedDataHubExtension);
                // DeleteAsset is called for each of the three generated paths. A path with no
                // asset returns false instead of throwing, so a partial earlier export can still
                // be cleaned up.
                AssetDatabase.DeleteAsset(dataHubAssetPath);
                AssetDatabase.DeleteAsset(Path.Combine(directoryPath, fileName + FigmaUiToolkitEditorItems.GeneratedWindowItemsFileExtension));
                AssetDatabase.DeleteAsset(Path.Combine(directoryPath, fileName + FigmaUiToolkitEditorItems.GeneratedStyleFileExtension));

                Debug.Log($"Figma UI Importer: {fileName} の関連アセットを削除しました。");
                
                // The scene root is optional here. If it is set and carries a DataHubRoot, both
                // references are cleared so it does not keep pointing at the deleted assets.
                if (_figmaUIRoot != null)
                {
                    var dataHubRoot = _figmaUIRoot.GetComponent<DataHubRoot>();
                    if (dataHubRoot != null)
                    {
                        dataHubRoot.SetDataHub(null,null);
                        EditorUtility.SetDirty(dataHubRoot);
                        Debug.Log($"'{_figmaUIRoot.name}' のDataHubRootの内容をクリアしました。");
                    }
                }
                
                // The refresh runs after all deletions, so the Project window reflects the removed
                // files once the dialog appears.
                AssetDatabase.Refresh();

                EditorUtility.DisplayDialog(
                    GetCode(StringCode.Dialog_Success),
                    GetCode(StringCode.CancelImport_Success_Message),
                    GetCode(StringCode.Dialog_OK)
                );
            }
            catch (Exception ex)
            {
                // The localized failure text ends with a line break, so the exception message
                // appears on its own line in the dialog.
                Debug.LogError("An error occurred while canceling the export.\n" + ex.Message);
                EditorUtility.DisplayDialog(
                    GetCode(StringCode.Dialog_Error),
                    GetCode(StringCode.CancelImport_Failed_Message) + ex.Message,
                    GetCode(StringCode.Dialog_OK)
                );
            }
        }

        /// <summary>
        /// UXMLとUSSファイルをディレクトリに書き出すユーティリティメソッド。
        /// </summary>
        /// <param name="directory">書き出し先ディレクトリ。</param>
        /// <param name="fileName">ファイルのベース名。</param>
        /// <param name="extension">ファイルの拡張子。</param>
        /// <param name="content">書き出すファイルの内容。</param>
        private void WriteOutputFile(string directory, string fileName, string extension, string content)
        {
            // Builds the path as directory plus base name plus extension. For example, folder
            // Assets/UI with name ABCMenu and extension .uxml gives Assets/UI/ABCMenu.uxml. An
            // existing file is overwritten.
            var path = Path.Combine(directory, fileName + extension);
            // The parent folder is created first, because File.WriteAllText throws if the
            // directory does not exist.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, content, System.Text.Encoding.UTF8);
        }

        /// <summary>
        /// UI操作に必要な入力が揃っているかを確認する。
        /// </summary>
        /// <returns>入力が有効であればtrue、でなければfalse。</returns>
        private bool IsInputValid()
        {
            // The checks run in a fixed order, JSON then output folder then localization folder.
            // Only the first missing input is reported per click.
            bool isValid = true;
            if (_jsonAsset == null)
            {
                EditorUtility.DisplayDialog("Error",FigmaUiToolkitEditorItems.ErrNotJsonFileSelected, FigmaUiToolkitEditorItems.ItemsOkButton);
                isValid = false;
            }
            else if (_outputDirectory == null)
            {
                EditorUtility.DisplayDialog("Error",FigmaUiToolkitEditorItems.ErrNotExportDirectorySelected, FigmaUiToolkitEditorItems.ItemsOkButton);
                isValid = false;
            }
            else if (_outputLocalization == null)
            {
                EditorUtility.DisplayDialog("Error",FigmaUiToolkitEditorItems.ErrNotExportLocalizationSelected, FigmaUiToolkitEditorItems.ItemsOkButton);
                isValid = false;
            }
            return isValid;
        }

        /// <summary>
        /// 指定されたディレクトリにDataHubアセットを作成し、参照を返します。
        /// </summary>
        private DataHub CreateAndSaveDataHub(string directoryPath, string fileName)
        {
            // The DataHub lives next to the UXML and USS under the same base name. Cancel builds
            // the same path to delete it.
            var dataHubAssetPath = Path.Combine(directoryPath, fileName + FigmaUiToolkitEditorItems.GeneratedDataHubExtension);
            var dataHub = AssetDatabase.LoadAssetAtPath<DataHub>(dataHubAssetPath);
            if (dataHub == null)
            {
                // The new instance becomes a project asset at once, so the scene root can
                // reference it after the export.
                dataHub = CreateInstance<DataHub>();
                AssetDatabase.CreateAsset(dataHub, dataHubAssetPath);
            }

            return dataHub;
        }
        
        /// <summary>
        /// 指定されたパスのJSONファイルをSceneData Classに保存したのち返す
        /// </summary>
        private SceneData ParseJson(TextAsset textAsset)
        {
            // The parser is given the asset path instead of the text already loaded in the
            // TextAsset, so it reads the file from disk itself.
            return JsonParser.ParseJsonFromFile(AssetDatabase.GetAssetPath(textAsset));
        }
        
    }
}
