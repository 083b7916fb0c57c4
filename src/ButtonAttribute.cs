using System;

/// <summary>
/// Inspector marker: shows a button that calls the named method of the component; the bool field
/// it sits on only holds the button's place.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class ButtonAttribute : Attribute
{
    public readonly string MethodName;
    public readonly string Label;
    public readonly float Width;

    public ButtonAttribute(string methodName, string label = null, float width = 0f)
    {
        MethodName = methodName;
        Label = label ?? methodName;
        Width = width;
    }
}
