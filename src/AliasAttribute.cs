/*
 * Attribute for properties, fields and parameters that carries an optional name; the parameterless
 * constructor leaves Name null.
 */
using System;

[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter)]
public sealed class AliasAttribute : Attribute
{
    private readonly string mName;

    public AliasAttribute()
    {
    }

    public AliasAttribute([NotNull] string inName) => mName = inName;

    [CanBeNull]
    public string Name => mName;
}
