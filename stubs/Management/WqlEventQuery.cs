// Stand-in for WMI's System.Management on this machine: the event query text that
// ManagementEventWatcher interprets.

namespace System.Management;

/// <summary>
/// Stand-in for WMI's WqlEventQuery on this machine. It only keeps the query text; the watcher
/// interprets it when started.
/// </summary>
public class WqlEventQuery
{
    /// <summary>Creates a query with empty text.</summary>
    public WqlEventQuery()
        : this(string.Empty)
    {
    }

    /// <summary>Creates a query with the given WQL text.</summary>
    /// <param name="queryText">The WQL event query.</param>
    public WqlEventQuery(string queryText)
    {
        QueryString = queryText ?? string.Empty;
    }

    /// <summary>The WQL text of the query.</summary>
    public string QueryString { get; set; }

    /// <summary>Returns the query text.</summary>
    public override string ToString()
    {
        return QueryString;
    }
}
