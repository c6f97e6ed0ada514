/*
 * Carries what launching a secret needs: its type, repository id and name, the prompt-field
 * settings (single or multi-value, plain or categorized allowed values) and whether to show a
 * recording indicator.
 */
namespace Zendedex.ConnectionManager.Common.Models
{
    using Constants;
    public class SecretLauncher
    {
        public SecretType Type { get; set; }  //SecretType
        public string Id { get; set; }  //Id in the repository
        public bool IsPromptField { get; set; }
        public bool IsMultivaluePromptField { get; set; }
        public string[] PromptFieldSupportedValues { get; set; }
        public string PromptFieldName { get; set; }
        public bool ShowRecordingIndicator { get; set; }
        public string Name { get; set; }
        public CategorizedValue[] PromptFieldCategorizedValues { get; set; }
    }
}
