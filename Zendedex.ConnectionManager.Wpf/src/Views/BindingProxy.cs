using System.Windows;

namespace Zendedex.ConnectionManager.Wpf.Views
{
    /// <summary>
    /// Freezable Class with Data as dependency property
    /// </summary>
    public class BindingProxy : Freezable
    {
        /// <summary>
        /// Identifies the Data dependency property.
        /// </summary>
        public static readonly DependencyProperty DataProperty = DependencyProperty.Register(nameof(Data), typeof(object), typeof(BindingProxy), new UIPropertyMetadata(null));

        /// <summary>
        /// In implementing this method, you make a best effort to return a new instance of the Freezable-derived class.
        /// </summary>
        /// <returns>New instance of <see cref="BindingProxy"/> </returns>
        protected override Freezable CreateInstanceCore()
        {
            // Freezable requires this factory for cloning; the proxy holds a DataContext that
            // elements outside the visual tree, such as menus or columns, can bind to.
            return new BindingProxy();
        }

        /// <summary>
        /// Gets or sets Data value
        /// </summary>
        /// <value>
        /// The Data value as Object.
        /// </value>
        public object Data
        {
            get { return GetValue(DataProperty); }
            set { SetValue(DataProperty, value); }
        }
    }
}
