/*
 * Declares a contract with one member, a parameterless void Refresh.
 */
namespace PRILATO.Common.WordAddin
{
    public interface IRefreshRibbon
    {
        void Refresh();
    }
}
