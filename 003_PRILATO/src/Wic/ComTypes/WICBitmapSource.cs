/*
 * Binds WindowsCodecs.dll proxy functions that read a WIC bitmap source's size and copy its
 * pixels.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;

namespace Wic.ComTypes
{
    class WICBitmapSource
    {
        [DllImport("WindowsCodecs.dll", EntryPoint = "IWICBitmapSource_GetSize_Proxy")]
        internal extern static int GetSize(IntPtr THIS_PTR, out UInt32 puiWidth, out UInt32 puiHeight);

        /// <summary>
        /// Copies the pixels inside prc, stride bytes per row, into an unmanaged buffer of
        /// cbPixelsSize bytes.
        /// </summary>
        [DllImport("WindowsCodecs.dll", EntryPoint = "IWICBitmapSource_CopyPixels_Proxy")]
        internal extern static int CopyPixels(IntPtr THIS_PTR, ref Int32Rect prc, uint cbStride, uint cbPixelsSize, IntPtr pvPixels);
    }
}
