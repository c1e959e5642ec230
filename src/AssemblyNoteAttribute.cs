/*
 * Repeatable assembly-level attribute that stores one string per use and returns it through Value.
 */
using System;

[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
public sealed class AssemblyNoteAttribute : Attribute
{
    private readonly string mValue;

    public AssemblyNoteAttribute([NotNull] string inValue) => this.mValue = inValue;

    [NotNull]
    public string Value => this.mValue;
}
