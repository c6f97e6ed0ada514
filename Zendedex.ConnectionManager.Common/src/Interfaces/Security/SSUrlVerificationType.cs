namespace Zendedex.ConnectionManager.Common.Interfaces.Security
{
    /// <summary>
    /// Values of IAppSettings.SSUrlVerificationType (an int setting); 0 means no check.
    /// </summary>
    public enum SSUrlVerificationType
    {
        None = 0,
        AlwaysCheck = 1,
        CheckForUseCredentials = 2
    }
}
