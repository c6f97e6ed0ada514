using Zendedex.ConnectionManager.Wpf.UserControls;

namespace Zendedex.ConnectionManager.Wpf.Managers
{
    using System.Windows;
    using UserControls;

    /// <summary>
    /// IDragWindowManager
    /// </summary>
    public interface IDragWindowManager
    {
        /// <summary>
        /// Register
        /// </summary>
        /// <param name="window">The window.</param>
        void Register(ITabWindow window);

        /// <summary>
        /// Unregister
        /// </summary>
        /// <param name="window">The window.</param>
        void Unregister(ITabWindow window);

        /// <summary>
        /// Drags move
        /// </summary>
        /// <param name="window">The window.</param>
        /// <param name="mousePosition">The mouse position.</param>
        void DragMoving(ITabWindow window, Point mousePosition);

        /// <summary>
        /// Drags the drop
        /// </summary>
        /// <param name="window">The window.</param>
        /// <param name="mousePosition">The mouse position.</param>
        void DragDrop(ITabWindow window, Point mousePosition);

        /// <summary>
        /// Drags the cancel
        /// </summary>
        /// <param name="window">The window.</param>
        /// <param name="mousePosition">The mouse position.</param>
        void DragCancel(ITabWindow window, Point mousePosition);

        /// <summary>
        /// Finds the window by tag
        /// </summary>
        /// <param name="tag"></param>
        /// <returns></returns>
        ITabWindow FindWindowBySessionTag(string tag);

        /// <summary>
        /// Finds the window by group id
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        ITabWindow FindWindowByGroupId(string id);
    }
}
