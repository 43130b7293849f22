/*
 * Binds a few Windows Imaging Component entry points by P/Invoke to the proxy functions exported
 * from WindowsCodecs.dll, each of which takes the COM interface pointer as its first argument.
 * Every import sets PreserveSig, so an HRESULT comes back as an int that the caller must check,
 * and no exception is raised. The factory calls create a decoder, a format converter or a flip
 * rotator and return it as a raw IntPtr. A converter or rotator must be created this way before
 * its Initialize is called with it as THIS_PTR.
 */
using System;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace Wic.ComTypes
{
    internal enum WICBitmapTransformOptions
    {
        WICBitmapTransformFlipVertical = 16
    }

    internal enum WICDecodeOptions
    {
        WICDecodeMetadataCacheOnDemand = 0
    }

    internal enum WICPaletteType
    {
        WICPaletteTypeCustom = 0,
    }

    internal enum DitherType
    {
        DitherTypeNone = 0,
    }

    /// <summary>
    /// Sequential layout keeps x, y, width and height as four consecutive ints for native calls.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct Int32Rect
    {
        internal int x;
        internal int y;
        internal int width;
        internal int height;
    }

    internal static class WICImagingFactory
    {
        [DllImport("WindowsCodecs.dll", EntryPoint = "IWICImagingFactory_CreateDecoderFromStream_Proxy", PreserveSig = true)]
        internal extern static int CreateDecoderFromStream(IntPtr pICodecFactory, System.Runtime.InteropServices.ComTypes.IStream pIStream, ref Guid guidVendor, WICDecodeOptions metadataFlags, out IntPtr ppIDecode);

        [DllImport("WindowsCodecs.dll", EntryPoint = "IWICImagingFactory_CreateFormatConverter_Proxy", PreserveSig = true)]
        internal extern static int CreateFormatConverter(IntPtr pICodecFactory, out IntPtr ppFormatConverter);

        [DllImport("WindowsCodecs.dll", EntryPoint = "IWICImagingFactory_CreateBitmapFlipRotator_Proxy", PreserveSig = true)]
        internal extern static int CreateBitmapFlipRotator(IntPtr pICodecFactory, out IntPtr ppBitmapFlipRotator);
    }

    internal static class WICBitmapFlipRotator
    {
        [DllImport("WindowsCodecs.dll", EntryPoint = "IWICBitmapFlipRotator_Initialize_Proxy", PreserveSig = true)]
        internal extern static int Initialize(IntPtr THIS_PTR, IntPtr pISource, WICBitmapTransformOptions options);
    }

    internal static class WICFormatConverter
    {
        [DllImport("WindowsCodecs.dll", EntryPoint = "IWICFormatConverter_Initialize_Proxy", PreserveSig = true)]
        internal extern static int Initialize(IntPtr THIS_PTR, IntPtr pISource, ref Guid dstPixelFormatGuid, DitherType dither, IntPtr pIPalette, double alphaThresholdPercent, WICPaletteType paletteTranslate);
    }

}
