using System;

namespace Zendedex.ConnectionManager.Core.Models
{
    /// <summary>Text keys of the content managers' wait messages.</summary>
    public static class LocalizationContentKeys
    {
        public const string FoldersWaitMessageKey = "FoldersWaitMessage";
    }

    /// <summary>Slugs of secret fields.</summary>
    public static class ObjectFieldSlug
    {
        public const string Password = "password";
    }

    public enum UserScheduleTaskType
    {
        Password
    }

    /// <summary>A task the user scheduled (kept in the user settings' scheduler list).</summary>
    public class UserScheduledTask
    {
        public UserScheduleTaskType Type { get; set; }
        public UserScheduledTaskData Data { get; set; }
        public string Expression { get; set; }
        public bool IsStatic { get; set; }
        public DateTime NextRunTime { get; set; }
        public TimeSpan TimeSpan { get; set; }
    }

    /// <summary>The secret field a scheduled task reads.</summary>
    public class UserScheduledTaskData
    {
        public string SecretServerId { get; set; }
        public string Url { get; set; }
        public string SecretId { get; set; }
        public string SecretName { get; set; }
        public string FolderId { get; set; }
        public string FieldName { get; set; }
        public string FieldSlugName { get; set; }
        public string Username { get; set; }
    }

    /// <summary>Names of the application settings kept in the user settings.</summary>
    public static class ApplicationSetting
    {
        public const string CurrentSecretRepositoryEntityConnectionType = "CurrentSecretRepositoryEntityConnectionType";
        public const string LastSelectedFolder = "LastSelectedFolder";
    }

    /// <summary>An item dropped or pasted onto the repository tree.</summary>
    public interface IDataObject
    {
        string DisplayName { get; }
        string Text { get; }
    }

    /// <summary>Node type of the local storage repository in the tree.</summary>
    public class LocalStorageRepo
    {
    }
}
