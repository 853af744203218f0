/*
 * Target operating system as a short: Windows is 0, Android 1, iOS 2.
 */
namespace Pelroria.RP1210.Communication;

public enum OSPlatforms : short
{
    Windows,
    Android,
    iOS
}
