namespace Nordalio
{
    /// <summary>
    /// How the file logger names the sub-folder of the log folder.
    /// </summary>
    public enum FolderMode
    {
        Daily,
        Weekly,
        Monthly
    }
}
