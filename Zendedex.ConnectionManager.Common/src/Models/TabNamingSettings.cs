namespace Zendedex.ConnectionManager.Common.Models
{
    /// <summary>
    /// Controls how session tab titles are built from vault secrets; both options default to false.
    /// </summary>
    public sealed class TabNamingSettings
    {
        /// <summary>
        /// Gets or Sets whether the Connection Manager should prepend the Secret Server Tabs with the associated Repository name
        /// </summary>
        public bool DisplayServerNameBeforeSecretName { get; set; }
        /// <summary>
        /// Gets or Sets whether the Connection Manager should replace the default tab name with its mapped name from Secret Server
        /// </summary>
        public bool ReplaceLocalSecretNameWithMapped { get; set; }
    }
}
