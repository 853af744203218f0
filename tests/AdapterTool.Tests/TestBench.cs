using System.Text;

namespace AdapterTool.Tests;

/// <summary>
/// The PC as the program sees it: the INI files of the installed RP1210 drivers in the Windows
/// folder, each driver's DLL (the rp1210 stand-in, copied under the vendor's name) and the bus file
/// behind it. All of it lives in the test assembly's folder, which is made the working folder; on
/// Linux "C:\Windows" is an ordinary folder name there.
/// </summary>
internal static class TestBench
{
    public const string WindowsFolder = @"C:\Windows";

    /// <summary>
    /// Two J1939 ECUs, two J1708 MIDs and the adapter's wireless module.
    /// </summary>
    public const string TwoEcuBus = @"device 1
device 100
ecu 0
name 0000000000000010
comp Cummins*ISX15*79000001*
soft SW-ENG-01*CAL-22*
vin 1XKYDP9X1HJ123456
ecu 3
name 0000000000000020
comp eaton*FO-16E310C*TRN0042*
soft TRN-7.1*
vin 1FUJGLDR2CLBP8834
mid 128
comp CUM_ISM*ISM05E*010101*
soft 06/17/97-PT/FG/98778BB-0E*
vin 1FUYDMEB3KH860075
mid 136
comp BENDIX*EC60*B0001*
soft ABS-4.2*
vin 1XKYDP9X1HJ123456
adapter
name DLA3-0042
firmware FW 3.1.7
wifimac 0A:0B:0C:0D:0E:0F
wifidriver WL 2.0
btmac 10:11:12:13:14:15
btdriver BT 5.1
module 1
security 0
";

    static TestBench()
    {
        Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
        Directory.CreateDirectory(WindowsFolder);
        // VehicleMakeHelper reads "Data\Xml\VIN_ManufactureCodes.xml" under the working folder; on
        // Linux that whole string is one file name.
        File.Copy(Path.Combine("Data", "Xml", "VIN_ManufactureCodes.xml"), @"Data\Xml\VIN_ManufactureCodes.xml", true);
    }

    /// <summary>
    /// Lists the vendors in RP121032.ini, as installed drivers do.
    /// </summary>
    public static void Install(params string[] vendorIds)
    {
        File.WriteAllText(Path.Combine(WindowsFolder, "RP121032.ini"),
            "[RP1210Support]\r\nAPIImplementations=" + string.Join(",", vendorIds) + "\r\n");
    }

    /// <summary>
    /// Writes a vendor INI with device 1 (J1939, J1708 and PLC) and device 100 (the wireless module).
    /// </summary>
    public static string WriteVendorIni(string vendorId, string level = "C", bool canAutoBaud = true, string vendorInformation = "", int j1939Channels = 0)
    {
        string path = Path.Combine(WindowsFolder, vendorId + ".ini");
        File.WriteAllText(path, $@"[VendorInformation]
Name={vendorId} Adapters
RP1210={level}
CANAutoBaud={(canAutoBaud ? "TRUE" : "FALSE")}
TimestampWeight=1000
Devices=100,1
Protocols=1,2,3
{vendorInformation}
[DeviceInformation1]
DeviceID=1
DeviceName=USB Link
DeviceDescription=USB connection
MultiJ1939Channels={j1939Channels}

[DeviceInformation100]
DeviceID=100
DeviceName=
DeviceDescription=Wireless module

[ProtocolInformation1]
ProtocolString=J1939
ProtocolDescription=SAE J1939
ProtocolSpeed=250,500,Auto
Devices=1

[ProtocolInformation2]
ProtocolString=J1708
ProtocolDescription=SAE J1708
ProtocolSpeed=9600
Devices=1,7

[ProtocolInformation3]
ProtocolString=PLC
ProtocolDescription=SAE J2497
Devices=1
");
        return path;
    }

    /// <summary>
    /// Installs the vendor's driver DLL (the adapter stand-in) and the bus behind it.
    /// </summary>
    public static void ConnectAdapter(string vendorId, string bus = TwoEcuBus)
    {
        // The driver stays loaded for the whole test run, so it is copied once.
        if (!File.Exists(vendorId + ".dll"))
        {
            File.Copy("librp1210.so", vendorId + ".dll");
        }

        File.WriteAllText(vendorId + ".bus", bus, Encoding.ASCII);
    }

    /// <summary>
    /// The Bluetooth devices in range: one adapter not yet paired, one paired, and a phone.
    /// </summary>
    public const string BluetoothDevices = @"10:11:12:13:14:15 0 0 DLA3-0042
40:41:42:43:44:45 1 1 DLA3-0100
50:51:52:53:54:55 0 0 Phone of Bob
";

    /// <summary>
    /// Plugs the adapter into USB (or unplugs it) and puts the Bluetooth devices in range.
    /// </summary>
    public static void SetUpHosts(bool usbAdapterPlugged)
    {
        string root = Path.GetFullPath(usbAdapterPlugged ? "usb-plugged" : "usb-empty");
        string device = Path.Combine(root, "1-1");
        Directory.CreateDirectory(root);
        if (usbAdapterPlugged)
        {
            Directory.CreateDirectory(device);
            File.WriteAllText(Path.Combine(device, "idVendor"), "35ac\n");
            File.WriteAllText(Path.Combine(device, "idProduct"), "0000\n");
            File.WriteAllText(Path.Combine(device, "serial"), "DLA3USB1\n");
        }

        Environment.SetEnvironmentVariable("MANAGEMENT_USB_ROOT", root);
        File.WriteAllText("bluetooth.txt", BluetoothDevices);
        Environment.SetEnvironmentVariable("BLUETOOTH_STANDIN_DEVICES", Path.GetFullPath("bluetooth.txt"));
    }

    /// <summary>
    /// Waits until the condition holds, for at most the given time.
    /// </summary>
    public static bool WaitFor(Func<bool> condition, int milliseconds = 10000)
    {
        var watch = System.Diagnostics.Stopwatch.StartNew();
        while (!condition())
        {
            if (watch.ElapsedMilliseconds > milliseconds)
            {
                return false;
            }

            Thread.Sleep(50);
        }

        return true;
    }
}
