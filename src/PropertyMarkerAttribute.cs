using System;

[AttributeUsage(AttributeTargets.Property)]
public sealed class PropertyMarkerAttribute : Attribute
{
}
