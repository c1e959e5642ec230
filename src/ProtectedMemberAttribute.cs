/*
 * Data-free marker attribute allowed on methods and properties only.
 */
using System;

[AttributeUsage(AttributeTargets.Method | AttributeTargets.Property)]
public sealed class ProtectedMemberAttribute : Attribute
{
}
