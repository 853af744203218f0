// Stand-in for WMI's System.Management on this machine: watches the Linux USB device tree for
// new plug-and-play entities by polling.

using System.Globalization;
using System.Text.RegularExpressions;

namespace System.Management;

/// <summary>
/// Stand-in for WMI's ManagementEventWatcher on this machine. It understands
/// <c>SELECT * FROM __InstanceCreationEvent WITHIN n WHERE TargetInstance ISA 'Win32_PnPEntity'</c>:
/// <see cref="Start"/> takes a snapshot of the current entities, then every n seconds it raises
/// <see cref="EventArrived"/> once for each entity (by DeviceID) that was not there at the
/// previous poll.
/// </summary>
public class ManagementEventWatcher
{
    private static readonly Regex QueryPattern = new Regex(
        @"^\s*SELECT\s+\*\s+FROM\s+__InstanceCreationEvent\s+WITHIN\s+(?<interval>\d+(?:\.\d+)?)\s+WHERE\s+TargetInstance\s+ISA\s+'Win32_PnPEntity'\s*$",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    private readonly WqlEventQuery _query;
    private readonly object _sync = new object();
    private HashSet<string> _knownDeviceIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
    private Timer? _timer;
    private int _polling;

    /// <summary>Creates a watcher for the given event query. Nothing happens until Start.</summary>
    /// <param name="query">The WQL event query.</param>
    public ManagementEventWatcher(WqlEventQuery query)
    {
        _query = query ?? throw new ArgumentNullException(nameof(query));
    }

    /// <summary>
    /// Raised on a thread-pool thread for each new plug-and-play entity; <c>NewEvent["TargetInstance"]</c>
    /// is the entity.
    /// </summary>
    public event EventArrivedEventHandler? EventArrived;

    /// <summary>
    /// Takes a snapshot of the current entities and starts polling. A second call while the
    /// watcher runs does nothing.
    /// </summary>
    /// <exception cref="NotSupportedException">The query is not one this stand-in understands.</exception>
    public void Start()
    {
        TimeSpan interval = ParseInterval(_query.QueryString);

        lock (_sync)
        {
            if (_timer != null)
            {
                return;
            }
            _knownDeviceIds = ReadDeviceIds(UsbDeviceTree.ReadEntities());
            // Thread-pool timer threads are background threads, so the watcher never keeps the
            // process alive.
            _timer = new Timer(Poll, null, interval, interval);
        }
    }

    /// <summary>
    /// Reads the WITHIN interval from a supported query.
    /// </summary>
    private static TimeSpan ParseInterval(string queryText)
    {
        Match match = QueryPattern.Match(queryText);
        if (!match.Success)
        {
            throw new NotSupportedException($"The System.Management stand-in does not understand the event query \"{queryText}\".");
        }

        double seconds = double.Parse(match.Groups["interval"].Value, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture);
        if (seconds <= 0)
        {
            throw new NotSupportedException($"The WITHIN interval must be greater than zero in \"{queryText}\".");
        }
        return TimeSpan.FromMilliseconds(Math.Max(1, Math.Round(seconds * 1000)));
    }

    /// <summary>
    /// Timer callback. Compares the device tree with the previous poll and raises an event for
    /// each new DeviceID. It never throws; a poll still running when the next is due is not
    /// overlapped.
    /// </summary>
    private void Poll(object? state)
    {
        if (Interlocked.CompareExchange(ref _polling, 1, 0) != 0)
        {
            return;
        }

        try
        {
            List<ManagementBaseObject> entities = UsbDeviceTree.ReadEntities();
            HashSet<string> previous = _knownDeviceIds;
            _knownDeviceIds = ReadDeviceIds(entities);

            foreach (ManagementBaseObject entity in entities)
            {
                if (entity["DeviceID"] is string deviceId && !previous.Contains(deviceId))
                {
                    // Remember it so a device listed twice raises only one event.
                    previous.Add(deviceId);
                    Raise(entity);
                }
            }
        }
        catch (Exception)
        {
            // A failed poll is skipped; the next poll compares against the last good snapshot.
        }
        finally
        {
            Interlocked.Exchange(ref _polling, 0);
        }
    }

    /// <summary>
    /// Raises EventArrived for one new entity. A handler that throws does not stop the others or
    /// the watcher.
    /// </summary>
    private void Raise(ManagementBaseObject entity)
    {
        EventArrivedEventHandler? handlers = EventArrived;
        if (handlers == null)
        {
            return;
        }

        var newEvent = new ManagementBaseObject(new[]
        {
            new PropertyData("TargetInstance", entity),
        });
        var args = new EventArrivedEventArgs(newEvent);

        foreach (EventArrivedEventHandler handler in handlers.GetInvocationList())
        {
            try
            {
                handler(this, args);
            }
            catch (Exception)
            {
                // Handler errors are not the watcher's to report.
            }
        }
    }

    private static HashSet<string> ReadDeviceIds(IEnumerable<ManagementBaseObject> entities)
    {
        var ids = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (ManagementBaseObject entity in entities)
        {
            if (entity["DeviceID"] is string deviceId)
            {
                ids.Add(deviceId);
            }
        }
        return ids;
    }
}
