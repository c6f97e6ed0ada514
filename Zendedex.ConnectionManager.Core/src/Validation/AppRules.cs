namespace Zendedex.ConnectionManager.Core.Validation
{
    /// <summary>
    /// Rules the ValidationModule applies when it scans the assembly for validators.
    /// </summary>
    public static class AppRules
    {
        /// <summary>Validator classes are taken by their name's ending.</summary>
        public const string ValidatorTypeNameInclusionCondition = "Validator";
    }
}
