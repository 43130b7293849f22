/*
 * Declares an empty internal class in the Wic interop namespace.
 */
namespace Wic.ComTypes
{
    class MilDllNames
    {
    }
}
