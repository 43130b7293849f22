/*
 * Sets one font name across a whole Word document when one of three ribbon buttons is clicked, and
 * each button id maps to its own font and its own resource image. OnRibbonAction resolves the
 * document that hosts the clicked control and passes it to SetFont, which runs inside a
 * WordAppLockScreen scope and a CustomRecord scope. SetFont unlocks any locked content controls
 * for the duration of the change. It then applies the font to the main range, floating shapes,
 * inline shapes and each story range, and finally relocks those controls.
 */
using PRILATO.Common.Utils;
using PRILATO.Common.WordAddin;
using NetOffice.OfficeApi;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace GarteLix.Addin.RibbonHandlers
{
    /// <summary>
    /// 改字体
    /// </summary>
    class ChangeFont : RibbonHandlerBase
    {
        public override string[] RibbonIds
        {
            get
            {
                return new[] { "btnChangeSongti", "btnChangeKaiti", "btnChangeHuawenkaiti" };
            }
        }

        /// <summary>
        /// Each known button id has its own resource key; any other id gets null, so that control
        /// shows no image.
        /// </summary>
        public override Bitmap GetImage(IRibbonControl control)
        {
            if (control.Id == "btnChangeSongti")
            {
                return ResourceHelper.TryGetImage("SYS-");
            }
            else if (control.Id == "btnChangeKaiti")
            {
                return ResourceHelper.TryGetImage("SYS,");
            }
            else if (control.Id == "btnChangeHuawenkaiti")
            {
                return ResourceHelper.TryGetImage("SYS.");
            }

            return null;
        }

        public override void OnRibbonAction(IRibbonControl control, bool? pressed = null)
        {
            // The document is the one hosting the clicked control, and it is disposed when the
            // handler ends; if none is found, nothing changes.
            using (var doc = WordAddinBase.Instance.Application.GetHostingDoc(control))
            {
                if (doc == null)
                {
                    return;
                }

                // An id outside the three known ones falls through every branch, so no font is
                // set.
                if (control.Id == "btnChangeSongti")
                {
                    SetFont(doc, "宋体");
                }
                else if (control.Id == "btnChangeKaiti")
                {
                    SetFont(doc, "楷体_GB2312");
                }
                else if (control.Id == "btnChangeHuawenkaiti")
                {
                    SetFont(doc, "华文楷体");
                }
            }
        }

        private void SetFont(Document wordDoc, string font)
        {
            using (new WordAppLockScreen())
            {
                using (new CustomRecord("改字体"))
                {
                    var allCCs = wordDoc.GetAllContentControls();

                    // The list gathers only the controls found locked, which are unlocked so their
                    // contents accept the font; the finally block relocks exactly these and leaves
                    // controls that were already unlocked as they were.
                    List<ContentControl> unlockedCCs = new List<ContentControl>();
                    foreach (var cc in allCCs)
                    {
                        if (cc.LockContents)
                        {
                            unlockedCCs.Add(cc);
                            cc.LockContents = false;
                        }
                    }

                    try
                    {
                        // The main range is set first and outside any inner try, so a failure here
                        // skips the shape passes and goes straight to relocking before the
                        // exception leaves the method.
                        wordDoc.Range().Font.Name = font;

                        // Text in floating shapes lies outside the main range; each shape is tried
                        // separately so a failure on one does not stop the others, and a failure
                        // reading the collection ends only this pass.
                        try
                        {
                            using (var shapes = wordDoc.Shapes)
                            {
                                foreach (NetOffice.WordApi.Shape shape in shapes)
                                {
                                    using (var range = shape.TextFrame.TextRange)
                                    {
                                        try
                                        {
                                            range.Font.Name = font;
                                        }
                                        catch { }
                                    }
                                }
                            }
                        }
                        catch { }

                        try
                        {
                            using (var inlineShapes = wordDoc.InlineShapes)
                            {
                                foreach (InlineShape inlineShape in inlineShapes)
                                {
                                    using (var range = inlineShape.Range)
                                    {
                                        try
                                        {
                                            range.Font.Name = font;
                                        }
                                        catch { }
                                    }
                                }
                            }
                        }
                        catch { }

                        try
                        {
                            // Story ranges reach parts of the document outside the main text, such
                            // as headers, footers and footnotes; each is set in its own try.
                            using (var storyRanges = wordDoc.StoryRanges)
                            {
                                foreach (Range range in storyRanges)
                                {
                                    try
                                    {
                                        range.Font.Name = font;
                                    }
                                    catch { }
                                }
                            }
                        }
                        catch { }

                    }
                    finally
                    {
                        // Relocking runs even when setting the font threw, and a control that
                        // cannot be relocked is skipped so the rest are still relocked.
                        foreach (var cc in unlockedCCs)
                        {
                            try
                            {
                                cc.LockContents = true;
                            }
                            catch { }
                        }
                    }
                }
            }
        }
    }
}
