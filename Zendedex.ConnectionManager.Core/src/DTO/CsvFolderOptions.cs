namespace Zendedex.ConnectionManager.Core.DTO
{
    /// <summary>
    /// The checks a CSV folder build runs on each connection read from the file.
    /// </summary>
    public class CsvFolderOptions
    {
        public SecretValidation SecretValidation { get; set; }
        public TemplateValidation TemplateValidation { get; set; }
        public FieldValidation FieldValidation { get; set; }
        public DuplicateSecretValidation DuplicateSecretValidation { get; set; }
    }
}
