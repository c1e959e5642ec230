/*
 * Data-free marker attribute restricted to methods; its presence alone is the signal.
 */
using System;

[AttributeUsage(AttributeTargets.Method)]
public sealed class MethodTagAttribute : Attribute
{
}
