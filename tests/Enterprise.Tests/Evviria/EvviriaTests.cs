/*
 * Exercises the Evviria wrapper against the native engine: pages and documents, rendering,
 * attachments, text handles, fonts, paths and the annotation icon provider. Each test builds its
 * handles through EvviriaEngine and calls the wrapper. It then reads Library.GetLastError to see
 * the code the wrapper left for that call. Closing or releasing an object clears its pointer, so a
 * second call finds no handle. The tests see that as InvaildHandle, or as success for the text
 * handles.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using Evviria;
using Evviria.PDF;
using Evviria.PDF.Annotations;
using Xunit;

namespace Enterprise.Tests.Evviria
{
    // One class: the engine (PDFium underneath) is process-wide and not thread-safe.
    public class EvviriaTests
    {
        [Fact]
        public void LoadPageThenCloseReleasesPageAndDocumentOnce()
        {
            Document document = EvviriaEngine.OpenSample();
            // Loads page 0 with its annotations, using a new Pause.
            Page page = document.LoadPage(0, (uint)PageLoadFlags.Annot, new Pause());
            Assert.NotNull(page);
            Assert.Equal(ErrorCode.Success, Library.GetLastError());

            page.Close();
            Assert.Equal(ErrorCode.Success, Library.GetLastError());
            // Close zeroes the pointer, so the second Close reports an invalid handle instead of
            // closing again.
            Assert.Equal(0, page.pointer);
            page.Close();
            Assert.Equal(ErrorCode.InvaildHandle, Library.GetLastError());

            document.Close();
            Assert.Equal(ErrorCode.Success, Library.GetLastError());
            Assert.Equal(0, document.pointer);
            document.Close();
            Assert.Equal(ErrorCode.InvaildHandle, Library.GetLastError());
        }

        [Fact]
        public void LoadPageOutsideTheDocumentReportsParam()
        {
            Document document = EvviriaEngine.OpenSample();
            // The sample has one page, so index 3 is out of range: LoadPage returns null and sets
            // Param.
            Assert.Null(document.LoadPage(3, 0, null));
            Assert.Equal(ErrorCode.Param, Library.GetLastError());
            document.Close();
        }

        [Fact]
        public void RenderPageDrawsTheTextUprightAndRejectsBadPixelSources()
        {
            Document document = EvviriaEngine.OpenSample();
            Page page = document.LoadPage(0, 0, null);
            // 2 pixels per point, y flipped: the text baseline (y = 40) lands on row 200 - 80 = 120.
            PixelSource pixels = new PixelSource { Format = PixelFormat.Format32bppArgb, Width = 400, Height = 200 };
            Assert.True(page.RenderPage(pixels, new Matrix(2, 0, 0, -2, 0, 200), (uint)RenderFlags.Annot, null));
            int above = 0, below = 0;
            // Walks the buffer four bytes at a time, one pixel each, and counts a pixel as dark
            // when its first byte is below 128.
            for (int i = 0; i < pixels.PixelBuffer.Length; i += 4)
            {
                if (pixels.PixelBuffer[i] < 128)
                {
                    // i / 4 / 400 is the pixel row, since a row is 400 pixels. For example, byte
                    // 200000 is pixel 50000, which is row 125 and is counted below.
                    if (i / 4 / 400 < 121) above++; else below++;
                }
            }
            // Upright text puts most of its ink above the baseline row. A render with y not
            // flipped would put most dark pixels below it.
            Assert.True(above > 500, "text pixels above the baseline: " + above);
            Assert.True(below < above / 5, "pixels below the baseline: " + below);

            // A null pixel source is a Param error, while a 16-bit grayscale format is refused as
            // Unsupported.
            Assert.False(page.RenderPage(null, new Matrix(), 0, null));
            Assert.Equal(ErrorCode.Param, Library.GetLastError());
            pixels.Format = PixelFormat.Format16bppGrayScale;
            Assert.False(page.RenderPage(pixels, new Matrix(), 0, null));
            Assert.Equal(ErrorCode.Unsupported, Library.GetLastError());
            page.Close();
            document.Close();
        }

        [Fact]
        public void CreateAttachmentEmbedsAFileAndRejectsAMissingOne()
        {
            string file = Path.GetTempFileName();
            System.IO.File.WriteAllText(file, "attached");
            Document document = EvviriaEngine.OpenSample();
            Attachment attachment = document.CreateAttachment(new FileInfo(file), 0, true);
            Assert.NotNull(attachment);
            Assert.NotEqual(0, attachment.pointer);
            Assert.Equal(ErrorCode.Success, Library.GetLastError());

            // A FileInfo for a file that does not exist makes CreateAttachment return null with
            // Param.
            Assert.Null(document.CreateAttachment(new FileInfo(file + ".missing"), 0, true));
            Assert.Equal(ErrorCode.Param, Library.GetLastError());
            document.Close();
            Assert.Equal(ErrorCode.Success, Library.GetLastError());
            System.IO.File.Delete(file);
        }

        [Fact]
        public void TextHandlesReleaseOnceAndThenReportSuccessWithoutAHandle()
        {
            Document document = EvviriaEngine.OpenSample();
            Page page = document.LoadPage(0, 0, null);
            EvviriaEngine.FSPDF_TextPage_LoadWithOption((IntPtr)page.pointer, 0, out IntPtr text);
            EvviriaEngine.FSPDF_TextPage_ExtractLinks(text, out IntPtr links);
            EvviriaEngine.BStr pattern = EvviriaEngine.Str("Evviria");
            EvviriaEngine.FSPDF_TextPage_StartSearch(text, ref pattern, 0, 0, out IntPtr search);
            EvviriaEngine.FSCRT_BStr_Clear(ref pattern);
            EvviriaEngine.FSPDF_TextPage_SelectByRange(text, 0, 5, out IntPtr selection);

            // The text page, its links, a search and a range selection are made on the native side
            // and wrapped by setting their pointer fields.
            TextSearch textSearch = new TextSearch { pointer = (long)search };
            TextSelection textSelection = new TextSelection { pointer = (long)selection };
            TextPage textPage = new TextPage { pointer = (long)text, linkPointer = (long)links };
            Assert.True(textSearch.Release());
            Assert.True(textSelection.Release());
            // Releasing the text page clears both its pointer and its link pointer.
            Assert.True(textPage.Release());
            Assert.Equal(0, textPage.pointer);
            Assert.Equal(0, textPage.linkPointer);
            // Unlike Page, Font and PDFPath, a second Release on these text handles returns true
            // and leaves Success.
            Assert.True(textPage.Release());
            Assert.True(textSearch.Release());
            Assert.Equal(ErrorCode.Success, Library.GetLastError());
            page.Close();
            document.Close();
        }

        [Fact]
        public void UnloadReleasesTheIconProviderAndTheEngineStartsAgainForSystemFonts()
        {
            int asked = 0, released = 0;
            // The counters record how often the provider's info is asked for and how often it is
            // released.
            AnnotIconProvider provider = new AnnotIconProvider
            {
                ReleaseFunc = data => { released++; return true; },
                GetInfoFunc = data => { asked++; return new IconProviderInfo { IDName = "TestIcons", Version = 2 }; },
                HasIconFunc = (data, type, name) => false,
                CanChangeColorFunc = (data, type, name) => false,
                GetIconFunc = (data, type, name, color) => null,
                SetShadingColorFunc = (data, type, name, color, index) => null,
                GetDisplaySizeFunc = (data, type, name) => new System.Windows.Size(8, 8),
            };
            // A provider with no delegates set is refused with Param.
            Library.SetAnnotIconProvider(new AnnotIconProvider());
            Assert.Equal(ErrorCode.Param, Library.GetLastError());
            Library.SetAnnotIconProvider(provider);
            Assert.Equal(ErrorCode.Success, Library.GetLastError());
            // Registering the provider asks for its info once.
            Assert.Equal(1, asked);

            // Unload releases the registered provider once. LoadSystemFonts then starts the engine
            // again, and a document opens and loads a page as before.
            Library.Unload();
            Assert.Equal(ErrorCode.Success, Library.GetLastError());
            Assert.Equal(1, released);
            Library.LoadSystemFonts();
            Assert.Equal(ErrorCode.Success, Library.GetLastError());
            Document document = EvviriaEngine.OpenSample();
            Page page = document.LoadPage(0, 0, null);
            Assert.NotNull(page);
            page.Close();
            document.Close();
        }

        [Fact]
        public void FontReleaseReleasesAStandardFont()
        {
            // The handle comes straight from the engine, so the wrapper's Release is the call that
            // frees it.
            EvviriaEngine.FSCRT_Font_CreateStandard((int)StandardFontID.TimesB, out IntPtr handle);
            Assert.True(new Font { pointer = (long)handle }.Release());
            Assert.Equal(ErrorCode.Success, Library.GetLastError());
            // A Font whose pointer was never set is reported as InvaildHandle.
            Assert.False(new Font().Release());
            Assert.Equal(ErrorCode.InvaildHandle, Library.GetLastError());
        }

        [Fact]
        public void PathAcceptsValidPointsAndReportsBadOnes()
        {
            PDFPath path = PDFPath.Create();
            Assert.NotNull(path);
            Assert.True(path.AddPathPoint(new PathPoint((uint)PathPointType.MoveTo, new List<PointF> { new PointF(0, 0) })));
            Assert.True(path.AddPathPoint(new PathPoint((uint)PathPointType.LineTo, new List<PointF> { new PointF(5, 5) })));
            // A Bezier segment needs three points.
            Assert.False(path.AddPathPoint(new PathPoint((uint)PathPointType.BezierTo, new List<PointF> { new PointF(1, 1) })));
            Assert.Equal(ErrorCode.Param, Library.GetLastError());
            // The path holds two points, so index 2 is past the end and gives NotFound, while
            // index 1 removes the line point.
            Assert.False(path.RemovePathPoint(2));
            Assert.Equal(ErrorCode.NotFound, Library.GetLastError());
            Assert.True(path.RemovePathPoint(1));
            path.Clear();
            // Clear empties the path, so even index 0 is not found.
            Assert.False(path.RemovePathPoint(0));
            Assert.True(path.Release());
            // A second Release finds the handle gone.
            Assert.False(path.Release());
            Assert.Equal(ErrorCode.InvaildHandle, Library.GetLastError());
        }
    }
}
