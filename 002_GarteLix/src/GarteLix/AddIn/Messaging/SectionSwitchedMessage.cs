/*
 * MvvmLight message that carries the Word document whose section was switched.
 */
using GalaSoft.MvvmLight.Messaging;
using NetOffice.WordApi;

namespace GarteLix.Addin.Messaging
{
    /// <summary>
    /// 区域切换消息
    /// </summary>
    class SectionSwitchedMessage : MessageBase
    {
        public Document WordDoc { get; set; }
    }
}
