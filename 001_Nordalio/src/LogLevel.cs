namespace Nordalio
{
    /// <summary>
    /// Log levels, stored in the settings file by name.
    /// </summary>
    public enum LogLevel
    {
        Debug,
        Information,
        Warning,
        Error
    }
}
