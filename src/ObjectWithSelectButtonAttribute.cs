using System;

/// <summary>
/// Inspector marker: draws each object of the list with a button that selects it.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class ObjectWithSelectButtonAttribute : Attribute
{
    public readonly bool AllowSceneObjects;

    public ObjectWithSelectButtonAttribute(bool allowSceneObjects)
    {
        AllowSceneObjects = allowSceneObjects;
    }
}
