namespace Zendedex.ConnectionManager.Wpf.Attributes
{
    /// <summary>
    /// TabPresentationAttribute Class
    /// </summary>
    public sealed class TabPresentationAttribute : ContentPresentationAttribute
    {
        /// <summary>
        /// Gets or sets the tabcontrol
        /// </summary>
        public string TabControl { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this new tab should be opened
        /// </summary>
        public bool OpenNewTab { get; set; }
        
        /// <summary>
        /// Gets or sets a value indicating whether this should be acontext tab
        /// </summary>
        public bool ContextTab { get; set; }
    }
}
