/*
 * Data-free marker attribute that may be placed only on methods.
 */
using System;

[AttributeUsage(AttributeTargets.Method)]
public sealed class MethodFlagAttribute : Attribute
{
}
