/*
 * Contract that exposes the current and the default user settings and saves new settings
 * asynchronously.
 */
using System.Threading.Tasks;
using Zendedex.ConnectionManager.Common.Models;

namespace Zendedex.ConnectionManager.Common.Interfaces
{
    public interface IUserSettingsProvider
    {
        UserSettings UserSettings { get; }
        Task SaveUserSettings(UserSettings settings);
        UserSettings DefaultUserSettings { get; }
    }
}
