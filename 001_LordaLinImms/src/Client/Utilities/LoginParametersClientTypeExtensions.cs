/*
 * Reports the client type for the running platform by testing Apple, then Android, then Windows,
 * and returns null when none matches.
 */
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Client.Utilities;

public static class LoginParametersClientTypeExtensions
{
    public static LoginParametersClientType? GetClientType()
    {
        if (AppDeviceIdiom.IsApple)
        {
            return LoginParametersClientType.Ios;
        }

        if (AppDeviceIdiom.IsAndroid)
        {
            return LoginParametersClientType.Android;
        }

        return AppDeviceIdiom.IsWindows ? LoginParametersClientType.Windows : null;
    }
}
