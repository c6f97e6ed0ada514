namespace Zendedex.ConnectionManager.SecretServer.Models.SecretServer
{
    /// <summary>
    /// A value of a list field with its category.
    /// </summary>
    public interface ICategorizedListItemValue
    {
        string Category { get; set; }

        string Value { get; set; }
    }
}
