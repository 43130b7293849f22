/*
 * Turns off revision display on a Word document while a HideReversions instance lives and turns it
 * back on at Dispose, so callers can wrap their work in a using block.
 */
using System;
using NetOffice.WordApi;


namespace PRILATO.Common.WordAddin
{
    /// <summary>
    /// 临时隐藏修订
    /// </summary>
    class HideReversions : IDisposable
    {
        private Document wordDoc;
        private bool showRevisionsChanged;

        public HideReversions(Document wordDoc)
        {
            this.wordDoc = WordHelper.DuplicateDocProxy(wordDoc);
            if (((_Document)this.wordDoc).ShowRevisions)
            {
                ((_Document)wordDoc).ShowRevisions = false;
                // Dispose turns display back on only when this flag shows that the constructor
                // turned it off.
                showRevisionsChanged = true;
            }
        }




        public void Dispose()
        {
            try
            {
                if (showRevisionsChanged)
                {
                    ((_Document)wordDoc).ShowRevisions = true;
                }
            }
            catch
            {
            }
        }


    }
}
