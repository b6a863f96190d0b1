namespace FigmaToUnityUiToolKit.Internal
{
    /// <summary>
    /// Paths of the package's own editor views, the extensions of the generated files and the
    /// input error messages of the window.
    /// </summary>
    internal static class FigmaUiToolkitEditorItems
    {
        public const string PackageName = "com.renlaro-games.figma-to-unity-ui-toolkit";

        public const string GeneratedWindowItemsFileExtension = ".uxml";
        public const string GeneratedStyleFileExtension = ".uss";
        public const string GeneratedDataHubExtension = ".asset";

        public const string ErrNotJsonFileSelected = "Select the Figma JSON file to import.";
        public const string ErrNotExportDirectorySelected = "Select the output directory.";
        public const string ErrNotExportLocalizationSelected = "Select the folder for the localization tables.";
        public const string ItemsOkButton = "OK";

        public static string GetPackageRootPath() => "Packages/" + PackageName;

        public static string GetUXFigmaWindowPath() => "Tool/FigmaDesignToUITK.uxml";

        public static string GetUXFigmaStylePath() => "Tool/FigmaDesignToUITK.uss";

        /// <summary>
        /// The full asset path of the window's UXML, shown in the window when it cannot be loaded.
        /// </summary>
        public static string GetUXFigmaWindowItemsPath() => GetPackageRootPath() + "/" + GetUXFigmaWindowPath();
    }
}
