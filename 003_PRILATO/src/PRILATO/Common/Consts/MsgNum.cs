/*
 * Declares an empty internal class in the shared constants namespace.
 */
using PRILATO.Common.Models;

namespace PRILATO.Common.Consts
{
    class MsgNum
    {
    }
}
