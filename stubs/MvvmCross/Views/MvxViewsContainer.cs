// Stand-in for MvvmCross 6.4 (not served by any registry): which view shows which view model. Views are paired
// with view models by name ("XView" shows "XViewModel"), as MvvmCross's naming convention does.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace MvvmCross.Views
{
    public interface IMvxViewsContainer
    {
        void Add(Type viewModelType, Type viewType);

        Type GetViewType(Type viewModelType);
    }

    public class MvxViewsContainer : IMvxViewsContainer
    {
        private readonly Dictionary<Type, Type> _bindingMap = new Dictionary<Type, Type>();

        public void Add(Type viewModelType, Type viewType)
        {
            _bindingMap[viewModelType] = viewType;
        }

        public Type GetViewType(Type viewModelType)
        {
            if (viewModelType == null)
                throw new ArgumentNullException(nameof(viewModelType));
            // Only pairs added through Add or AddByNamingConvention are found in this stub,
            // whereas MvvmCross's container also asks its secondary and last-resort view finders
            // before it throws.
            if (_bindingMap.TryGetValue(viewModelType, out var viewType))
                return viewType;
            throw new KeyNotFoundException("Could not find view for " + viewModelType);
        }

        /// <summary>Pairs every creatable IMvxView of the view assemblies with the view model named after it.</summary>
        public void AddByNamingConvention(IEnumerable<Assembly> viewAssemblies, IEnumerable<Assembly> viewModelAssemblies)
        {
            var viewModelsByName = new Dictionary<string, Type>();
            foreach (var viewModelType in viewModelAssemblies.SelectMany(SafeGetTypes)
                         .Where(t => !t.IsAbstract && !t.IsInterface && typeof(ViewModels.IMvxViewModel).IsAssignableFrom(t)))
            {
                if (!viewModelsByName.ContainsKey(viewModelType.Name))
                    viewModelsByName.Add(viewModelType.Name, viewModelType);
            }

            foreach (var viewType in viewAssemblies.SelectMany(SafeGetTypes)
                         .Where(t => !t.IsAbstract && !t.IsInterface && typeof(IMvxView).IsAssignableFrom(t)))
            {
                var name = viewType.Name;
                var root = name.EndsWith("View", StringComparison.Ordinal) ? name.Substring(0, name.Length - "View".Length) : name;
                if (viewModelsByName.TryGetValue(root + "ViewModel", out var viewModelType))
                    Add(viewModelType, viewType);
            }
        }

        private static IEnumerable<Type> SafeGetTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException exception)
            {
                return exception.Types.Where(t => t != null);
            }
        }
    }
}
