namespace Zendedex.ConnectionManager.Wpf.Attributes
{
    /// <summary>
    /// GridPresentationAttribute
    /// </summary>
    public sealed class GridPresentationAttribute : ContentPresentationAttribute
    {
        /// <summary>
        /// Gets or sets the grid
        /// </summary>
        public string Grid { get; set; }
    }
}
