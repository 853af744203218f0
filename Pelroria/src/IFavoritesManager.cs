namespace Pelroria;

/// <summary>
/// Keeps the IP addresses of favourite Wi-Fi adapters, which the search asks directly.
/// </summary>
public interface IFavoritesManager
{
    IEnumerable<string> LoadFavorites();

    bool SaveFavorites(IEnumerable<string> favoriteList);
}
