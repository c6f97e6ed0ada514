using Zendedex.ConnectionManager.Common.Models;

namespace Zendedex.ConnectionManager.Core.DTO
{
    /// <summary>
    /// A folder built from a CSV file: its Secrets receive the connections read from the file.
    /// </summary>
    public class CsvSecretFolder : SecretFolder
    {
    }
}
