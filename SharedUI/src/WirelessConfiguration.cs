/*
 * Reads the wireless module's type and current settings over the RP1210 connection and fills
 * defaults for the mode that is not active. It lets the user edit the settings in a modal dialog,
 * then writes them or restores factory defaults. Afterwards the device is cycled, its Bluetooth
 * pairing is removed by MAC address and it is selected again. A message or the Bluetooth pairing
 * flow follows, depending on the security type. Show returns false on cancel or on any exception,
 * which becomes an error box.
 */
#pragma warning disable IDE0130 // Namespace does not match folder structure

using Pelroria;
using Pelroria.RP1210.Communication;
using Service.Properties;
using Shared;
using Shared.Wireless;
using SharedUI.Views;
using System.Net;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace SharedUI
{
    internal class WirelessConfiguration
    {
        /// <summary>
        /// Kept for choosing the brand label and for creating the pairing dialog.
        /// </summary>
        private readonly string _vendorID;

        public WirelessConfiguration(string vendorID)
        {
            _vendorID = vendorID;
        }

        public async Task<bool> Show(RP1210Impl vendor)
        {
            try
            {
                WiFiDeviceType deviceType = await DLA3WirelessHelpers.GetWirelessTypeAsync(vendor);

                // A Bluetooth or Wi-Fi error type only warns and then carries on; None throws, and
                // the catch below turns that into an error box and a false result.
                if (deviceType == WiFiDeviceType.DLA3BlueToothError)
                {
                    MessageBox.Show(Resources.ProblemDetectedBT, Resources.Warning, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                else if (deviceType == WiFiDeviceType.DLA3WifiError)
                {
                    MessageBox.Show(Resources.ProblemDetectedWireless, Resources.Warning, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                else if (deviceType == WiFiDeviceType.None)
                {
                    throw new System.ApplicationException(Resources.NoWifiModule);
                }

                WirelessSettings settings = await DLA3WirelessHelpers.GetConfigurationAsync(vendor);

                // Unless the module is already Wi-Fi in access-point mode, the access-point fields
                // get fixed defaults. The region is US only when the current Windows region is the
                // USA.
                if (settings is not { IsWifi: true, DeviceMode: DeviceMode.AccessPoint })
                {
                    settings.AccessPointIpAddress = IPAddress.Parse("192.168.100.1");
                    settings.AccessPointChannel = 6;
                    settings.AccessPointRegion = System.Globalization.RegionInfo.CurrentRegion.ThreeLetterISORegionName == "USA" ? Pelroria.AccessPointRegion.Usa : Pelroria.AccessPointRegion.Rest_OF_WORLD;
                }

                // The station fields likewise get DHCP with unspecified addresses unless Wi-Fi
                // station mode is active. A module that is not Wi-Fi matches neither pattern, so
                // it gets both sets of defaults.
                if (settings is not { IsWifi: true, DeviceMode: DeviceMode.Station })
                {
                    settings.StationEnableDhcp = true;
                    settings.StationIpAddress = IPAddress.Parse("0.0.0.0");
                    settings.StationGatewayIpAddress = IPAddress.Parse("0.0.0.0");
                    settings.StationSubnetMask = IPAddress.Parse("255.255.255.0");
                }

                // Only the MAC address is kept, because after the restart the pairing must be
                // removed by that address.
                DLA3WirelessHelpers.ReadWirelessModuleMacAddressAndVersionInfo(vendor,
                                                                               out _,
                                                                               out _,
                                                                               out _,
                                                                               out _,
                                                                               out var macAddress,
                                                                               out _);

                return await ConfigureWirelessViaUsb(vendor, settings, macAddress);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Resources.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }

        private async Task<bool> ConfigureWirelessViaUsb(RP1210Impl vendor, WirelessSettings settings, string macAddress)
        {
            using WirelessConfigDialogWinform config = new(settings);

            config.Icon = WirelessSettingsViewModel.ApplicationIcon;

            // On cancel nothing is written and the device is left as it was.
            if (config.ShowDialog() == DialogResult.Cancel)
            {
                return false;
            }

            if (!config.ResetToDefaults)
            {
                // set it
                await DLA3WirelessHelpers.SetConfigurationAsync(vendor, settings);
            }
            else
            {
                await DLA3WirelessHelpers.ResetWirelessSettingsToFactoryDefaults(vendor);
            }

            // cycle the device
            await DLA3WirelessHelpers.CycleDeviceAsync(vendor);

            // because the MAC address is not changing when changing settings, need to delete the 
            // paired Bluetooth device (if exists) so that the OS will prompt for re-pairing
            await BluetoothRemoveDeviceAsync(macAddress);

            // select device again so that the bluetooth reconnects
            IoctlHelper.SelectDevice(vendor, settings.DeviceName);

            // After a factory reset there is no pairing flow and no security-specific message,
            // only the reset notice.
            if (config.ResetToDefaults)
            {
                MessageBox.Show(Resources.SettingsSavedFactoryDefaults,
                                Resources.SettingsSavedCaption,
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Information);
                return true;
            }

            if (settings.SecurityType == SecurityType.Bluetooth)
            {
                PairBluetooth pairBluetooth = new(_vendorID);
                // Passing true marks the pairing as a continuation of the save.
                pairBluetooth.Show(vendor, true);
            }
            else if (settings.SecurityType == SecurityType.None)
            {
                MessageBox.Show(Resources.SettingsSaved, Resources.SettingsSavedCaption, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else
            {
                // Same label rule as PairBluetooth; the SSID is shown only in the access-point
                // message.
                string brand = _vendorID == "DLA332" ? "DLA+ 3.0" : "INLINE 8";

                string message = settings.DeviceMode == DeviceMode.Station
                                     ? string.Format(Resources.SettingsSavedWifiStation, brand)
                                     : string.Format(Resources.SettingsSavedWifiAccess,
                                                     brand,
                                                     settings.SSID);

                MessageBox.Show(message, Resources.SettingsSavedCaption, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }

            return true;
        }

        private async Task BluetoothRemoveDeviceAsync(string macAddress)
        {
            try
            {
                // Any exception from removal is discarded, so a missing pairing does not stop the
                // configuration sequence.
                await BluetoothMethods.RemoveDeviceByMacAddressAsync(macAddress);
            }
            catch (Exception)
            {

            }
        }

        [DllImport("Kernel32")]
        private static extern bool WritePrivateProfileString(string lpAppName, string lpKeyName, string lpString, string lpFileName);
    }
}
