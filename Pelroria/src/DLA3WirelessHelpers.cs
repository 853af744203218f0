/*
 * Drives the wireless module of an RP1210 adapter. Each public operation takes one static lock,
 * opens a connection on device 100 with the WIRELESS_CONFIG protocol, issues a SendCommand or
 * IoctlSetConfig, and disconnects in a finally block. Configuration travels as a fixed 350-byte
 * record: WirelessSettingsToSendCommand packs a WirelessSettings into it for the SET command, and
 * WirelessSettingsFromSendCommand unpacks the GET reply, whose first two bytes give the payload
 * length. The async methods run the synchronous sequence on the thread pool through Task.Run,
 * while ReadWirelessModuleMacAddressAndVersionInfo runs on the caller's thread. The command
 * helpers rethrow failures as ApplicationException, with the original exception inside.
 */
using Pelroria.RP1210.Communication;
using System.Net;
using Service.Properties;

namespace Pelroria;

public static class DLA3WirelessHelpers
{
    /// <summary>
    /// Device ID and protocol string passed to every connection opened in this class; the short
    /// constants below are SendCommand identifiers used on that connection.
    /// </summary>
    private const string WEB_CONFIG_PROTOCOL_STR = "WIRELESS_CONFIG";
    private const short WEB_CONFIG_DEVICEID = 100;
    private const short GET_WIFI_CONFIG = 304;
    private const short RESET_WIFI_CONFIG = 306;
    private const short SET_WIFI_CONFIG = 307;
    private const short WLAN_MODULE_CONTROL = 309;
    private const short GET_WIFI_MAC_AND_VERSION = 310;

    /// <summary>
    /// Cast to byte and sent as the value of the BLUETOOTH_PAIRING_MODE ioctl, so Disable goes out
    /// as 0 and Enable as 1.
    /// </summary>
    private enum BluetoothPairingState : byte
    {
        Disable = 0,
        Enable = 1
    }

    private enum ModuleControlState : byte
    {
        Disable = 0,
        Enable = 1
    }

    /// <summary>
    /// Pairing mode is changed through IoctlSetConfig rather than SendCommand, but it still needs
    /// the WIRELESS_CONFIG connection opened first. Connect sits inside the try, so Disconnect runs
    /// even when Connect throws.
    /// </summary>
    public static async Task EnablePairBluetoothAsync(RP1210Impl rp1210)
    {
        await Task.Run(() =>
        {
            lock (_wirelessDeviceAccess)
            {
                try
                {
                    Connect(rp1210, WEB_CONFIG_DEVICEID, WEB_CONFIG_PROTOCOL_STR);

                    PairBluetoothControl(rp1210, BluetoothPairingState.Enable);
                }
                finally
                {
                    Disconnect(rp1210);
                }
            }
        });
    }

    public static async Task DisablePairBluetoothAsync(RP1210Impl rp1210)
    {
        await Task.Run(() =>
        {
            lock (_wirelessDeviceAccess)
            {
                try
                {
                    Connect(rp1210, WEB_CONFIG_DEVICEID, WEB_CONFIG_PROTOCOL_STR);

                    PairBluetoothControl(rp1210, BluetoothPairingState.Disable);
                }
                finally
                {
                    Disconnect(rp1210);
                }
            }
        });
    }

    /// <summary>
    /// CycleDevice discards its own errors, so only Connect or Disconnect can make this throw.
    /// </summary>
    public static async Task CycleDeviceAsync(RP1210Impl rp1210)
    {
        await Task.Run(() =>
        {
            lock (_wirelessDeviceAccess)
            {
                try
                {
                    Connect(rp1210, WEB_CONFIG_DEVICEID, WEB_CONFIG_PROTOCOL_STR);

                    CycleDevice(rp1210);
                }
                finally
                {
                    Disconnect(rp1210);
                }
            }
        });
    }

    /// <summary>
    /// Blocks the calling thread while the lock is held. Connect sits outside the try, so a failed
    /// connection skips Disconnect.
    /// </summary>
    public static void ReadWirelessModuleMacAddressAndVersionInfo(RP1210Impl rp1210, out string deviceName,
        out string wifiMacAddress, out string wifiDriverVersion,
        out string wirelessFirmwareVersion, out string bluetoothMacAddress, out string bluetoothDriverVersion)
    {
        lock (_wirelessDeviceAccess)
        {
            Connect(rp1210, WEB_CONFIG_DEVICEID, WEB_CONFIG_PROTOCOL_STR);

            // SendCommand fills this 256-byte buffer through the ref argument. Bytes 0–1 hold the
            // payload length, and the payload starts at offset 2.
            var commandRequest = new byte[256];
            try
            {
                var apiErrorCode =
                    rp1210.SendCommand(GET_WIFI_MAC_AND_VERSION, ref commandRequest, Convert.ToInt16(commandRequest.Length));
                rp1210.IsSendCommandReturnCodeValid(GET_WIFI_MAC_AND_VERSION, apiErrorCode);
            }
            finally
            {
                Disconnect(rp1210);
            }

            // Parsing happens after Disconnect because the reply is already in the buffer. The
            // stated size must fit in the 254 bytes after the header, or the MemoryStream
            // constructor throws. The payload is read as consecutive fields: a 33-byte name, a
            // 128-byte firmware version, a 6-byte Wi-Fi MAC, a 33-byte Wi-Fi driver version, a
            // 6-byte Bluetooth MAC and a 33-byte Bluetooth driver version, 239 bytes in all. Each
            // text field ends at its first zero byte but always consumes its full width.
            var size = BitConverter.ToInt16(commandRequest, 0);
            using (var stream = new MemoryStream(commandRequest, 2, size))
            {
                stream.Seek(0, SeekOrigin.Begin);
                using (var br = new BinaryReader(stream))
                {
                    deviceName = br.BaseStream.ReadString(33);
                    wirelessFirmwareVersion = br.BaseStream.ReadString(128);

                    // BitConverter turns bytes 00 1A 2B 3C 4D 5E into "00-1A-2B-3C-4D-5E", and
                    // Replace then gives "00:1A:2B:3C:4D:5E".
                    wifiMacAddress = BitConverter.ToString(br.ReadBytes(6)).Replace('-', ':');
                    wifiDriverVersion = br.BaseStream.ReadString(33);

                    bluetoothMacAddress = BitConverter.ToString(br.ReadBytes(6)).Replace('-', ':');
                    bluetoothDriverVersion = br.BaseStream.ReadString(33);
                }
            }
        }
    }

    /// <summary>
    /// The settings are packed into a fresh MemoryStream and sent as one SET_WIFI_CONFIG request.
    /// ToArray returns the whole record whatever the stream position.
    /// </summary>
    public static async Task SetConfigurationAsync(RP1210Impl rp1210, WirelessSettings settings)
    {
        await Task.Run(() =>
        {
            lock (_wirelessDeviceAccess)
            {
                try
                {
                    Connect(rp1210, WEB_CONFIG_DEVICEID, WEB_CONFIG_PROTOCOL_STR);

                    using (var commandRequest = new MemoryStream())
                    {
                        WirelessSettingsToSendCommand(settings, commandRequest);
                        SetConfigurationImpl(rp1210, commandRequest.ToArray());
                    }
                }
                finally
                {
                    Disconnect(rp1210);
                }
            }
        });
    }

    /// <summary>
    /// The reply is parsed inside the try, so the returned settings are fully built before the
    /// finally block disconnects.
    /// </summary>
    public static async Task<WirelessSettings> GetConfigurationAsync(RP1210Impl rp1210)
    {
        return await Task.Run(() =>
        {
            lock (_wirelessDeviceAccess)
            {
                try
                {
                    Connect(rp1210, WEB_CONFIG_DEVICEID, WEB_CONFIG_PROTOCOL_STR);

                    return WirelessSettingsFromSendCommand(GetConfigurationImpl(rp1210));
                }
                finally
                {
                    Disconnect(rp1210);
                }
            }
        });
    }

    /// <summary>
    /// Unlike the other operations, this checks IsConnected instead of IsConnectReturnCodeValid and
    /// puts the connect status code in the exception text. The device type comes back in the
    /// one-byte request buffer and is cast directly to WiFiDeviceType.
    /// </summary>
    public static async Task<WiFiDeviceType> GetWirelessTypeAsync(RP1210Impl rp1210)
    {
        var res = WiFiDeviceType.NotPresent;
        await Task.Run(() =>
        {
            lock (_wirelessDeviceAccess)
            {
                var deviceStatus = rp1210.Connect(WEB_CONFIG_DEVICEID, WEB_CONFIG_PROTOCOL_STR);

                var btype = new byte[1];

                try
                {
                    if (!rp1210.IsConnected)
                        throw new ApplicationException(string.Format(Resources.FailedToConnectToDevice,
                            deviceStatus, rp1210.GetErrorText(deviceStatus)));
                    deviceStatus = rp1210.SendCommand(RP1210SendCommands.GetWlanModuleType, ref btype, Convert.ToInt16(btype.Length));
                }
                finally
                {
                    rp1210.Disconnect();
                }

                // The SendCommand status is checked only after Disconnect, so the connection is
                // already closed when a detection failure is thrown.
                if (deviceStatus != 0)
                    throw new ApplicationException(string.Format(Resources.FailedToDetectWireless,
                        deviceStatus, rp1210.GetErrorText(deviceStatus)));

                res = (WiFiDeviceType) btype[0];
            }
        });
        return res;
    }

    /// <summary>
    /// Sends RESET_WIFI_CONFIG with an empty request, then resets the device over the same
    /// connection. Every exception, including from the connect check, is rethrown as an
    /// ApplicationException carrying FailedToResetWirelessSettings. CycleDevice catches everything,
    /// so a failed device reset is not reported here.
    /// </summary>
    public static async Task ResetWirelessSettingsToFactoryDefaults(RP1210Impl rp1210)
    {
        await Task.Run(() =>
        {
            lock (_wirelessDeviceAccess)
            {
                try
                {
                    var nApiCode = rp1210.Connect(WEB_CONFIG_DEVICEID, WEB_CONFIG_PROTOCOL_STR);
                    rp1210.IsConnectReturnCodeValid(nApiCode);

                    var commandRequest = Array.Empty<byte>();
                    var result = rp1210.SendCommand(RESET_WIFI_CONFIG, ref commandRequest,
                        (short) commandRequest.Length);
                    rp1210.IsSendCommandReturnCodeValid(RESET_WIFI_CONFIG, result);
                    CycleDevice(rp1210);
                }
                catch (Exception e)
                {
                    throw new ApplicationException(Resources.FailedToResetWirelessSettings, e);
                }
                finally
                {
                    rp1210.Disconnect();
                }
            }
        });
    }

    #region Helper Implementation

    /// <summary>
    /// A single lock shared by every public operation, whichever RP1210Impl instance is passed, so
    /// only one wireless connection sequence runs at a time in the process.
    /// </summary>
    private static object _wirelessDeviceAccess = new();

    /// <summary>
    /// Reverses WirelessSettingsToSendCommand over the same 350-byte layout. The BinaryReader and
    /// the ReadString helper share one stream position, so fields are consumed strictly in order.
    /// The two-byte key length is read and dropped, because the key text ends at its first zero
    /// byte.
    /// </summary>
    private static WirelessSettings WirelessSettingsFromSendCommand(Stream stream)
    {
        var set = new WirelessSettings();
        var br = new BinaryReader(stream);

        stream.Seek(0, SeekOrigin.Begin);
        set.DeviceName = stream.ReadString(33);
        set.SSID = stream.ReadString(33);
        set.SecurityType = (SecurityType)br.ReadByte();
        set.SecurityKeyType = (SecurityKeyType)br.ReadByte();
        br.ReadInt16();
        set.EncryptionKey = stream.ReadString(256);
        // An out-of-range byte falls back to 0 rather than becoming an undefined enum value: a
        // mode byte of 3 reads as 0, and a region byte of 7 also reads as 0.
        var idx = br.ReadByte();
        set.DeviceMode = (DeviceMode)(byte)(idx > 1 ? 0 : idx);
        set.AccessPointChannel = br.ReadByte();
        idx = br.ReadByte();
        set.AccessPointRegion = (AccessPointRegion)(byte)(idx > 4 ? 0 : idx);
        // BinaryReader reads little-endian, so bytes C0 A8 01 01 give 0x0101A8C0. IPAddress(long)
        // takes the low byte as the first octet, which yields 192.168.1.1.
        set.AccessPointIpAddress = new IPAddress(br.ReadUInt32());
        set.StationEnableDhcp = br.ReadBoolean();
        set.StationIpAddress = new IPAddress(br.ReadUInt32());
        set.StationGatewayIpAddress = new IPAddress(br.ReadUInt32());
        set.StationDnsServerIpAddress = new IPAddress(br.ReadUInt32());
        set.StationSubnetMask = new IPAddress(br.ReadUInt32());
        return set;
    }

    /// <summary>
    /// Builds the fixed record in this order: 33-byte name, 33-byte SSID, security-type and
    /// key-type bytes, two-byte key length, 256-byte key field, then mode, channel and region
    /// bytes. After those come the four-byte Access Point address, a DHCP flag byte and four
    /// four-byte station addresses, 350 bytes in total. WriteString truncates or zero-pads each
    /// string to its width and writes each char as its low byte.
    /// </summary>
    private static void WirelessSettingsToSendCommand(WirelessSettings settings, Stream stream)
    {
        var bw = new BinaryWriter(stream);

        for (var i = 0; i < stream.Length; i++)
            stream.WriteByte(0);
        stream.Seek(0, SeekOrigin.Begin);

        stream.WriteString(settings.DeviceName, 0, 33);
        stream.WriteString(settings.SSID, 0, 33);
        bw.Write(Convert.ToByte(settings.SecurityType));
        bw.Write(Convert.ToByte(settings.SecurityKeyType));
        // The length counts the key's characters, not the 256-byte field that follows: a
        // 12-character key writes 12 here.
        bw.Write(Convert.ToInt16(settings.EncryptionKey.Length));
        stream.WriteString(settings.EncryptionKey, 0, 256);
        bw.Write(Convert.ToByte(settings.DeviceMode));
        bw.Write(settings.AccessPointChannel);
        bw.Write(Convert.ToByte(settings.AccessPointRegion));
        bw.Write(BitConverter.ToUInt32(settings.AccessPointIpAddress.GetAddressBytes(), 0));
        bw.Write(settings.StationEnableDhcp);
        bw.Write(BitConverter.ToUInt32(settings.StationIpAddress.GetAddressBytes(), 0));
        bw.Write(BitConverter.ToUInt32(settings.StationGatewayIpAddress.GetAddressBytes(), 0));
        bw.Write(BitConverter.ToUInt32(settings.StationDnsServerIpAddress.GetAddressBytes(), 0));
        bw.Write(BitConverter.ToUInt32(settings.StationSubnetMask.GetAddressBytes(), 0));
        stream.Seek(0, SeekOrigin.End);
    }

    /// <summary>
    /// A non-zero ioctl result becomes an RP1210Exception carrying the code and its error text. The
    /// catch then wraps that exception, or anything else thrown, in an ApplicationException whose
    /// message says whether enabling or disabling failed.
    /// </summary>
    private static void PairBluetoothControl(IRP1210 rp1210, BluetoothPairingState bluetoothPairingState)
    {
        try
        {
            var config = new SCONFIG
            {
                Parameter = (uint)RP1210IoctlConfigs.BLUETOOTH_PAIRING_MODE,
                Value = (byte)bluetoothPairingState
            };

            var result = rp1210.IoctlSetConfig(config);
            if (result != 0)
            {
                var errorString = rp1210.GetErrorText(result);
                throw new RP1210Exception( result, string.Format(Resources.RP1210IoctlSetConfigFailed, result, errorString));
            }
        }
        catch (Exception e)
        {
            throw new ApplicationException(bluetoothPairingState == BluetoothPairingState.Disable
                ? Resources.FailedToDisableBT
                : Resources.FailedToEnableBT, e);
        }
    }

    /// <summary>
    /// Issues the DEVICE_RESET ioctl with a fixed value. Its result code is not examined and any
    /// exception is discarded, so callers always carry on to their finally block.
    /// </summary>
    private static void CycleDevice(IRP1210 rp1210)
    {
        try
        {
            var config = new SCONFIG
            {
                Parameter = (uint)RP1210IoctlConfigs.DEVICE_RESET,
                Value = 0xdeadbeef
            };

            rp1210.IoctlSetConfig(config);
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Sends the packed record unchanged. Any exception from the send or from its status check
    /// becomes an ApplicationException with FailedToWriteConfig.
    /// </summary>
    private static void SetConfigurationImpl(IRP1210 rp1210, byte[] commandRequest)
    {
        try
        {
            var result = rp1210.SendCommand(SET_WIFI_CONFIG, ref commandRequest, Convert.ToInt16(commandRequest.Length));
            rp1210.IsSendCommandReturnCodeValid(SET_WIFI_CONFIG, result);
        }
        catch (Exception e)
        {
            throw new ApplicationException(Resources.FailedToWriteConfig, e);
        }
    }

    /// <summary>
    /// Uses the same reply format as the MAC query, but with a 2048-byte buffer. The Int16 at
    /// offset 0 is the payload length, and the returned stream is a view starting at byte 2 of that
    /// buffer, so a size of 350 yields a 350-byte stream. A negative size or one above 2046 makes
    /// the MemoryStream constructor throw, and that exception is wrapped with FailedToReadConfig.
    /// </summary>
    private static Stream GetConfigurationImpl(IRP1210 rp1210)
    {
        try
        {
            var commandRequest = new byte[2048];
            var result = rp1210.SendCommand(GET_WIFI_CONFIG, ref commandRequest, Convert.ToInt16(commandRequest.Length));
            rp1210.IsSendCommandReturnCodeValid(GET_WIFI_CONFIG, result);

            var size = BitConverter.ToInt16(commandRequest, 0);
            return new MemoryStream(commandRequest, 2, size);
        }
        catch (Exception e)
        {
            throw new ApplicationException(Resources.FailedToReadConfig, e);
        }
    }

    /// <summary>
    /// Used by every operation except GetWirelessTypeAsync and
    /// ResetWirelessSettingsToFactoryDefaults. Any connect status is passed through
    /// IsConnectReturnCodeValid.
    /// </summary>
    private static void Connect(RP1210Impl rp1210, short deviceId, string protocol)
    {
        var result = rp1210.Connect(deviceId, protocol);
        rp1210.IsConnectReturnCodeValid(result);
    }

    private static void Disconnect(IRP1210 rp1210)
    {
        rp1210.Disconnect();
    }

    #endregion
}
