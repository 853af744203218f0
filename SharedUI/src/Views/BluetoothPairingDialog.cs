/*
 * Shows a dialog that pairs an adapter, reached through an RP1210 connection, with the PC over
 * Bluetooth. The constructor fills the labels from localized resources. Pressing Pair reads the
 * adapter's configuration and MAC address, drops any pairing already held for that address,
 * switches the adapter into pairing mode, searches for it by its configured device name and pairs
 * it. Pairing mode is switched off and the found radios are disposed whether or not pairing
 * worked. The outer finally then restores the cursor, button, instruction label and main label so
 * another attempt can start.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Forms;
using Pelroria.RP1210.Communication;
using Shared.Wireless;

namespace SharedUI.Views
{
    public class BluetoothPairingDialog : Form
    {
        /// <summary>
        /// Adapter connection used for every configuration read, pairing-mode toggle and device
        /// selection; the constructor rejects null.
        /// </summary>
        readonly RP1210Impl _rp1210;
        /// <summary>
        /// Brand-formatted prompt, kept so that every pair attempt ends by restoring it, replacing
        /// the settings-saved text shown when the dialog follows a save.
        /// </summary>
        readonly string _originalLabelText;

        private System.ComponentModel.IContainer components;
        private Panel formBottomPanel;
        private Button btnCancel;
        private Label label1;
        private Label label2;
        private Button btnPair;
        private Label lblPairInstructions;
        private Label label4;

        [DllImport("kernel32.dll")]
        private static extern bool WritePrivateProfileString(string lpAppName, string lpKeyName, string lpString, string lpFileName);

        public BluetoothPairingDialog(RP1210Impl rp1210, bool isContinuationFromSaveConfiguration, string brand)
        {
            InitializeComponent();
            _rp1210 = rp1210 ?? throw new ArgumentNullException(nameof(rp1210));
            // The resource string is a format string, and the brand fills its placeholder.
            label1.Text = string.Format(Service.Properties.Resources.BluetoothPairingDialogText, brand);
            _originalLabelText = label1.Text;

            if (isContinuationFromSaveConfiguration)
                label1.Text = Service.Properties.Resources.SettingsSaved;

            Localize();
        }

        private void Localize()
        {
            btnCancel.Text = Service.Properties.Resources.Close;
            label2.Text = Service.Properties.Resources.InitiatePairing;
            btnPair.Text = Service.Properties.Resources.Pair;
            lblPairInstructions.Text = Service.Properties.Resources.PairingWindowsPrompt;
            Text = Service.Properties.Resources.BluetoothPairing;

        }

        /// <summary>
        /// Instructions stay hidden until the adapter has been put into pairing mode.
        /// </summary>
        private void BluetoothPairing_Load(object sender, EventArgs e)
        {
            lblPairInstructions.Visible = false;
        }

        /// <summary>
        /// Being async void keeps the UI thread free during the awaits, and the button is disabled
        /// meanwhile so a second attempt cannot run alongside. The outer catch turns failures
        /// outside the inner pairing block, such as a failed configuration read, into an error box.
        /// </summary>
        private async void btnPair_Click(object sender, EventArgs e)
        {
            try
            {
                Cursor = Cursors.AppStarting;
                btnPair.Enabled = false;

                var settings = await Pelroria.DLA3WirelessHelpers.GetConfigurationAsync(_rp1210);
                // Only the MAC address is kept from the out values. It is read before the null
                // check, so a failure here lands in the outer catch.
                Pelroria.DLA3WirelessHelpers.ReadWirelessModuleMacAddressAndVersionInfo(_rp1210, out _, out _, out _, out _, out string macAddress, out _);

                // settings is NULL if the device is not a DLA3
                if (settings == null)
                    return;

                // An adapter not set to Bluetooth security cannot be paired here, so the dialog
                // closes after showing the error.
                if (settings.SecurityType != Pelroria.SecurityType.Bluetooth)
                {
                    MessageBox.Show(Service.Properties.Resources.AdapterNotConfiguredForBT, Service.Properties.Resources.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    Close();
                    return;
                }

                var pairingWasSuccessful = false;
                var errorText = "";
                // Radios are found once and shared by the cached-device lookup and every search
                // attempt; the finally below disposes them.
                var btRadios = Pelroria.BluetoothRadio.FindAllRadios();

                try
                {
                    // FIRST: Proactively remove any existing cached pairing with this device
                    // This prevents "device already paired" errors if the DLA was previously paired
                    var cachedDevice = await BluetoothMethods.FindCachedDeviceByMacAddressAsync(macAddress, btRadios);
                    await BluetoothMethods.RemoveDeviceAsync(cachedDevice);

                    // Put the device in "pair bluetooth" mode so it advertises
                    await Pelroria.DLA3WirelessHelpers.EnablePairBluetoothAsync(_rp1210);
                    lblPairInstructions.Text = Service.Properties.Resources.PairInstructionsPairing;
                    lblPairInstructions.Visible = true;

                    // Wait half a second so that the device has a chance to begin advertising.
                    await Task.Delay(500);

                    // try 5 times to find the device
                    for (int i = 0; i < 5; i++)
                    {
                        // Search for device by its known name
                        var btDevice = await BluetoothMethods.FindDeviceByNameAsync(settings.DeviceName, btRadios, 5);
                        // The first hit ends the loop, and its pairing result decides success. If
                        // all five searches miss, success stays false and no error text is set, so
                        // only the plain failure message appears.
                        if (btDevice != null)
                        {
                            lblPairInstructions.Text = Service.Properties.Resources.PairInstructionsDeviceFound;
                            pairingWasSuccessful = await BluetoothMethods.PairAsync(btDevice);
                            break;
                        }
                    }                 
                }
                catch (Exception ex)
                {
                    // The message is kept for the failure dialog, which appends it after the
                    // generic text.
                    Console.WriteLine(ex);
                    errorText = ex.Message;
                }
                finally
                {
                    // Errors while leaving pairing mode are swallowed so they cannot mask the
                    // pairing result or skip disposing the radios.
                    try
                    {
                        // Automatically cancel out of pairing mode (no matter what)
                        await Pelroria.DLA3WirelessHelpers.DisablePairBluetoothAsync(_rp1210);
                    }
                    catch
                    {

                    }

                    foreach (var radio in btRadios)
                    {
                        radio.Dispose();
                    }
                }

                if (pairingWasSuccessful)
                {
                    // Selects the newly paired device by the same name that was used to find it.
                    IoctlHelper.SelectDevice(_rp1210, settings.DeviceName);

                    // Vendor "DLA332" gets the first brand label; every other vendor gets the
                    // second.
                    var brand = _rp1210.Vendor == "DLA332" ? "DLA+ 3.0" : "INLINE 8";
                    MessageBox.Show(string.Format(Service.Properties.Resources.BluetoothPairingSuccess, brand),
                        Service.Properties.Resources.Success,
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Information);
                }
                else
                {
                    var message = Service.Properties.Resources.FailedToPair;
                    if (!string.IsNullOrEmpty(errorText))
                    {
                        // For example, with errorText "Timeout" the box shows the failure text, a
                        // blank line, then the localized Error word followed by : "Timeout".
                        message = $"{message}\r\n\r\n{Service.Properties.Resources.Error}: \"{errorText}\"";
                    }

                    MessageBox.Show(message,
                        Service.Properties.Resources.Error,
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Error);
                }
            }
            catch (Exception ex)
            {
                // Reading the adapter failed, e.g. it was disconnected.
                MessageBox.Show(ex.Message, Service.Properties.Resources.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                // Runs on every path, including the early returns and the close, leaving the
                // dialog ready for another attempt.
                Cursor = Cursors.Default;
                btnPair.Enabled = true;
                lblPairInstructions.Visible = false;
                label1.Text = _originalLabelText;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the controls. The Close button sits in the docked bottom panel and has a Cancel
        /// dialog result, so it closes the dialog when shown modally; the Pair click and Load
        /// handlers are wired here.
        /// </summary>
        private void InitializeComponent()
        {
            formBottomPanel = new Panel();
            label4 = new Label();
            btnCancel = new Button();
            label1 = new Label();
            label2 = new Label();
            btnPair = new Button();
            lblPairInstructions = new Label();
            formBottomPanel.SuspendLayout();
            SuspendLayout();
            // 
            // formBottomPanel
            // 
            formBottomPanel.Controls.Add(label4);
            formBottomPanel.Controls.Add(btnCancel);
            formBottomPanel.Dock = DockStyle.Bottom;
            formBottomPanel.Location = new Point(0, 155);
            formBottomPanel.Margin = new Padding(4, 4, 4, 4);
            formBottomPanel.Name = "formBottomPanel";
            formBottomPanel.Padding = new Padding(4, 4, 4, 4);
            formBottomPanel.Size = new Size(567, 49);
            formBottomPanel.TabIndex = 6;
            // 
            // label4
            // 
            label4.BorderStyle = BorderStyle.Fixed3D;
            label4.Dock = DockStyle.Top;
            label4.Location = new Point(4, 4);
            label4.Margin = new Padding(4, 0, 4, 0);
            label4.Name = "label4";
            label4.Size = new Size(559, 2);
            label4.TabIndex = 2;
            // 
            // btnCancel
            // 
            btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.Location = new Point(466, 13);
            btnCancel.Margin = new Padding(4, 4, 4, 4);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new Size(88, 26);
            btnCancel.TabIndex = 1;
            btnCancel.UseVisualStyleBackColor = true;
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new Point(14, 10);
            label1.Margin = new Padding(4, 0, 4, 0);
            label1.Name = "label1";
            label1.Size = new Size(0, 15);
            label1.TabIndex = 7;
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Location = new Point(14, 41);
            label2.Margin = new Padding(4, 0, 4, 0);
            label2.Name = "label2";
            label2.Size = new Size(318, 15);
            label2.TabIndex = 8;
            // 
            // btnPair
            // 
            btnPair.Location = new Point(14, 76);
            btnPair.Margin = new Padding(4, 4, 4, 4);
            btnPair.Name = "btnPair";
            btnPair.Size = new Size(88, 26);
            btnPair.TabIndex = 9;
            btnPair.UseVisualStyleBackColor = true;
            btnPair.Click += new EventHandler(btnPair_Click);
            // 
            // lblPairInstructions
            // 
            lblPairInstructions.AutoSize = true;
            lblPairInstructions.Location = new Point(108, 76);
            lblPairInstructions.Margin = new Padding(4, 0, 4, 0);
            lblPairInstructions.Name = "lblPairInstructions";
            lblPairInstructions.Size = new Size(408, 45);
            lblPairInstructions.TabIndex = 10;
            // 
            // BluetoothPairingDialog
            // 
            AutoScaleDimensions = new SizeF(7F, 15F);
            AutoScaleMode = AutoScaleMode.Font;
            AutoSize = true;
            ClientSize = new Size(567, 204);
            Controls.Add(lblPairInstructions);
            Controls.Add(btnPair);
            Controls.Add(label2);
            Controls.Add(label1);
            Controls.Add(formBottomPanel);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            Margin = new Padding(4, 4, 4, 4);
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "BluetoothPairingDialog";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            Load += new EventHandler(BluetoothPairing_Load);
            formBottomPanel.ResumeLayout(false);
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
