/*
 * Carries the two content controls that stand for the yes and no boxes of a checkbox pair, and
 * turns their state into a three-valued result. CheckStatus is null if either control is missing
 * or neither is checked. It is true whenever CCTrue is checked, even if both are, and false only
 * when CCFalse alone is checked.
 */
using NetOffice.WordApi;
using System;

namespace PRILATO.Common.WordAddin
{
    class CheckBoxStatusChangedEventArgs : EventArgs
    {
        public CheckBoxStatusChangedEventArgs(ContentControl ccTrue, ContentControl ccFalse)
        {
            this.CCTrue = ccTrue;
            this.CCFalse = ccFalse;
        }
        public bool? CheckStatus
        {
            get
            {
                if (this.CCTrue == null || this.CCFalse == null)
                {
                    return null;
                }
                if (this.CCTrue.Checked)
                {
                    return true;
                }
                if (this.CCFalse.Checked)
                {
                    return false;
                }
                return null;
            }
        }

        public ContentControl CCTrue { get; private set; }

        public ContentControl CCFalse { get; private set; }
    }
}
