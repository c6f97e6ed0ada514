namespace Zendedex.ConnectionManager.Wpf.Converters
{
    using Constants = Zendedex.ConnectionManager.Common.Constants;

    /// <summary>
    /// SecretTypeToStringConverter.
    /// </summary>
    public class SecretTypeToStringConverter : EnumToLocalizedStringConverter<Constants.SecretType>
    {

    }
}
