namespace PRILATO.Common
{
    /// <summary>Window messages the add-in watches on Word's windows.</summary>
    public enum WindowsMessages
    {
        WM_MOVE = 0x0003,
        WM_SIZE = 0x0005,
        SBM_SETSCROLLINFO = 0x00E9,
        WM_PARENTNOTIFY = 0x0210
    }
}
