/*
 * Data-free marker attribute for methods, properties, fields, parameters and delegates.
 */
using System;

[AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter | AttributeTargets.Delegate)]
public sealed class GeneralMarkerAttribute : Attribute
{
}
