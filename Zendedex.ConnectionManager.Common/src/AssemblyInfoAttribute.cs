/*
 * Declares an attribute whose constructor accepts and ignores one string.
 */
using System;

internal class AssemblyInfoAttribute : Attribute
{
    public AssemblyInfoAttribute(string str)
    {
    }
}
