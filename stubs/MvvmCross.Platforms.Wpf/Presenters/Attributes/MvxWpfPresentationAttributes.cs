// Stand-in for MvvmCross 6.4's WPF presentation attributes (MvvmCross.Platforms.Wpf, not served by any registry):
// a view shown as the content of a window (by the window's identifier), or as a window of its own.
using MvvmCross.Presenters.Attributes;

namespace MvvmCross.Platforms.Wpf.Presenters.Attributes
{
    public class MvxContentPresentationAttribute : MvxBasePresentationAttribute
    {
        public string WindowIdentifier { get; set; }

        public bool StackNavigation { get; set; } = true;
    }

    public class MvxWindowPresentationAttribute : MvxBasePresentationAttribute
    {
        public string Identifier { get; set; }

        public bool Modal { get; set; }
    }
}
