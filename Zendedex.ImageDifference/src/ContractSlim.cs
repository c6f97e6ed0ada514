/*
 * Checks a precondition and throws a plain Exception carrying the given name when it is false.
 */
using System;

namespace Zendedex.ImageDifference
{
    internal static class ContractSlim
    {
        public static void Assume(bool condition, string conditionName)
        {
            if (!condition)
                throw new Exception("Condition violated: " + conditionName);
        }
    }
}
