// Stand-in for WMI's System.Management on this machine: a WMI object is a fixed set of named
// properties.

using System.Collections;

namespace System.Management;

/// <summary>
/// Stand-in for WMI's ManagementBaseObject on this machine: a read-only set of named properties.
/// Property names are matched case-insensitively, as in WMI.
/// </summary>
public class ManagementBaseObject : IDisposable
{
    private readonly PropertyDataCollection _properties;

    internal ManagementBaseObject(IEnumerable<PropertyData> properties)
    {
        _properties = new PropertyDataCollection(properties);
    }

    /// <summary>
    /// The value of the named property.
    /// </summary>
    /// <param name="propertyName">Name of the property, for example "DeviceID".</param>
    /// <exception cref="ArgumentException">The object has no such property.</exception>
    public object? this[string propertyName]
    {
        get
        {
            PropertyData? property = _properties.Find(propertyName);
            if (property == null)
            {
                throw new ArgumentException($"Not found: the object has no property '{propertyName}'.", nameof(propertyName));
            }
            return property.Value;
        }
    }

    /// <summary>All properties of the object.</summary>
    public PropertyDataCollection Properties => _properties;

    /// <summary>Nothing to release; the object holds only managed data.</summary>
    public void Dispose()
    {
    }
}

/// <summary>
/// Stand-in for WMI's PropertyDataCollection on this machine: the properties of one object, in
/// the order they were given.
/// </summary>
public class PropertyDataCollection : IEnumerable<PropertyData>
{
    private readonly List<PropertyData> _items;

    internal PropertyDataCollection(IEnumerable<PropertyData> properties)
    {
        _items = new List<PropertyData>(properties);
    }

    /// <summary>Enumerates the properties.</summary>
    public IEnumerator<PropertyData> GetEnumerator()
    {
        return _items.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    internal PropertyData? Find(string propertyName)
    {
        foreach (PropertyData property in _items)
        {
            if (string.Equals(property.Name, propertyName, StringComparison.OrdinalIgnoreCase))
            {
                return property;
            }
        }
        return null;
    }
}
