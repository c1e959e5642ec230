/*
 * Repeatable attribute for assemblies, properties and fields that stores one label string and
 * returns it through Label.
 */
using System;

[AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
public sealed class LabelAttribute : Attribute
{
    private readonly string mLabel;

    public LabelAttribute([NotNull] string inLabel) => this.mLabel = inLabel;

    [NotNull]
    public string Label => this.mLabel;
}
