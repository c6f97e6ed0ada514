namespace Zendedex.ConnectionManager.Wpf.Models
{
    /// <summary>
    /// IMvxSessionView.
    /// </summary>
    public interface IMvxSessionView
    {
        /// <summary>
        /// The DetachSessionControl.
        /// </summary>
        void DetachSessionControl();

        /// <summary>
        /// The FocusSessionControl.
        /// </summary>
        void FocusSessionControl();
    }
}
