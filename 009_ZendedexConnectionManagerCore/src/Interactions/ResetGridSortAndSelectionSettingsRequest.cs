namespace Zendedex.ConnectionManager.Core.Interactions
{
    /// <summary>
    /// Asks the view to reset grid sorting and selection.
    /// </summary>
    public class ResetGridSortAndSelectionSettingsRequest
    {
    }
}
