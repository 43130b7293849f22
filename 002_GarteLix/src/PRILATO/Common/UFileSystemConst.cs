namespace PRILATO.Common
{
    public static class UFileSystemConst
    {
        /// <summary>Folder (beside the add-in) of the report templates the add-in takes building blocks from.</summary>
        public const string _staticResourceFolderPath = "FormTemplate";
    }
}
