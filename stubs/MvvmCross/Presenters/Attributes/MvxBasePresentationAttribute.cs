// Stand-in for MvvmCross 6.4 (not served by any registry): the attributes that tell a presenter how to show a view.
using System;

namespace MvvmCross.Presenters.Attributes
{
    public interface IMvxPresentationAttribute
    {
        Type ViewModelType { get; set; }

        Type ViewType { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public abstract class MvxBasePresentationAttribute : Attribute, IMvxPresentationAttribute
    {
        public Type ViewModelType { get; set; }

        public Type ViewType { get; set; }
    }
}
