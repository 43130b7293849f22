/*
 * Declares the handler type that takes a CheckBoxStatusChangedEventArgs and returns nothing.
 */
using OfficeApi;

namespace PRILATO.Common.WordAddin
{
    internal delegate void CheckBoxStatusChangedEvent(CheckBoxStatusChangedEventArgs args);
}
