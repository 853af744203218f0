/*
 * Reads and writes the driver's debug file and level as two keys of the vendor's debug INI.
 * LoadLogSettings must run first: it picks the INI path, reads both values and sets CanSave from
 * whether the file path is valid. SaveLogSettings then writes back to that same path. After
 * DebugFile is edited, CanSave changes only when it is set from outside.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Pelroria.RP1210.Communication;
using Service.Helpers;
using Service.Logging;
using Service.Properties;

namespace Shared.Logging
{
    /// <summary>
    /// The debug log file and level of the selected vendor's driver, kept as DebugFile and
    /// DebugLevel under [VendorInformation] of the INI that FileHelper.GetDebugINIFilePath names.
    /// </summary>
    public class LogSettingsViewModel : INotifyPropertyChanged
    {
        private const string SECTION = "VendorInformation";
        private const string DEBUG_FILE_KEY = "DebugFile";
        private const string DEBUG_LEVEL_KEY = "DebugLevel";

        private string _iniFilePath = string.Empty;
        private string _debugFile = string.Empty;
        private DebugLevel _debugLevel;
        private bool _canSave;

        public string DebugFile
        {
            get => _debugFile;
            set
            {
                _debugFile = value;
                OnPropertyChanged();
            }
        }

        public DebugLevel DebugLevel
        {
            get => _debugLevel;
            set
            {
                _debugLevel = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Every DebugLevel member in order of value, None through ReceivedMessages, for a pick
        /// list.
        /// </summary>
        public IEnumerable<DebugLevel> DebugLevels { get; } = Enum.GetValues(typeof(DebugLevel)).Cast<DebugLevel>().ToList();

        public bool IsValid => FileHelper.IsFilePathValid(DebugFile);

        public bool CanSave
        {
            get => _canSave;
            set
            {
                _canSave = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(ErrorMessage));
            }
        }

        /// <summary>
        /// Derived from CanSave, which is why the CanSave setter also notifies ErrorMessage.
        /// </summary>
        public string ErrorMessage => CanSave ? string.Empty : Resources.LogFileInvalid;

        public void LoadLogSettings(string? vendorId)
        {
            // A null vendor gives an empty path, and both values then take defaults without
            // reading any INI.
            _iniFilePath = vendorId == null ? string.Empty : FileHelper.GetDebugINIFilePath(vendorId);
            DebugFile = _iniFilePath == string.Empty ? string.Empty : IniFileHelper.GetSetting(_iniFilePath, SECTION, DEBUG_FILE_KEY);
            // The stored integer is cast directly: 3 becomes SentMessages, and a number outside 0
            // to 4 gives an unnamed DebugLevel value.
            DebugLevel = _iniFilePath == string.Empty ? DebugLevel.None : (DebugLevel)IniFileHelper.GetSettingInt(_iniFilePath, SECTION, DEBUG_LEVEL_KEY);
            CanSave = IsValid;
        }

        /// <summary>
        /// Writes the file and level back; a log folder that does not exist throws
        /// RP1210CommunicationSystemException with RP1210DirectoryNotFound.
        /// </summary>
        public void SaveLogSettings()
        {
            // Environment variables are expanded only for this folder check; the unexpanded text
            // is what gets written. A bare file name has no folder and passes the check.
            string? directory = Path.GetDirectoryName(Environment.ExpandEnvironmentVariables(DebugFile));
            if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
            {
                throw new RP1210CommunicationSystemException(RP1210CommunicationSystemException.SystemErrors.RP1210DirectoryNotFound);
            }

            IniFileHelper.SaveSetting(_iniFilePath, SECTION, DEBUG_FILE_KEY, DebugFile);
            // Stored as its integer, matching the integer read in LoadLogSettings.
            IniFileHelper.SaveSetting(_iniFilePath, SECTION, DEBUG_LEVEL_KEY, ((int)DebugLevel).ToString());
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        private void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
