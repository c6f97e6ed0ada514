namespace Zendedex.ConnectionManager.ExternalStorage
{
    /// <summary>
    /// Property mapping provider
    /// </summary>
    public interface IPropertyMappingProvider
    {
        /// <summary>
        /// Retrieves secret value based on the property input parameter 
        /// </summary>
        /// <param name="property">Secret property</param>
        string GetSecretProperty(string property);
    }
}
