// Stand-in for WMI's System.Management on this machine: the result of a searcher query.

using System.Collections;

namespace System.Management;

/// <summary>
/// Stand-in for WMI's ManagementObjectCollection on this machine: the objects one query returned.
/// </summary>
public class ManagementObjectCollection : IEnumerable<ManagementBaseObject>, IDisposable
{
    private readonly List<ManagementBaseObject> _items;

    internal ManagementObjectCollection(IEnumerable<ManagementBaseObject> items)
    {
        _items = new List<ManagementBaseObject>(items);
    }

    /// <summary>Number of objects the query returned.</summary>
    public int Count => _items.Count;

    /// <summary>Enumerates the returned objects.</summary>
    public IEnumerator<ManagementBaseObject> GetEnumerator()
    {
        return _items.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    /// <summary>Nothing to release; the collection holds only managed data.</summary>
    public void Dispose()
    {
    }
}
