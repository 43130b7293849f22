/*
 * Binds WindowsCodecs.dll proxy functions that count the frames in a WIC decoder and fetch one
 * frame by index.
 */
using System;
using System.Runtime.InteropServices;

namespace Wic.ComTypes
{
    class WICBitmapDecoder
    {
        /// <summary>
        /// Returns an HRESULT, and the count comes back through the out parameter.
        /// </summary>
        [DllImport("WindowsCodecs.dll", EntryPoint = "IWICBitmapDecoder_GetFrameCount_Proxy")]
        internal extern static int GetFrameCount(IntPtr THIS_PTR, /* out */ out UInt32 pFrameCount);

        [DllImport("WindowsCodecs.dll", EntryPoint = "IWICBitmapDecoder_GetFrame_Proxy")]
        internal extern static int GetFrame(IntPtr THIS_PTR, UInt32 index, /* out */ out IntPtr ppIFrameDecode);
    }
}
