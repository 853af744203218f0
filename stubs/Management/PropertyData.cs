// Stand-in for WMI's System.Management on this machine: one named property of a WMI object.

namespace System.Management;

/// <summary>
/// Stand-in for WMI's PropertyData on this machine: a property name and its value.
/// </summary>
public class PropertyData
{
    internal PropertyData(string name, object? value)
    {
        Name = name;
        Value = value;
    }

    /// <summary>The property name, for example "DeviceID".</summary>
    public string Name { get; }

    /// <summary>The property value; null when the property has no value.</summary>
    public object? Value { get; }
}
