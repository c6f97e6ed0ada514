using System;
using System.ComponentModel;
using System.Linq;

namespace Zendedex.ConnectionManager.Core
{
    /// <summary>Checks the secret server connection assistance runs; the description names the validation result's key.</summary>
    public enum ValidationLevel
    {
        [Description("ConnectionHostName")]
        ConnectionHostName
    }

    public static class ValidationLevelExtensions
    {
        /// <summary>The enum member's Description, or its name when it has none.</summary>
        public static string GetEnumDescription(this Enum value)
        {
            var member = value.GetType().GetMember(value.ToString()).FirstOrDefault();
            var attribute = member?.GetCustomAttributes(typeof(DescriptionAttribute), false).OfType<DescriptionAttribute>().FirstOrDefault();
            return attribute?.Description ?? value.ToString();
        }
    }
}
