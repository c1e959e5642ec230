/*
 * Repeatable class attribute that records one Type; the class is marked with itself, using
 * typeof(Attribute) as that type.
 */
using System;

[AttachedType(typeof(Attribute))]
[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public sealed class AttachedTypeAttribute : Attribute
{
    private readonly Type mAttachedType;

    public AttachedTypeAttribute([NotNull] Type inAttachedType) => mAttachedType = inAttachedType;

    [NotNull]
    public Type AttachedType => mAttachedType;
}
