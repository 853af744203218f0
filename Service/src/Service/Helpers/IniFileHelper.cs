/*
 * Reads and writes INI settings through the Win32 private-profile functions, and picks the key
 * that names a vendor's debug INI. A missing file or key reads as an empty string, 0 or false,
 * depending on the getter.
 */
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;

namespace Service.Helpers
{
    public static class IniFileHelper
    {
        private const string VENDOR_INFORMATION_SECTION = "VendorInformation";
        private const string VENDOR_DEBUG_CONFIG_FILE_KEY = "VendorDebugConfigurationFile";
        private const string DEBUG_INI_KEY = "DebugIni";

        [DllImport( "kernel32", EntryPoint = "WritePrivateProfileString" ) ]
        private static extern void WritePrivateProfileString( string section, string key, string value, string filePath );
        [DllImport( "kernel32", EntryPoint = "GetPrivateProfileString" ) ]
        private static extern void GetPrivateProfileString( string section, string key, string def, StringBuilder retVal, int size, string filePath );

        /// <summary>
        /// The file is opened first only as a check. If it is missing or can't be opened for
        /// read/write, the exception is logged and nothing is written, so WritePrivateProfileString
        /// doesn't create a new file.
        /// </summary>
        public static void SaveSetting( string iniFileName, string section, string key, string value )
        {
            try
            {
                // Check to see if the file is there or if the security is available
                using ( File.Open( iniFileName, FileMode.Open ) ) { }

                WritePrivateProfileString( section, key, value, iniFileName );
            }
            catch ( Exception ex )
            {
                Trace.WriteLine( ex.Message );
            }
        }

        /// <summary>
        /// A value that doesn't parse, such as abc or an empty string, gives 0. The value 42 gives
        /// 42.
        /// </summary>
        public static int GetSettingInt( string iniFileName, string sectionName, string settingName )
        {
            int settingValue = 0;

            int.TryParse( GetSetting( iniFileName, sectionName, settingName ), out settingValue );

            return settingValue;
        }

        /// <summary>
        /// The 255-character buffer holds at most 254 characters of the value, so longer values are
        /// cut. A missing key returns the empty default.
        /// </summary>
        public static string GetSetting( string iniFileName, string sectionName, string settingName )
        {
            StringBuilder SB = new StringBuilder( 255 );

            GetPrivateProfileString( sectionName, settingName, string.Empty, SB, 255, iniFileName );

            return SB.ToString();
        }

        /// <summary>
        /// Only the exact, case-sensitive text TRUE gives true. The values true or 1 give false.
        /// </summary>
        public static bool GetSettingBool( string iniFileName, string sectionName, string settingName )
        {
            StringBuilder SB = new StringBuilder( 255 );

            GetPrivateProfileString( sectionName, settingName, string.Empty, SB, 255, iniFileName );

            return SB.ToString() == "TRUE";
        }

        /// <summary>
        /// Uses the same exclusive read/write open as SaveSetting, so a file that another process
        /// holds open also reports false.
        /// </summary>
        public static bool GetIniFileAccessability( string filePath )
        {
            try
            {
                using ( File.Open( filePath, FileMode.Open ) )
                {
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the text of the vendor-specific key in the VendorInformation section, which
        /// FileHelper.GetDebugINIFilePath then expands or roots. Other vendors get the INI path
        /// passed in.
        /// </summary>
        public static string GetDebugFilePath( string vendorID, string vendorINIFilePath )
        {
            switch ( vendorID )
            {
                case "CIL7R32":
                case "NULN2R32":
                case "NULN3R32":
                    return GetSetting( vendorINIFilePath, VENDOR_INFORMATION_SECTION, DEBUG_INI_KEY );
                case "DLA332":
                case "CIL8R32":
                    return GetSetting( vendorINIFilePath, VENDOR_INFORMATION_SECTION, VENDOR_DEBUG_CONFIG_FILE_KEY );
                default:
                    return vendorINIFilePath;
            }
        }
    }
}
