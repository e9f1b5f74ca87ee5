namespace PelteMex.Core
{
    /// <summary>
    /// Places, in the app's string table, of the file dialogs' filter names.
    /// </summary>
    public static class SysStrFileDlg
    {
        public const int TextFiles = (int)AppStringsCommonItem.TextFiles;
    }
}
