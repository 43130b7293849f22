using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace PRILATO.Common.Utils
{
    /// <summary>
    /// An OLE drop target for a foreign window (Word's document pane): OLE calls it while something
    /// is dragged over the window, and it raises the drag events with the Windows Forms arguments.
    /// Only drags carrying data of <c>dataType</c> are offered to the handlers; others get no effect.
    /// OLE drag and drop exists only on Windows; elsewhere register and revoke do nothing.
    /// </summary>
    public class DropTarget : IOleDropTarget
    {
        private const int S_OK = 0;

        private readonly Type dataType;
        private IDataObject lastData;

        public event Action<DragEventArgs> OnDragEnter;
        public event Action<DragEventArgs> OnDragOver;
        public event Action<DragEventArgs> OnDragDrop;

        /// <param name="hwnd">the window the target is registered for (see <see cref="RegisterDragDrop"/>).</param>
        public DropTarget(IntPtr hwnd, Type dataType)
        {
            this.dataType = dataType;
        }

        public static void RegisterDragDrop(IntPtr hwnd, DropTarget target)
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                NativeMethods.RegisterDragDrop(hwnd, target);
        }

        public static void RevokeDragDrop(IntPtr hwnd)
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                NativeMethods.RevokeDragDrop(hwnd);
        }

        int IOleDropTarget.OleDragEnter(object pDataObj, int grfKeyState, long pt, ref int pdwEffect)
        {
            lastData = pDataObj as IDataObject ?? new DataObject(pDataObj);
            pdwEffect = Raise(OnDragEnter, lastData, grfKeyState, pt, pdwEffect);
            return S_OK;
        }

        int IOleDropTarget.OleDragOver(int grfKeyState, long pt, ref int pdwEffect)
        {
            pdwEffect = Raise(OnDragOver, lastData, grfKeyState, pt, pdwEffect);
            return S_OK;
        }

        int IOleDropTarget.OleDragLeave()
        {
            lastData = null;
            return S_OK;
        }

        int IOleDropTarget.OleDrop(object pDataObj, int grfKeyState, long pt, ref int pdwEffect)
        {
            var data = pDataObj as IDataObject ?? new DataObject(pDataObj);
            pdwEffect = Raise(OnDragDrop, data, grfKeyState, pt, pdwEffect);
            lastData = null;
            return S_OK;
        }

        private int Raise(Action<DragEventArgs> handler, IDataObject data, int keyState, long pt, int allowedEffect)
        {
            if (handler == null || data == null || (dataType != null && !data.GetDataPresent(dataType)))
                return (int)DragDropEffects.None;
            // POINTL comes packed: x in the low 32 bits, y in the high 32 bits (screen coordinates).
            int x = unchecked((int)(pt & 0xFFFFFFFF));
            int y = unchecked((int)(pt >> 32));
            var e = new DragEventArgs(data, keyState, x, y, (DragDropEffects)allowedEffect, DragDropEffects.None);
            handler(e);
            return (int)e.Effect;
        }

        private static class NativeMethods
        {
            [DllImport("ole32.dll")]
            public static extern int RegisterDragDrop(IntPtr hwnd, IOleDropTarget target);

            [DllImport("ole32.dll")]
            public static extern int RevokeDragDrop(IntPtr hwnd);
        }
    }

    /// <summary>OLE's IDropTarget, as OLE calls it.</summary>
    [ComImport]
    [Guid("00000122-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IOleDropTarget
    {
        [PreserveSig]
        int OleDragEnter([In, MarshalAs(UnmanagedType.Interface)] object pDataObj, [In] int grfKeyState, [In] long pt, [In, Out] ref int pdwEffect);

        [PreserveSig]
        int OleDragOver([In] int grfKeyState, [In] long pt, [In, Out] ref int pdwEffect);

        [PreserveSig]
        int OleDragLeave();

        [PreserveSig]
        int OleDrop([In, MarshalAs(UnmanagedType.Interface)] object pDataObj, [In] int grfKeyState, [In] long pt, [In, Out] ref int pdwEffect);
    }
}
