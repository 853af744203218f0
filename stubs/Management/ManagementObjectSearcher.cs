// Stand-in for WMI's System.Management on this machine: answers Win32_PnPEntity queries from the
// Linux USB device tree.

using System.Text;
using System.Text.RegularExpressions;

namespace System.Management;

/// <summary>
/// Stand-in for WMI's ManagementObjectSearcher on this machine. It understands
/// <c>Select * From Win32_PnPEntity</c>, optionally followed by
/// <c>Where DeviceID like '...'</c>, where <c>%</c> stands for any text and matching ignores case.
/// </summary>
public class ManagementObjectSearcher : IDisposable
{
    private static readonly Regex QueryPattern = new Regex(
        @"^\s*SELECT\s+\*\s+FROM\s+Win32_PnPEntity(?:\s+WHERE\s+DeviceID\s+LIKE\s+'(?<pattern>.*)')?\s*$",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant | RegexOptions.Singleline);

    private readonly string _queryText;

    /// <summary>Creates a searcher for the given WQL query.</summary>
    /// <param name="queryText">The WQL query.</param>
    public ManagementObjectSearcher(string queryText)
    {
        _queryText = queryText ?? string.Empty;
    }

    /// <summary>
    /// Runs the query against the current USB device tree.
    /// </summary>
    /// <exception cref="NotSupportedException">The query is not one this stand-in understands.</exception>
    public ManagementObjectCollection Get()
    {
        Match match = QueryPattern.Match(_queryText);
        if (!match.Success)
        {
            throw new NotSupportedException($"The System.Management stand-in does not understand the query \"{_queryText}\".");
        }

        List<ManagementBaseObject> entities = UsbDeviceTree.ReadEntities();
        Group pattern = match.Groups["pattern"];
        if (!pattern.Success)
        {
            return new ManagementObjectCollection(entities);
        }

        Regex like = LikeToRegex(pattern.Value);
        var matches = new List<ManagementBaseObject>();
        foreach (ManagementBaseObject entity in entities)
        {
            if (entity["DeviceID"] is string deviceId && like.IsMatch(deviceId))
            {
                matches.Add(entity);
            }
        }
        return new ManagementObjectCollection(matches);
    }

    /// <summary>Nothing to release.</summary>
    public void Dispose()
    {
    }

    /// <summary>
    /// Turns a LIKE pattern into a whole-text, case-insensitive regular expression: <c>%</c> is any
    /// text and every other character stands for itself.
    /// </summary>
    private static Regex LikeToRegex(string likePattern)
    {
        string[] parts = likePattern.Split('%');
        var text = new StringBuilder("^");
        for (int i = 0; i < parts.Length; i++)
        {
            if (i > 0)
            {
                text.Append(".*");
            }
            text.Append(Regex.Escape(parts[i]));
        }
        text.Append('$');
        return new Regex(text.ToString(), RegexOptions.IgnoreCase | RegexOptions.CultureInvariant | RegexOptions.Singleline);
    }
}
