namespace Zendedex.ConnectionManager.Core.Interactions
{
    /// <summary>
    /// Asks the view to reset grid sorting and selection.
    /// </summary>
    public class ResetGridSortAndSelectionSettingsRequest
    {
        /// <summary>The repository whose content the grid is about to show.</summary>
        public string RepositoryId { get; set; }
    }
}
