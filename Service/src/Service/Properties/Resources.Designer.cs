namespace Service.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal Resources() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Service.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string AdapterInfoFormat {
            get {
                return ResourceManager.GetString("AdapterInfoFormat", resourceCulture);
            }
        }
        
        public static string AdapterNotConfiguredForBT {
            get {
                return ResourceManager.GetString("AdapterNotConfiguredForBT", resourceCulture);
            }
        }
        
        public static string AdapterNotPaired {
            get {
                return ResourceManager.GetString("AdapterNotPaired", resourceCulture);
            }
        }
        
        public static string AdapterTool {
            get {
                return ResourceManager.GetString("AdapterTool", resourceCulture);
            }
        }
        
        public static string AdapterToolAlreadyRunning {
            get {
                return ResourceManager.GetString("AdapterToolAlreadyRunning", resourceCulture);
            }
        }
        
        public static string BluetoothPairing {
            get {
                return ResourceManager.GetString("BluetoothPairing", resourceCulture);
            }
        }
        
        public static string BluetoothPairingDialogText {
            get {
                return ResourceManager.GetString("BluetoothPairingDialogText", resourceCulture);
            }
        }
        
        public static string BluetoothPairingSuccess {
            get {
                return ResourceManager.GetString("BluetoothPairingSuccess", resourceCulture);
            }
        }
        
        public static string Close {
            get {
                return ResourceManager.GetString("Close", resourceCulture);
            }
        }
        
        public static string ComponentInfoDefault {
            get {
                return ResourceManager.GetString("ComponentInfoDefault", resourceCulture);
            }
        }
        
        public static string ComponentInfoFormat {
            get {
                return ResourceManager.GetString("ComponentInfoFormat", resourceCulture);
            }
        }
        
        public static string Connect {
            get {
                return ResourceManager.GetString("Connect", resourceCulture);
            }
        }
        
        public static string ConnectionFailed {
            get {
                return ResourceManager.GetString("ConnectionFailed", resourceCulture);
            }
        }
        
        public static string ConnectionFailedRp1210 {
            get {
                return ResourceManager.GetString("ConnectionFailedRp1210", resourceCulture);
            }
        }
        
        public static string DirectoryErrorMessage {
            get {
                return ResourceManager.GetString("DirectoryErrorMessage", resourceCulture);
            }
        }
        
        public static string Disconnect {
            get {
                return ResourceManager.GetString("Disconnect", resourceCulture);
            }
        }
        
        public static string Error {
            get {
                return ResourceManager.GetString("Error", resourceCulture);
            }
        }
        
        public static string ErrorConnecting {
            get {
                return ResourceManager.GetString("ErrorConnecting", resourceCulture);
            }
        }
        
        public static string FailedToConnectToDevice {
            get {
                return ResourceManager.GetString("FailedToConnectToDevice", resourceCulture);
            }
        }
        
        public static string FailedToDetectWireless {
            get {
                return ResourceManager.GetString("FailedToDetectWireless", resourceCulture);
            }
        }
        
        public static string FailedToDisableBT {
            get {
                return ResourceManager.GetString("FailedToDisableBT", resourceCulture);
            }
        }
        
        public static string FailedToEnableBT {
            get {
                return ResourceManager.GetString("FailedToEnableBT", resourceCulture);
            }
        }
        
        public static string FailedToPair {
            get {
                return ResourceManager.GetString("FailedToPair", resourceCulture);
            }
        }
        
        public static string FailedToReadConfig {
            get {
                return ResourceManager.GetString("FailedToReadConfig", resourceCulture);
            }
        }
        
        public static string FailedToResetWirelessSettings {
            get {
                return ResourceManager.GetString("FailedToResetWirelessSettings", resourceCulture);
            }
        }
        
        public static string FailedToWriteConfig {
            get {
                return ResourceManager.GetString("FailedToWriteConfig", resourceCulture);
            }
        }
        
        public static string FileAlreadyExistsDialog {
            get {
                return ResourceManager.GetString("FileAlreadyExistsDialog", resourceCulture);
            }
        }
        
        public static string InitiatePairing {
            get {
                return ResourceManager.GetString("InitiatePairing", resourceCulture);
            }
        }
        
        public static string LogFileInvalid {
            get {
                return ResourceManager.GetString("LogFileInvalid", resourceCulture);
            }
        }
        
        public static string NoWifiModule {
            get {
                return ResourceManager.GetString("NoWifiModule", resourceCulture);
            }
        }
        
        public static string Pair {
            get {
                return ResourceManager.GetString("Pair", resourceCulture);
            }
        }
        
        public static string PairInstructionsDeviceFound {
            get {
                return ResourceManager.GetString("PairInstructionsDeviceFound", resourceCulture);
            }
        }
        
        public static string PairInstructionsPairing {
            get {
                return ResourceManager.GetString("PairInstructionsPairing", resourceCulture);
            }
        }
        
        public static string PairingWindowsPrompt {
            get {
                return ResourceManager.GetString("PairingWindowsPrompt", resourceCulture);
            }
        }
        
        public static string ProblemDetectedBT {
            get {
                return ResourceManager.GetString("ProblemDetectedBT", resourceCulture);
            }
        }
        
        public static string ProblemDetectedWireless {
            get {
                return ResourceManager.GetString("ProblemDetectedWireless", resourceCulture);
            }
        }
        
        public static string ProtocolChannel {
            get {
                return ResourceManager.GetString("ProtocolChannel", resourceCulture);
            }
        }
        
        public static string RP1210IoctlSetConfigFailed {
            get {
                return ResourceManager.GetString("RP1210IoctlSetConfigFailed", resourceCulture);
            }
        }
        
        public static string SettingsSaved {
            get {
                return ResourceManager.GetString("SettingsSaved", resourceCulture);
            }
        }
        
        public static string SettingsSavedCaption {
            get {
                return ResourceManager.GetString("SettingsSavedCaption", resourceCulture);
            }
        }
        
        public static string SettingsSavedFactoryDefaults {
            get {
                return ResourceManager.GetString("SettingsSavedFactoryDefaults", resourceCulture);
            }
        }
        
        public static string SettingsSavedWifiAccess {
            get {
                return ResourceManager.GetString("SettingsSavedWifiAccess", resourceCulture);
            }
        }
        
        public static string SettingsSavedWifiStation {
            get {
                return ResourceManager.GetString("SettingsSavedWifiStation", resourceCulture);
            }
        }
        
        public static string StatsConnectionSpeed {
            get {
                return ResourceManager.GetString("StatsConnectionSpeed", resourceCulture);
            }
        }
        
        public static string StatsMessagesReceived {
            get {
                return ResourceManager.GetString("StatsMessagesReceived", resourceCulture);
            }
        }
        
        public static string StatsMessagesTransmitted {
            get {
                return ResourceManager.GetString("StatsMessagesTransmitted", resourceCulture);
            }
        }
        
        public static string StatsNoDataEvents {
            get {
                return ResourceManager.GetString("StatsNoDataEvents", resourceCulture);
            }
        }
        
        public static string StatsParameter {
            get {
                return ResourceManager.GetString("StatsParameter", resourceCulture);
            }
        }
        
        public static string StatsProtocol {
            get {
                return ResourceManager.GetString("StatsProtocol", resourceCulture);
            }
        }
        
        public static string Success {
            get {
                return ResourceManager.GetString("Success", resourceCulture);
            }
        }
        
        public static string TraceFileInvalid {
            get {
                return ResourceManager.GetString("TraceFileInvalid", resourceCulture);
            }
        }
        
        public static string TraceNotConnected {
            get {
                return ResourceManager.GetString("TraceNotConnected", resourceCulture);
            }
        }
        
        public static string UseINLINE7Explorer {
            get {
                return ResourceManager.GetString("UseINLINE7Explorer", resourceCulture);
            }
        }
        
        public static string UseVendorTool {
            get {
                return ResourceManager.GetString("UseVendorTool", resourceCulture);
            }
        }
        
        public static string Warning {
            get {
                return ResourceManager.GetString("Warning", resourceCulture);
            }
        }
    }
}
