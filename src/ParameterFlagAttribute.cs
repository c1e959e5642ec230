/*
 * Data-free marker attribute that may be placed only on parameters.
 */
using System;

[AttributeUsage(AttributeTargets.Parameter)]
public sealed class ParameterFlagAttribute : Attribute
{
}
