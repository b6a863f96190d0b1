namespace FigmaToUnityUiToolKit.Internal
{
    public static class FigmaToUnityUiToolKitUtility
    {
        private static readonly char[] InvalidFileNameChars = { '\\', '/', ':', '*', '?', '"', '<', '>', '|' };

        /// <summary>
        /// Turns a Figma layer id with its extension into the file name the exported image has:
        /// characters that a file system refuses become '_', so "12:34.png" gives "12_34.png".
        /// </summary>
        public static string FigmaIdToFileName(string figmaId)
        {
            var chars = figmaId.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
            {
                if (System.Array.IndexOf(InvalidFileNameChars, chars[i]) >= 0) chars[i] = '_';
            }
            return new string(chars);
        }
    }
}
