/*
 * Turns off revision tracking on a Word document for the span of a using block. The constructor
 * records whether tracking was on and switches it off, and Dispose switches it back on only in
 * that case, so a document that never tracked revisions is left untouched; errors while restoring
 * are ignored.
 */
using System;

namespace PRILATO.Common.WordAddin
{
    /// <summary>
    /// 关了修订
    /// </summary>
    public class TurnoffTrackVersion : IDisposable
    {

        private NetOffice.WordApi.Document wordDoc;

        private bool trackRevisionsChanged;

        /// <summary>
        /// 关了修订
        /// </summary>
        public TurnoffTrackVersion(NetOffice.WordApi.Document wordDoc)
        {
            this.wordDoc = wordDoc;
            if (this.wordDoc.TrackRevisions)
            {
                wordDoc.TrackRevisions = false;
                trackRevisionsChanged = true;
            }
        }

        public void Dispose()
        {
            try
            {
                if (trackRevisionsChanged)
                {
                    wordDoc.TrackRevisions = true;
                }
            }
            catch
            {
            }
        }
    }
}
