namespace Zendedex.ConnectionManager.Common.Constants
{
    /// <summary>
    /// Some means partial selection, as opposed to None or All.
    /// </summary>
    public enum SelectionState
    {
        None,
        All,
        Some,
        // Names the core (009) uses.
        NoSelection = None,
        FullSelection = All,
        PartialSelection = Some,
        // Names the WPF program (005) uses.
        Selected = All,
        SelectedPartial = Some,
        Deselect = None
    }
}
