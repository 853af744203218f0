using System.Runtime.InteropServices;

namespace Pelroria;

/// <summary>
/// Keeps favourites as one comma-separated value under key IpAddresses in section Favorites of an
/// INI-style file, via the Win32 profile functions.
/// </summary>
public class FavoritesManager : IFavoritesManager
{
    private readonly string _favoritesFile;

    public FavoritesManager(string filename)
    {
        if (string.IsNullOrEmpty(filename))
            throw new ArgumentException("filename cannot be null or empty.");

        _favoritesFile = filename;
    }

    /// <summary>
    /// Load favorites from the actual file on disk without using memory resident cache.
    /// </summary>
    public IEnumerable<string> LoadFavorites()
    {
        // Text longer than the 8192-character buffer is cut off. A missing file or key gives an
        // empty list. Entries are not trimmed, so "a, b" yields "a" and " b".
        var sb = new System.Text.StringBuilder(8192);
        GetPrivateProfileString("Favorites", "IpAddresses", string.Empty, sb, sb.Capacity, _favoritesFile);
        return sb.ToString().Trim().Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
    }

    /// <summary>
    /// Save favorites only to the actual file on disk without using memory resident cache.
    /// </summary>
    public bool SaveFavorites(IEnumerable<string> favoriteList)
    {
        if (favoriteList == null)
            throw new ArgumentNullException(nameof(favoriteList));

        // An entry that contains a comma comes back as two entries on the next load.
        var value = string.Join(",", favoriteList);
        return WritePrivateProfileString("Favorites", "IpAddresses", value, _favoritesFile);
    }


    [DllImport("kernel32.dll")]
    private static extern bool WritePrivateProfileString(string lpAppName, string lpKeyName, string lpString,
        string lpFileName);

    [DllImport("kernel32.dll")]
    private static extern uint GetPrivateProfileString(string lpAppName, string lpKeyName, string lpDefault,
        System.Text.StringBuilder lpReturnedString, int nSize, string lpFileName);
}
