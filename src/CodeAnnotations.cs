/*
 * Declares attribute classes that carry no behaviour of their own, each limited by AttributeUsage
 * to the elements it may be placed on. MethodHintAttribute is the only one with state: it keeps an
 * optional tag from its constructor and returns it read-only through Tag, which is null when the
 * parameterless constructor is used. The file applies two of its own attributes, NonNull and
 * Browsable, to that constructor parameter and property.
 */
using System;

[AttributeUsage(AttributeTargets.Parameter)]
public sealed class ParameterHintAttribute : Attribute
{
    public ParameterHintAttribute()
    {
    }
}

[AttributeUsage(AttributeTargets.Method)]
public sealed class MethodHintAttribute : Attribute
{
    private readonly string tag;

    public MethodHintAttribute()
    {
    }

    /// <summary>
    /// NonNull only marks the expectation; nothing here checks it, so a null tag is stored and
    /// returned as given.
    /// </summary>
    public MethodHintAttribute([NonNull] string tag)
    {
        this.tag = tag;
    }

    [Browsable]
    public string Tag
    {
        get
        {
            return this.tag;
        }
    }
}

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Interface | AttributeTargets.Parameter | AttributeTargets.GenericParameter)]
public sealed class ElementHintAttribute : Attribute
{
    public ElementHintAttribute()
    {
    }
}

[AttributeUsage(AttributeTargets.Property)]
public sealed class PropertyHintAttribute : Attribute
{
    public PropertyHintAttribute()
    {
    }
}

[AttributeUsage(AttributeTargets.Method)]
public sealed class MethodMarkerAttribute : Attribute
{
    public MethodMarkerAttribute()
    {
    }
}

[AttributeUsage(AttributeTargets.Property)]
public sealed class PropertyMarkerAttribute : Attribute
{
    public PropertyMarkerAttribute()
    {
    }
}

/// <summary>
/// AttributeTargets.All lets NotNull and CanBeNull go on any element, while NonNull below is
/// limited to parameters.
/// </summary>
[AttributeUsage(AttributeTargets.All)]
public sealed class NotNullAttribute : Attribute
{
}

[AttributeUsage(AttributeTargets.All)]
public sealed class CanBeNullAttribute : Attribute
{
}

[AttributeUsage(AttributeTargets.Parameter)]
public sealed class NonNullAttribute : Attribute
{
}

[AttributeUsage(AttributeTargets.Property)]
public sealed class BrowsableAttribute : Attribute
{
}
