using System;

[AttachedType(typeof(Attribute))]
[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public sealed class AttachedTypeAttribute : Attribute
{
    private readonly Type mLinkedWindow;

    public AttachedTypeAttribute([NotNull] Type inLinkedWindow) => mLinkedWindow = inLinkedWindow;

    [NotNull]
    public Type AttachedType => mLinkedWindow;
}
