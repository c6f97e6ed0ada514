namespace Zendedex.ConnectionManager.Common.Models.Security
{
    /// <summary>
    /// Result of TLS chain check
    /// </summary>
    public sealed class TlsValidationResult
    {
        /// <summary>
        /// Both flags are set together, so a result can report failure while the user has chosen to
        /// bypass HTTPS errors.
        /// </summary>
        public TlsValidationResult(bool isSuccess, bool bypassHttpsErrors)
        {
            // Callers should check BypassHttpsErrors as well as IsSuccess before treating a
            // connection as refused.
            IsSuccess = isSuccess;
            BypassHttpsErrors = bypassHttpsErrors;
        }

        /// <summary>
        /// Validation result
        /// </summary>
        public bool IsSuccess { get; set; }

        /// <summary>
        /// Set to <code>true</code> if https check was disabled by user
        /// </summary>
        public bool BypassHttpsErrors { get; set; }
    }
}
