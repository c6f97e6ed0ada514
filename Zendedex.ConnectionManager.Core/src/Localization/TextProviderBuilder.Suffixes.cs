namespace Zendedex.ConnectionManager.Core.Localization
{
    public partial class TextProviderBuilder
    {
        // Endings of the view model class names whose texts are loaded (one text file per class).
        private const string ZendedexViewModelSuffix = "ViewModel";
        private const string ZendedexDialogViewModelSuffix = "DialogViewModel";
    }
}
