using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Shared.Wireless
{
    public static class BluetoothMethods
    {
        public const uint ERROR_SUCCESS = 0;

        public static async Task<Pelroria.BluetoothDevice> FindDeviceByNameAsync(string deviceName,
                                                                  List<Pelroria.BluetoothRadio> btRadios,
                                                                  byte timeoutMultiplier)
        {
            // Discovery blocks, so it runs on a worker thread to keep the caller's thread free.
            return await Task.Run(() =>
            {
                // Search for all devices.
                Pelroria.BluetoothDevice device = null;
                // Any failure during discovery is swallowed and the result is null, so callers
                // cannot tell "not found" from "search failed".
                try
                {
                    foreach (Pelroria.BluetoothRadio btRadio in btRadios)
                    {
                        // Radios are searched in list order and the first radio with a name match
                        // wins; the timeout multiplier is passed through unchanged.
                        device = btRadio.FindAllDevices(true, true, true, true, true, timeoutMultiplier).Find(d => d?.Name == deviceName);
                        if (device != null)
                            return device;
                    }
                }
                catch (Exception) { }
                return device;
            });
        }

        /// <summary>
        /// Authenticate received and found DLA/DLA3 bluetooth 
        /// adapter 
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        /// <exception cref="ApplicationException"></exception>
        public static async Task<bool> PairAsync(Pelroria.BluetoothDevice device)
        {
            return await Task.Run(() =>
            {
                // Authenticate is called with null; any status other than ERROR_SUCCESS is turned
                // into an exception, so a completed task always yields true.
                uint status = device.Authenticate(null);
                if (status != ERROR_SUCCESS)
                    throw new ApplicationException($"Authentication failed with error code = {status}.");

                return true;
            });

        }

        /// <summary>
        /// Remove the specified device with the given Mac address.
        /// Entire Remove muse be in scope since all objects dispose
        /// properly.
        /// </summary>
        /// <param name="macAddress"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException"></exception>
        public static async Task RemoveDeviceByMacAddressAsync(string macAddress)
        {
            if (macAddress == null)
                throw new ArgumentNullException(nameof(macAddress));
            // The radios are created here and must stay alive until the device is removed, because
            // the device was found through them; they are disposed only in the finally block.
            List<Pelroria.BluetoothRadio> btRadios = Pelroria.BluetoothRadio.FindAllRadios();
            // A failed lookup or removal is logged and not rethrown, so this method completes
            // normally even when no matching device is cached.
            try
            {
                // Find in Windows / btRadios cache the Device with the given MAC address.
                var device = await FindCachedDeviceByMacAddressAsync(macAddress, btRadios);
                await RemoveDeviceAsync(device);
            }
            catch (Exception ex)
            {
                // Ignore any and all exception while trying to remove the device.
                // May not be there, etc. to remove.
                System.Console.WriteLine(ex);
            }
            finally
            {
                foreach (var radio in btRadios)
                {
                    radio.Dispose();
                }
            }
        }

        /// <summary>
        /// Remove the specified Pelroria BluetoothDevice
        /// from Window's memory so that a complete and fresh 
        /// new discovery, pairing and authentication is forced.
        /// </summary>
        /// <param name="device">The Pelroria.BluetoothDevice to be removed</param>
        /// <returns></returns>
        public static async Task RemoveDeviceAsync(Pelroria.BluetoothDevice device)
        {
            // A null device, which is what the lookups return when nothing matches, is a no-op.
            if (device == null) return;
            try
            {
                await Task.Run(() =>
                {
                    // After a successful removal (status 0) the worker waits five seconds before
                    // completing, giving the system time to drop the device before it is searched
                    // for again.
                    if (ERROR_SUCCESS == device.Remove())
                        Task.Delay(5000).Wait();
                    return;
                });

            }
            catch (Exception)
            {
                // Ignore any and all exceptions
            }
        }

        /// <summary>
        /// Find the device with the given hardware address among the devices
        /// known to the given radios.
        /// </summary>
        public static async Task<Pelroria.BluetoothDevice> FindCachedDeviceByMacAddressAsync(string bluetoothHardwareAddress, List<Pelroria.BluetoothRadio> btRadios)
        {
            return await Task.Run(() =>
            {
                Pelroria.BluetoothDevice device = null;

                try
                {
                    foreach (Pelroria.BluetoothRadio btRadio in btRadios)
                    {
                        // This lookup always uses a fixed timeout multiplier of 2, and the MAC
                        // match is an exact, case-sensitive string comparison.
                        device = btRadio.FindAllDevices(true, true, true, true, false, 2).Find(d => d?.AddressString == bluetoothHardwareAddress);
                        if (device != null)
                            return device;
                    }

                }
                catch (Exception) { }

                return device;
            });
        }
    }
}
