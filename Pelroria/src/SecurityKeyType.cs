namespace Pelroria;

/// <summary>
/// The form of the Wi-Fi encryption key.
/// </summary>
public enum SecurityKeyType : byte
{
    Passphrase = 0
}
