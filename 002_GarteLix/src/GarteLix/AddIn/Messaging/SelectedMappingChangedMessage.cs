/*
 * MvvmLight message carrying the selection details when the chosen semantic mapping changes.
 */
using GalaSoft.MvvmLight.Messaging;

namespace GarteLix.Addin.Messaging
{
    /// <summary>
    /// 选择的语义映射改变
    /// </summary>
    class SelectedMappingChangedMessage : MessageBase
    {
        public SelectionChangeHandler.SelectionInfo SelectionInfo { get; set; }

    }
}
