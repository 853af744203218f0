// Stand-in for WMI's System.Management on this machine: the event data ManagementEventWatcher
// passes to its handlers.

namespace System.Management;

/// <summary>
/// Stand-in for WMI's EventArrivedEventHandler on this machine: handles
/// <see cref="ManagementEventWatcher.EventArrived"/>.
/// </summary>
/// <param name="sender">The watcher that raised the event.</param>
/// <param name="e">The event data.</param>
public delegate void EventArrivedEventHandler(object sender, EventArrivedEventArgs e);

/// <summary>
/// Stand-in for WMI's EventArrivedEventArgs on this machine: carries the event object.
/// </summary>
public class EventArrivedEventArgs : EventArgs
{
    internal EventArrivedEventArgs(ManagementBaseObject newEvent)
    {
        NewEvent = newEvent;
    }

    /// <summary>
    /// The event object. For an __InstanceCreationEvent its "TargetInstance" property is the new
    /// instance.
    /// </summary>
    public ManagementBaseObject NewEvent { get; }
}
