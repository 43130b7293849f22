/*
 * Extension methods that repeat or remove a block of a context report, either the paragraphs
 * around a control or the table row that holds it, and keep the document's mapping and rule stores
 * in step with the edit. Each operation first loads new XbrlMapping and XbrlRule snapshots from
 * the document. It then edits the Word content and writes both stores back with SaveToWord.
 * Duplication pastes the block's formatted text next to it and pairs old and new controls by
 * position. Each copy then gets its original's mapping and group rule under its own control id.
 * Deletion drops the mappings and rules keyed to the block's controls, then deletes the content.
 */
using System.Collections.Generic;
using System.Linq;
using GarteLix.Addin;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using PRILATO.Common.WordAddin;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    /// <summary>
    /// Repeats and removes the blocks of a context report: tuple paragraphs and rows (a tuple
    /// mapping on the control) and repeatable paragraph groups (a RulerGroup on it). A copy gets the
    /// mappings and group rules of the block it copies, under the new controls' ids, with its facts
    /// emptied.
    /// </summary>
    public static class TupleUtils
    {
        /// <summary>
        /// Where the copy goes, relative to the block copied.
        /// </summary>
        public enum DuplicateBlockPosition
        {
            Above,
            Below
        }

        /// <summary>
        /// Null when the control has no mapping or its mapping is not a tuple.
        /// </summary>
        public static TupleMapping GetTupleMapping(this ContentControl contentControl, XbrlMapping xbrlMapping)
        {
            return xbrlMapping.FindMappingByCC(contentControl.ID) as TupleMapping;
        }

        public static void DuplicateTuplePara(this ContentControl contentControl, DuplicateBlockPosition position)
        {
            DuplicateBlock(contentControl, ParaRange(contentControl), position);
        }

        public static void DuplicateTupleRow(this ContentControl contentControl, DuplicateBlockPosition position)
        {
            DuplicateBlock(contentControl, RowRange(contentControl), position);
        }

        /// <summary>
        /// Each pass recomputes the row from the same control, so every copy is made from the
        /// original row; a count of zero or less adds nothing.
        /// </summary>
        public static void DuplicateTupleRows(this ContentControl contentControl, DuplicateBlockPosition position, int count)
        {
            for (int i = 0; i < count; i++)
            {
                DuplicateTupleRow(contentControl, position);
            }
        }

        public static void DuplicateGroupPara(this ContentControl contentControl, DuplicateBlockPosition position)
        {
            DuplicateBlock(contentControl, ParaRange(contentControl), position);
        }

        public static void DeleteTuplePara(this ContentControl contentControl)
        {
            var range = ParaRange(contentControl);
            DeleteBlock(range, () => range.Delete());
        }

        public static void DeleteGroupPara(this ContentControl contentControl)
        {
            var range = ParaRange(contentControl);
            DeleteBlock(range, () => range.Delete());
        }

        /// <summary>
        /// The table row holding the control goes as a whole, through the row's own Delete rather
        /// than its range.
        /// </summary>
        public static void DeleteTupleRow(this ContentControl contentControl)
        {
            var row = contentControl.Range.Rows[1];
            DeleteBlock(row.Range, () => row.Delete());
        }

        /// <summary>
        /// The whole paragraphs that hold the control, its start and end marks included.
        /// </summary>
        private static Range ParaRange(ContentControl contentControl)
        {
            var range = contentControl.Range;
            // Widening by one character on each side takes in the control's own start and end
            // marks, so the block holds the control and not only its contents; Expand then grows
            // it to whole paragraphs.
            var block = range.Document.Range(range.Start - 1, range.End + 1);
            block.Expand(WdUnits.wdParagraph);
            return block;
        }

        private static Range RowRange(ContentControl contentControl)
        {
            return contentControl.Range.Rows[1].Range;
        }

        private static void DuplicateBlock(ContentControl contentControl, Range block, DuplicateBlockPosition position)
        {
            var doc = contentControl.Range.Document;
            var xbrlMapping = new XbrlMapping(doc);
            var xbrlRule = new XbrlRule(doc);
            using (new TurnOffContentControlAddFobidden())
            {
                // Captured before the paste, because the pasted text adds new controls to the
                // document.
                List<ContentControl> originals = block.ContentControls.ToList();
                // Above pastes at the block's start and pushes the original down; Below pastes at
                // its end. Either way the copy occupies at to at + length, e.g. a block spanning
                // 100 to 140 copied Below lands at 140 to 180.
                int at = position == DuplicateBlockPosition.Above ? block.Start : block.End;
                int length = block.End - block.Start;
                var target = doc.Range(at, at);
                target.FormattedText = block.FormattedText;
                // The copy's controls come back in document order, which matches the order of the
                // originals.
                List<ContentControl> copies = doc.Range(at, at + length).ContentControls.ToList();

                // The copy holds the same controls in the same order, so they pair by position.
                // Tuples come first, so that the fields of a copied tuple can point at the copy.
                var pairs = originals.Zip(copies, (o, c) => new { Original = o, Copy = c }).ToList();
                var newTupleIds = new Dictionary<string, string>();
                foreach (var pair in pairs)
                {
                    var tuple = xbrlMapping.FindMappingByCC(pair.Original.ID) as TupleMapping;
                    if (tuple != null)
                    {
                        // Add replaces the empty id with the next free numeric id. The copy keeps
                        // its parent tuple id for now, and the last loop re-points it if that
                        // parent was copied too.
                        var copy = xbrlMapping.Add(new TupleMapping("", pair.Copy.ID, tuple.EleName, tuple.TupleId));
                        newTupleIds[tuple.Id] = copy.Id;
                    }
                }
                foreach (var pair in pairs)
                {
                    var mapping = xbrlMapping.FindMappingByCC(pair.Original.ID);
                    if (mapping != null && !(mapping is TupleMapping))
                    {
                        Mapping copy;
                        var item = mapping as ItemMapping;
                        if (item != null)
                        {
                            copy = new ItemMapping("", pair.Copy.ID, item.EleName, item.TupleId)
                            {
                                ContextId = item.ContextId,
                                Unit = item.Unit,
                                Format = item.Format,
                                Decimals = item.Decimals
                            };
                            // The pasted text carries the original's value, so the copy's control
                            // is emptied and its fact starts blank.
                            XbrlUtils.ClearCCValue(pair.Copy, null);
                        }
                        else
                        {
                            copy = new Mapping("", pair.Copy.ID, mapping.EleName, mapping.TupleId);
                        }
                        xbrlMapping.Add(copy);
                    }
                    // A copied repeatable group keeps the name and visibility of the group it
                    // copies.
                    var group = xbrlRule.RulerGroups.FirstOrDefault(g => g.CC == pair.Original.ID);
                    if (group != null)
                    {
                        xbrlRule.RulerGroups.Add(new RulerGroup { CC = pair.Copy.ID, Name = group.Name, Visible = group.Visible });
                    }
                }
                // A field of a copied tuple belongs to the copy.
                foreach (var m in xbrlMapping.Mappings.Where(m => copies.Any(c => c.ID == m.CCid)))
                {
                    string newId;
                    // Only tuples copied in this call are re-pointed; a field whose tuple lies
                    // outside the block keeps its tuple id.
                    if (!string.IsNullOrEmpty(m.TupleId) && newTupleIds.TryGetValue(m.TupleId, out newId))
                    {
                        m.TupleId = newId;
                    }
                }
            }
            // Both stores are written whole, replacing their document parts, once all three passes
            // are done.
            xbrlMapping.SaveToWord(doc);
            xbrlRule.SaveToWord(doc);
        }

        /// <summary>
        /// Drops the mappings and rules of every control in the block, then deletes the block.
        /// </summary>
        private static void DeleteBlock(Range block, System.Action delete)
        {
            var doc = block.Document;
            var xbrlMapping = new XbrlMapping(doc);
            var xbrlRule = new XbrlRule(doc);
            // Ids are gathered before the deletion, while the controls still exist.
            var ids = new HashSet<string>(block.ContentControls.Select(c => c.ID));
            xbrlMapping.Mappings.RemoveAll(m => ids.Contains(m.CCid));
            xbrlRule.RulerGroups.RemoveAll(r => ids.Contains(r.CC));
            xbrlRule.RulerOptions.RemoveAll(r => ids.Contains(r.CC));
            xbrlRule.RulerSuits.RemoveAll(r => ids.Contains(r.CC));
            xbrlRule.RulerSelects.RemoveAll(r => ids.Contains(r.CC));
            // A link is dropped only when its target control lies in the block.
            xbrlRule.RulerLinks.RemoveAll(r => ids.Contains(r.ToCC));
            WordHelper.UnlockRangeControl(block);
            delete();
            xbrlMapping.SaveToWord(doc);
            xbrlRule.SaveToWord(doc);
        }
    }
}
