/*
 * Edits the WirelessSettings of an adapter in a modal form. The constructor fills each drop-down
 * with every value of its enum, then copies each setting into its control. Clicking OK copies the
 * controls back into the same object before the dialog closes; Cancel copies nothing. The caller
 * reads ResetToDefaults after the dialog closes to decide between the edited values and the
 * defaults.
 */
using System;
using System.Drawing;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using Pelroria;

namespace SharedUI.Views
{
    /// <summary>
    /// Dialog that edits the wireless settings of the adapter. OK writes the edited values back
    /// into the settings object it was given; Cancel leaves that object as it was.
    /// </summary>
    public class WirelessConfigDialogWinform : Form
    {
        /// <summary>
        /// The caller's object, changed in place by btnOK_Click.
        /// </summary>
        readonly WirelessSettings _settings;

        private System.ComponentModel.IContainer components;
        private Panel formBottomPanel;
        private Label label4;
        private Button btnOK;
        private Button btnCancel;
        private Label lblDeviceName;
        private TextBox txtDeviceName;
        private Label lblSecurityType;
        private ComboBox cmbSecurityType;
        private Label lblSSID;
        private TextBox txtSSID;
        private Label lblEncryptionKey;
        private TextBox txtEncryptionKey;
        private Label lblDeviceMode;
        private ComboBox cmbDeviceMode;
        private Label lblChannel;
        private NumericUpDown nudChannel;
        private Label lblRegion;
        private ComboBox cmbRegion;
        private Label lblAccessPointIpAddress;
        private TextBox txtAccessPointIpAddress;
        private CheckBox chkStationEnableDhcp;
        private Label lblStationIpAddress;
        private TextBox txtStationIpAddress;
        private Label lblStationSubnetMask;
        private TextBox txtStationSubnetMask;
        private Label lblStationGatewayIpAddress;
        private TextBox txtStationGatewayIpAddress;
        private CheckBox chkResetToDefaults;

        /// <summary>
        /// True when the user asked for the factory defaults instead of the edited values.
        /// </summary>
        public bool ResetToDefaults => chkResetToDefaults.Checked;

        public WirelessConfigDialogWinform(WirelessSettings settings)
        {
            // Must run first: the controls filled below do not exist until it creates them.
            InitializeComponent();
            _settings = settings ?? throw new ArgumentNullException(nameof(settings));

            // The items are boxed enum values, so setting SelectedItem to a setting matches by
            // value; a value the enum does not name matches nothing and leaves the list empty.
            cmbSecurityType.Items.AddRange(Enum.GetValues(typeof(SecurityType)).Cast<object>().ToArray());
            cmbDeviceMode.Items.AddRange(Enum.GetValues(typeof(DeviceMode)).Cast<object>().ToArray());
            cmbRegion.Items.AddRange(Enum.GetValues(typeof(AccessPointRegion)).Cast<object>().ToArray());

            txtDeviceName.Text = settings.DeviceName;
            cmbSecurityType.SelectedItem = settings.SecurityType;
            txtSSID.Text = settings.SSID;
            txtEncryptionKey.Text = settings.EncryptionKey;
            cmbDeviceMode.SelectedItem = settings.DeviceMode;
            // Maximum is set to 255 in InitializeComponent, so the (byte) cast in btnOK_Click
            // cannot overflow.
            nudChannel.Value = settings.AccessPointChannel;
            cmbRegion.SelectedItem = settings.AccessPointRegion;
            // Shown in dotted form, such as 192.168.1.10.
            txtAccessPointIpAddress.Text = settings.AccessPointIpAddress.ToString();
            chkStationEnableDhcp.Checked = settings.StationEnableDhcp;
            txtStationIpAddress.Text = settings.StationIpAddress.ToString();
            txtStationSubnetMask.Text = settings.StationSubnetMask.ToString();
            txtStationGatewayIpAddress.Text = settings.StationGatewayIpAddress.ToString();
        }

        /// <summary>
        /// Runs before the dialog closes with OK. A choice left empty (a value the enum does not
        /// name) and an address that is not IPv4 text keep the value the adapter reported.
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            _settings.DeviceName = txtDeviceName.Text;
            if (cmbSecurityType.SelectedItem is SecurityType securityType)
                _settings.SecurityType = securityType;
            _settings.SSID = txtSSID.Text;
            _settings.EncryptionKey = txtEncryptionKey.Text;
            if (cmbDeviceMode.SelectedItem is DeviceMode deviceMode)
                _settings.DeviceMode = deviceMode;
            // NumericUpDown keeps Value between 0 and 255 with no decimal places, so the cast is
            // exact.
            _settings.AccessPointChannel = (byte)nudChannel.Value;
            if (cmbRegion.SelectedItem is AccessPointRegion region)
                _settings.AccessPointRegion = region;
            // The current value is passed as the fallback, so bad text leaves the address
            // unchanged.
            _settings.AccessPointIpAddress = ParseOrKeep(txtAccessPointIpAddress.Text, _settings.AccessPointIpAddress);
            _settings.StationEnableDhcp = chkStationEnableDhcp.Checked;
            _settings.StationIpAddress = ParseOrKeep(txtStationIpAddress.Text, _settings.StationIpAddress);
            _settings.StationSubnetMask = ParseOrKeep(txtStationSubnetMask.Text, _settings.StationSubnetMask);
            _settings.StationGatewayIpAddress = ParseOrKeep(txtStationGatewayIpAddress.Text, _settings.StationGatewayIpAddress);
        }

        /// <summary>
        /// The adapter stores four bytes per address, so only IPv4 text is taken.
        /// </summary>
        private static IPAddress ParseOrKeep(string text, IPAddress oldValue)
        {
            return IPAddress.TryParse(text, out IPAddress? address) && address.AddressFamily == AddressFamily.InterNetwork ? address : oldValue;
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
        /// AcceptButton and CancelButton map Enter to OK and Esc to Cancel, and each button's
        /// DialogResult closes the dialog. The name and SSID boxes hold at most 32 characters and
        /// the key box 255. BeginInit and EndInit on nudChannel hold back its value checks until
        /// all of its properties are set.
        /// </summary>
        private void InitializeComponent()
        {
            formBottomPanel = new Panel();
            label4 = new Label();
            btnOK = new Button();
            btnCancel = new Button();
            lblDeviceName = new Label();
            txtDeviceName = new TextBox();
            lblSecurityType = new Label();
            cmbSecurityType = new ComboBox();
            lblSSID = new Label();
            txtSSID = new TextBox();
            lblEncryptionKey = new Label();
            txtEncryptionKey = new TextBox();
            lblDeviceMode = new Label();
            cmbDeviceMode = new ComboBox();
            lblChannel = new Label();
            nudChannel = new NumericUpDown();
            lblRegion = new Label();
            cmbRegion = new ComboBox();
            lblAccessPointIpAddress = new Label();
            txtAccessPointIpAddress = new TextBox();
            chkStationEnableDhcp = new CheckBox();
            lblStationIpAddress = new Label();
            txtStationIpAddress = new TextBox();
            lblStationSubnetMask = new Label();
            txtStationSubnetMask = new TextBox();
            lblStationGatewayIpAddress = new Label();
            txtStationGatewayIpAddress = new TextBox();
            chkResetToDefaults = new CheckBox();
            formBottomPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)nudChannel).BeginInit();
            SuspendLayout();
            // 
            // formBottomPanel
            // 
            formBottomPanel.Controls.Add(label4);
            formBottomPanel.Controls.Add(btnOK);
            formBottomPanel.Controls.Add(btnCancel);
            formBottomPanel.Dock = DockStyle.Bottom;
            formBottomPanel.Location = new Point(0, 400);
            formBottomPanel.Margin = new Padding(4, 4, 4, 4);
            formBottomPanel.Name = "formBottomPanel";
            formBottomPanel.Padding = new Padding(4, 4, 4, 4);
            formBottomPanel.Size = new Size(434, 49);
            formBottomPanel.TabIndex = 24;
            // 
            // label4
            // 
            label4.BorderStyle = BorderStyle.Fixed3D;
            label4.Dock = DockStyle.Top;
            label4.Location = new Point(4, 4);
            label4.Margin = new Padding(4, 0, 4, 0);
            label4.Name = "label4";
            label4.Size = new Size(426, 2);
            label4.TabIndex = 2;
            // 
            // btnOK
            // 
            btnOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnOK.DialogResult = DialogResult.OK;
            btnOK.Location = new Point(237, 13);
            btnOK.Margin = new Padding(4, 4, 4, 4);
            btnOK.Name = "btnOK";
            btnOK.Size = new Size(88, 26);
            btnOK.TabIndex = 0;
            btnOK.Text = "OK";
            btnOK.UseVisualStyleBackColor = true;
            btnOK.Click += new EventHandler(btnOK_Click);
            // 
            // btnCancel
            // 
            btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.Location = new Point(333, 13);
            btnCancel.Margin = new Padding(4, 4, 4, 4);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new Size(88, 26);
            btnCancel.TabIndex = 1;
            btnCancel.Text = "Cancel";
            btnCancel.UseVisualStyleBackColor = true;
            // 
            // lblDeviceName
            // 
            lblDeviceName.AutoSize = true;
            lblDeviceName.Location = new Point(14, 15);
            lblDeviceName.Margin = new Padding(4, 0, 4, 0);
            lblDeviceName.Name = "lblDeviceName";
            lblDeviceName.TabIndex = 0;
            lblDeviceName.Text = "Device name";
            // 
            // txtDeviceName
            // 
            txtDeviceName.Location = new Point(200, 12);
            txtDeviceName.Margin = new Padding(4, 4, 4, 4);
            txtDeviceName.MaxLength = 32;
            txtDeviceName.Name = "txtDeviceName";
            txtDeviceName.Size = new Size(220, 23);
            txtDeviceName.TabIndex = 1;
            // 
            // lblSecurityType
            // 
            lblSecurityType.AutoSize = true;
            lblSecurityType.Location = new Point(14, 44);
            lblSecurityType.Margin = new Padding(4, 0, 4, 0);
            lblSecurityType.Name = "lblSecurityType";
            lblSecurityType.TabIndex = 2;
            lblSecurityType.Text = "Security type";
            // 
            // cmbSecurityType
            // 
            cmbSecurityType.DropDownStyle = ComboBoxStyle.DropDownList;
            cmbSecurityType.Location = new Point(200, 41);
            cmbSecurityType.Margin = new Padding(4, 4, 4, 4);
            cmbSecurityType.Name = "cmbSecurityType";
            cmbSecurityType.Size = new Size(220, 23);
            cmbSecurityType.TabIndex = 3;
            // 
            // lblSSID
            // 
            lblSSID.AutoSize = true;
            lblSSID.Location = new Point(14, 73);
            lblSSID.Margin = new Padding(4, 0, 4, 0);
            lblSSID.Name = "lblSSID";
            lblSSID.TabIndex = 4;
            lblSSID.Text = "SSID";
            // 
            // txtSSID
            // 
            txtSSID.Location = new Point(200, 70);
            txtSSID.Margin = new Padding(4, 4, 4, 4);
            txtSSID.MaxLength = 32;
            txtSSID.Name = "txtSSID";
            txtSSID.Size = new Size(220, 23);
            txtSSID.TabIndex = 5;
            // 
            // lblEncryptionKey
            // 
            lblEncryptionKey.AutoSize = true;
            lblEncryptionKey.Location = new Point(14, 102);
            lblEncryptionKey.Margin = new Padding(4, 0, 4, 0);
            lblEncryptionKey.Name = "lblEncryptionKey";
            lblEncryptionKey.TabIndex = 6;
            lblEncryptionKey.Text = "Security key";
            // 
            // txtEncryptionKey
            // 
            txtEncryptionKey.Location = new Point(200, 99);
            txtEncryptionKey.Margin = new Padding(4, 4, 4, 4);
            txtEncryptionKey.MaxLength = 255;
            txtEncryptionKey.Name = "txtEncryptionKey";
            txtEncryptionKey.Size = new Size(220, 23);
            txtEncryptionKey.TabIndex = 7;
            // 
            // lblDeviceMode
            // 
            lblDeviceMode.AutoSize = true;
            lblDeviceMode.Location = new Point(14, 131);
            lblDeviceMode.Margin = new Padding(4, 0, 4, 0);
            lblDeviceMode.Name = "lblDeviceMode";
            lblDeviceMode.TabIndex = 8;
            lblDeviceMode.Text = "Mode";
            // 
            // cmbDeviceMode
            // 
            cmbDeviceMode.DropDownStyle = ComboBoxStyle.DropDownList;
            cmbDeviceMode.Location = new Point(200, 128);
            cmbDeviceMode.Margin = new Padding(4, 4, 4, 4);
            cmbDeviceMode.Name = "cmbDeviceMode";
            cmbDeviceMode.Size = new Size(220, 23);
            cmbDeviceMode.TabIndex = 9;
            // 
            // lblChannel
            // 
            lblChannel.AutoSize = true;
            lblChannel.Location = new Point(14, 160);
            lblChannel.Margin = new Padding(4, 0, 4, 0);
            lblChannel.Name = "lblChannel";
            lblChannel.TabIndex = 10;
            lblChannel.Text = "Access point channel";
            // 
            // nudChannel
            // 
            nudChannel.Location = new Point(200, 157);
            nudChannel.Margin = new Padding(4, 4, 4, 4);
            nudChannel.Maximum = byte.MaxValue;
            nudChannel.Name = "nudChannel";
            nudChannel.Size = new Size(80, 23);
            nudChannel.TabIndex = 11;
            // 
            // lblRegion
            // 
            lblRegion.AutoSize = true;
            lblRegion.Location = new Point(14, 189);
            lblRegion.Margin = new Padding(4, 0, 4, 0);
            lblRegion.Name = "lblRegion";
            lblRegion.TabIndex = 12;
            lblRegion.Text = "Access point region";
            // 
            // cmbRegion
            // 
            cmbRegion.DropDownStyle = ComboBoxStyle.DropDownList;
            cmbRegion.Location = new Point(200, 186);
            cmbRegion.Margin = new Padding(4, 4, 4, 4);
            cmbRegion.Name = "cmbRegion";
            cmbRegion.Size = new Size(220, 23);
            cmbRegion.TabIndex = 13;
            // 
            // lblAccessPointIpAddress
            // 
            lblAccessPointIpAddress.AutoSize = true;
            lblAccessPointIpAddress.Location = new Point(14, 218);
            lblAccessPointIpAddress.Margin = new Padding(4, 0, 4, 0);
            lblAccessPointIpAddress.Name = "lblAccessPointIpAddress";
            lblAccessPointIpAddress.TabIndex = 14;
            lblAccessPointIpAddress.Text = "Access point IP address";
            // 
            // txtAccessPointIpAddress
            // 
            txtAccessPointIpAddress.Location = new Point(200, 215);
            txtAccessPointIpAddress.Margin = new Padding(4, 4, 4, 4);
            txtAccessPointIpAddress.Name = "txtAccessPointIpAddress";
            txtAccessPointIpAddress.Size = new Size(220, 23);
            txtAccessPointIpAddress.TabIndex = 15;
            // 
            // chkStationEnableDhcp
            // 
            chkStationEnableDhcp.AutoSize = true;
            chkStationEnableDhcp.Location = new Point(14, 246);
            chkStationEnableDhcp.Margin = new Padding(4, 4, 4, 4);
            chkStationEnableDhcp.Name = "chkStationEnableDhcp";
            chkStationEnableDhcp.TabIndex = 16;
            chkStationEnableDhcp.Text = "Station: obtain an address by DHCP";
            chkStationEnableDhcp.UseVisualStyleBackColor = true;
            // 
            // lblStationIpAddress
            // 
            lblStationIpAddress.AutoSize = true;
            lblStationIpAddress.Location = new Point(14, 276);
            lblStationIpAddress.Margin = new Padding(4, 0, 4, 0);
            lblStationIpAddress.Name = "lblStationIpAddress";
            lblStationIpAddress.TabIndex = 17;
            lblStationIpAddress.Text = "Station IP address";
            // 
            // txtStationIpAddress
            // 
            txtStationIpAddress.Location = new Point(200, 273);
            txtStationIpAddress.Margin = new Padding(4, 4, 4, 4);
            txtStationIpAddress.Name = "txtStationIpAddress";
            txtStationIpAddress.Size = new Size(220, 23);
            txtStationIpAddress.TabIndex = 18;
            // 
            // lblStationSubnetMask
            // 
            lblStationSubnetMask.AutoSize = true;
            lblStationSubnetMask.Location = new Point(14, 305);
            lblStationSubnetMask.Margin = new Padding(4, 0, 4, 0);
            lblStationSubnetMask.Name = "lblStationSubnetMask";
            lblStationSubnetMask.TabIndex = 19;
            lblStationSubnetMask.Text = "Station subnet mask";
            // 
            // txtStationSubnetMask
            // 
            txtStationSubnetMask.Location = new Point(200, 302);
            txtStationSubnetMask.Margin = new Padding(4, 4, 4, 4);
            txtStationSubnetMask.Name = "txtStationSubnetMask";
            txtStationSubnetMask.Size = new Size(220, 23);
            txtStationSubnetMask.TabIndex = 20;
            // 
            // lblStationGatewayIpAddress
            // 
            lblStationGatewayIpAddress.AutoSize = true;
            lblStationGatewayIpAddress.Location = new Point(14, 334);
            lblStationGatewayIpAddress.Margin = new Padding(4, 0, 4, 0);
            lblStationGatewayIpAddress.Name = "lblStationGatewayIpAddress";
            lblStationGatewayIpAddress.TabIndex = 21;
            lblStationGatewayIpAddress.Text = "Station gateway";
            // 
            // txtStationGatewayIpAddress
            // 
            txtStationGatewayIpAddress.Location = new Point(200, 331);
            txtStationGatewayIpAddress.Margin = new Padding(4, 4, 4, 4);
            txtStationGatewayIpAddress.Name = "txtStationGatewayIpAddress";
            txtStationGatewayIpAddress.Size = new Size(220, 23);
            txtStationGatewayIpAddress.TabIndex = 22;
            // 
            // chkResetToDefaults
            // 
            chkResetToDefaults.AutoSize = true;
            chkResetToDefaults.Location = new Point(14, 368);
            chkResetToDefaults.Margin = new Padding(4, 4, 4, 4);
            chkResetToDefaults.Name = "chkResetToDefaults";
            chkResetToDefaults.TabIndex = 23;
            chkResetToDefaults.Text = "Reset to factory defaults";
            chkResetToDefaults.UseVisualStyleBackColor = true;
            // 
            // WirelessConfigDialogWinform
            // 
            AcceptButton = btnOK;
            AutoScaleDimensions = new SizeF(7F, 15F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = btnCancel;
            ClientSize = new Size(434, 449);
            Controls.Add(lblDeviceName);
            Controls.Add(txtDeviceName);
            Controls.Add(lblSecurityType);
            Controls.Add(cmbSecurityType);
            Controls.Add(lblSSID);
            Controls.Add(txtSSID);
            Controls.Add(lblEncryptionKey);
            Controls.Add(txtEncryptionKey);
            Controls.Add(lblDeviceMode);
            Controls.Add(cmbDeviceMode);
            Controls.Add(lblChannel);
            Controls.Add(nudChannel);
            Controls.Add(lblRegion);
            Controls.Add(cmbRegion);
            Controls.Add(lblAccessPointIpAddress);
            Controls.Add(txtAccessPointIpAddress);
            Controls.Add(chkStationEnableDhcp);
            Controls.Add(lblStationIpAddress);
            Controls.Add(txtStationIpAddress);
            Controls.Add(lblStationSubnetMask);
            Controls.Add(txtStationSubnetMask);
            Controls.Add(lblStationGatewayIpAddress);
            Controls.Add(txtStationGatewayIpAddress);
            Controls.Add(chkResetToDefaults);
            Controls.Add(formBottomPanel);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            Margin = new Padding(4, 4, 4, 4);
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "WirelessConfigDialogWinform";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Wireless Configuration";
            formBottomPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)nudChannel).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
