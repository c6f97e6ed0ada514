/*
 * Holds the column keys as compile-time constants, so every caller that stores or looks up columns
 * by name shares one spelling. Because they are const, their values are copied into calling
 * assemblies when those are compiled, and changing a value needs those callers rebuilt.
 */
namespace Zendedex.ConnectionManager.Common.Constants
{
    public static class ColumnNames
    {
        public const string Name = "Name";
        public const string ConnectionType = "ConnectionType";
        /// <summary>
        /// The constant is named Template but its value is TemplateName, so code that matches on
        /// the stored string must use TemplateName.
        /// </summary>
        public const string Template = "TemplateName";
        public const string FolderPath = "FolderPath";
        public const string ConnectionSource = "ConnectionSource";
        public const string LastAccessed = "LastAccessed";
        public const string CheckoutEnabled = "CheckoutEnabled";
        public const string DoubleLockEnabled = "DoubleLockEnabled";
        public const string CheckedOut = "CheckedOut";
        public const string RequiresApproval = "RequiresApproval";
        public const string RequiresComment = "RequiresComment";
        public const string Created = "Created";
        public const string InheritsPermissions = "InheritsPermissions";
        public const string DaysUntilExpiration = "DaysUntilExpiration";
        public const string HidePassword = "HidePassword";
        public const string HeartBeat = "HeartBeat";
        public const string NotSupported = "NotSupported";
    }
}
