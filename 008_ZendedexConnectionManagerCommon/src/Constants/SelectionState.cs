namespace Zendedex.ConnectionManager.Common.Constants
{
    /// <summary>
    /// Some means partial selection, as opposed to None or All.
    /// </summary>
    public enum SelectionState
    {
        None,
        All,
        Some
    }
}
