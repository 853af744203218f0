/*
 * Shows the Bluetooth pairing dialog for the vendor's adapter, labelled with a brand name chosen
 * from the vendor ID. Show builds the dialog from the RP1210 connection and a flag telling whether
 * it follows a saved configuration. It runs the dialog modally and turns any exception into an
 * error message box rather than letting it escape.
 */
#pragma warning disable IDE0130 // Namespace does not match folder structure

using System.Windows;
using Pelroria.RP1210.Communication;
using Service.Properties;
using SharedUI.Views;

namespace SharedUI
{
    /// <summary>
    /// Manage pairing with the vendor's Bluetooth module.
    /// </summary>
    internal class PairBluetooth
    {
        private readonly string _brand;

        public PairBluetooth(string vendorID)
        {
            // Only the one exact vendor ID gets the first label; every other ID, including an
            // empty one, gets the second.
            _brand = vendorID == "DLA332" ? "DLA+ 3.0" : "INLINE 8";
        }

        /// <summary>
        /// Starts the process of pairing to the Bluetooth module.
        /// </summary>
        public void Show(RP1210Impl rp1210, bool isContinuationFromSaveConfiguration)
        {
            try
            {
                using BluetoothPairingDialog dlg = new(rp1210, isContinuationFromSaveConfiguration, _brand);

                dlg.Icon = Shared.WirelessSettingsViewModel.ApplicationIcon;

                dlg.ShowDialog();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
