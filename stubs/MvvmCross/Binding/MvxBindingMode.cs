// Stand-in for MvvmCross 6.4 (not served by any registry): the direction a binding updates in.
namespace MvvmCross.Binding
{
    public enum MvxBindingMode
    {
        Default,
        TwoWay,
        OneWay,
        OneTime,
        OneWayToSource
    }
}
