namespace PRILATO.Common.WordAddin
{
    /// <summary>Where copies of a table row or paragraph block go: above or below the original.</summary>
    public enum DuplicateBlockPosition
    {
        Above,
        Below
    }
}
