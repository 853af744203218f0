/*
 * Resolves where vendor debug files and the favorites file live, and checks or prepares paths.
 * GetDebugINIFilePath relies on IniFileHelper.GetDebugFilePath reading a value from the vendor's
 * own INI. The other methods are independent checks on drives, path syntax and directories.
 */
namespace Service.Helpers
{
    public static class FileHelper
    {
        // Favorites file location path data
        private const string FAVORITES_FILE_PARTIAL_PATH = @"Pelroria\DLA332\Favorites.ini";

        /// <summary>
        /// The vendor INI is &lt;Windows folder&gt;\&lt;vendorID&gt;.ini. For DLA332 and CIL8R32,
        /// environment variables in the value read from it are expanded. For CIL7R32, NULN2R32 and
        /// NULN3R32, the value is joined under the common application data folder. Any other vendor
        /// gets the vendor INI path itself, which GetDebugFilePath returns unchanged.
        /// </summary>
        public static string GetDebugINIFilePath(string vendorID)
        {
            // Vendors store the current vendor ini file in a variety of folders.  The one way to determine
            // this right now is to walk through each vendor's ini file to find the location of the debug ini.
            string vendorINIFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows),
                $"{vendorID}.ini");
            string debugINIFilePath = IniFileHelper.GetDebugFilePath(vendorID, vendorINIFilePath);

            if (vendorID == "DLA332" || vendorID == "CIL8R32")
            {
                return Environment.ExpandEnvironmentVariables(debugINIFilePath);
            }

            // Path.Combine returns an already rooted value as it is, so only a relative value ends
            // up under the common application data folder.
            if (vendorID == "CIL7R32" || vendorID == "NULN2R32" || vendorID == "NULN3R32")
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                    debugINIFilePath);
            }

            return debugINIFilePath;
        }

        public static string GetFavoritesFilePath()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                FAVORITES_FILE_PARTIAL_PATH);
        }

        /// <summary>
        /// DriveInfo.Name includes the trailing separator, as in C:\, so passing C: alone returns
        /// false. Case is ignored.
        /// </summary>
        public static bool DriveExists(string driveLetter)
        {
            foreach (DriveInfo drive in DriveInfo.GetDrives())
            {
                if (drive.Name.Equals(driveLetter, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns true only for a non-empty path whose root contains a backslash, whose full path
        /// after the root has no invalid file-name characters other than backslash, and which does
        /// not end in a slash. For example, C:\data\a.ini passes, while data\a.ini (empty root),
        /// C:a.ini (root without backslash) and C:\data\ fail.
        /// </summary>
        public static bool IsFilePathValid(string path)
        {
            if (path is not null && path != string.Empty)
            {
                FileInfo fileInfo = new(Environment.ExpandEnvironmentVariables(path));
                string? pathRoot = Path.GetPathRoot(path);
                if (pathRoot is not null && !pathRoot.Equals(string.Empty))
                {
                    if (pathRoot.Contains('\\'))
                    {
                        var filePath = fileInfo.FullName?.Substring(pathRoot.Length);
                        if (filePath is not null)
                        {
                            if (!Path.GetInvalidFileNameChars().Where(x => x != '\\' && filePath.Contains(x)).ToList()
                                .Any())
                            {
                                if (!path.EndsWith("\\") && !path.EndsWith("/"))
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Environment variables are expanded first. Directory.CreateDirectory also creates any
        /// missing parent folders.
        /// </summary>
        public static void CreateFileDirectory(string path)
        {
            // Create the directory if it does not exist
            var directory = new FileInfo(Environment.ExpandEnvironmentVariables(path)).DirectoryName;
            if (directory != null && !Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }
        }
    }
}
