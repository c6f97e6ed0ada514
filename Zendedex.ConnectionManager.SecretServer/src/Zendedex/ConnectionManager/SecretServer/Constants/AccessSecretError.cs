namespace Zendedex.ConnectionManager.SecretServer.Constants
{
    /// <summary>
    /// Why a secret could not be opened. The callers name several states in more than one way; those
    /// names are aliases of one value each, so every spelling means the same state.
    /// </summary>
    public enum AccessSecretError
    {
        None,
        NoError = None,
        ErrorNone = None,

        AccessDenied,
        SSAccessDenied = AccessDenied,

        SecretCheckedOut,

        SecretApprovalRequired,
        SecretAccessApprovalDenied = SecretApprovalRequired,

        SecretPendingApproval,
        ApprovalPending = SecretPendingApproval,
        RequestApprovalPending = SecretPendingApproval,
        SecretAccessApprovalPending = SecretPendingApproval,

        SecretApprovalExpired,

        SecretCommentRequired,
        CommentRequired = SecretCommentRequired,
        ValidateSecretAccessCommentRequired = SecretCommentRequired,

        SecretCheckoutRequired,
        CheckoutRequired = SecretCheckoutRequired,
        ValidateSecretCheckoutRequired = SecretCheckoutRequired,

        SecretCommentAndCheckoutRequired,
        RequiresCheckoutAndComment = SecretCommentAndCheckoutRequired,

        DoubleLockPasswordRequired,
        SecretAccessDoubleLock = DoubleLockPasswordRequired,

        TicketRequired,
        TicketNumberRequired = TicketRequired,
        TicketAndCommentRequired,

        SecretNotFound,
        SecretEmpty,
        PasswordWrongAndSecretEmpty,
        PasswordNotProvidedAndSecretEmpty,
        PasswordRequestAccessDenied,
        SetupCheckoutError,
        UnharvestedMachine,
        PlatformsNotFound,
        InvalidFirstInPath,
        MachineDatabaseUnavailable,
        SecretDatabaseInaccessible,
        SecretRequestThrottleCountExceeded,
        Multiple,
        UnknownErrorCode
    }
}
