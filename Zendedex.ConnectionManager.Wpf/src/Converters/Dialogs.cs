namespace Zendedex.ConnectionManager.Wpf.Converters
{
    /// <summary>
    /// CommandEnabledToHintConverter's parameters (which dialog button the hint is for) and the keys
    /// of its hint texts in the "Status" text resource.
    /// </summary>
    public static class Dialogs
    {
        public const string LOCATION = "Location";
        public const string SAVE = "Save";
        public const string ADD = "Add";
        public const string SEND = "Send";
        public const string CONNECT = "Connect";

        public const string UNABLE_TO = "UnableTo";
        public const string WHERE_TO_HINT = "WhereToHint";
        public const string READY_TO_SAVE = "ReadyToSave";
        public const string READY_TO_ADD = "ReadyToAdd";
        public const string READY_TO_SEND = "ReadyToSend";
        public const string READY_TO_LAUNCH = "ReadyToLaunch";
    }
}
