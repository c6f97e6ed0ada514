/*
 * Holds the IValue items of a view model in one list, so they can be checked for HasChanges and
 * saved together.
 */
using System.Collections.Generic;

namespace Zendedex.ConnectionManager.Core.Dialogs.ViewModels
{
    public interface IValueContainer
    {
        List<IValue> Container { get; }
    }
}
