// Stand-in for WMI's System.Management on this machine: reads the Linux USB device tree and
// turns each USB device into a Win32_PnPEntity object, the only WMI class DeviceFinder asks for.

using System.Globalization;

namespace System.Management;

/// <summary>
/// Stand-in for WMI's plug-and-play provider on this machine. Each folder directly under the USB
/// root that has idVendor and idProduct files is one Win32_PnPEntity.
/// </summary>
internal static class UsbDeviceTree
{
    /// <summary>Environment variable that names another root folder, for tests.</summary>
    internal const string RootVariable = "MANAGEMENT_USB_ROOT";

    /// <summary>Root used when the environment variable is not set.</summary>
    internal const string DefaultRoot = "/sys/bus/usb/devices";

    /// <summary>
    /// The root folder. The variable is read on every call, so a test can switch it between
    /// queries and between polls.
    /// </summary>
    internal static string Root
    {
        get
        {
            string? root = Environment.GetEnvironmentVariable(RootVariable);
            return string.IsNullOrEmpty(root) ? DefaultRoot : root!;
        }
    }

    /// <summary>
    /// Reads the current plug-and-play entities, ordered by folder name. A missing or unreadable
    /// root gives an empty list; a device folder that cannot be read is left out.
    /// </summary>
    internal static List<ManagementBaseObject> ReadEntities()
    {
        var entities = new List<ManagementBaseObject>();
        string root = Root;

        string[] folders;
        try
        {
            if (!Directory.Exists(root))
            {
                return entities;
            }
            // In sysfs the entries are symbolic links to folders; GetDirectories follows them.
            folders = Directory.GetDirectories(root);
        }
        catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
        {
            return entities;
        }

        Array.Sort(folders, StringComparer.Ordinal);
        foreach (string folder in folders)
        {
            ManagementBaseObject? entity = ReadEntity(folder);
            if (entity != null)
            {
                entities.Add(entity);
            }
        }
        return entities;
    }

    /// <summary>
    /// Builds the Win32_PnPEntity for one device folder, or returns null when the folder is not a
    /// USB device (no idVendor or idProduct file).
    /// </summary>
    private static ManagementBaseObject? ReadEntity(string folder)
    {
        string? vendor = ReadValue(folder, "idVendor");
        string? product = ReadValue(folder, "idProduct");
        if (vendor == null || product == null)
        {
            return null;
        }

        string folderName = Path.GetFileName(folder.TrimEnd(Path.DirectorySeparatorChar));
        string? serial = ReadValue(folder, "serial");
        if (string.IsNullOrEmpty(serial))
        {
            serial = folderName;
        }

        string deviceId = $@"USB\VID_{FormatHexId(vendor)}&PID_{FormatHexId(product)}\{serial}";
        string? name = ReadValue(folder, "product");

        return new ManagementBaseObject(new[]
        {
            new PropertyData("DeviceID", deviceId),
            new PropertyData("Name", name),
        });
    }

    /// <summary>
    /// Formats a vendor or product id as 4 upper-case hex digits. Text that is not hex is kept as
    /// it is, in upper case.
    /// </summary>
    private static string FormatHexId(string text)
    {
        if (int.TryParse(text, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out int value))
        {
            return value.ToString("X4", CultureInfo.InvariantCulture);
        }
        return text.ToUpperInvariant();
    }

    /// <summary>
    /// Reads one attribute file without its trailing line break. Returns null when the file is
    /// missing or cannot be read.
    /// </summary>
    private static string? ReadValue(string folder, string fileName)
    {
        string path = Path.Combine(folder, fileName);
        try
        {
            if (!File.Exists(path))
            {
                return null;
            }
            return File.ReadAllText(path).Trim();
        }
        catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
        {
            return null;
        }
    }
}
