namespace Zendedex.ConnectionManager.Wpf.Attributes
{
    using MvvmCross.Platforms.Wpf.Presenters.Attributes;

    /// <summary>
    /// ContentPresentationAttribute
    /// </summary>
    public class ContentPresentationAttribute : MvxContentPresentationAttribute
    {
        /// <summary>
        /// Gets or sets whether the view should be shown in the main window
        /// </summary>
        public bool ShowInMainWindow { get; set; }
    }
}
