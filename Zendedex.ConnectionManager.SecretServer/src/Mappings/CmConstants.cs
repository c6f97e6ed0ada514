/*
 * Fixed error texts, kept as constants and read as CmConstants.ExceptionMessages followed by the
 * constant's name.
 */
namespace Mappings
{
    /// <summary>
    /// Texts of the session manager's errors.
    /// </summary>
    internal static class CmConstants
    {
        /// <summary>
        /// Being const, each text is copied into the code that uses it when that code is compiled.
        /// </summary>
        public static class ExceptionMessages
        {
            public const string PromptFieldValueRequired = "The launcher asks for a value of its prompted field.";
            public const string LaunchSecretResultEmpty = "The server gave no launch data for the secret.";
        }
    }
}
