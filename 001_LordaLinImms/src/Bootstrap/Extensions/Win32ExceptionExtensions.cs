/*
 * Treats a Win32Exception as recoverable when its HResult or native error code equals one fixed
 * code, or its message contains a fixed text about an altered message or signature, ignoring case;
 * a null exception yields false.
 */
using System.ComponentModel;

namespace LordaLin.Imms.Bootstrap.Extensions;

public static class Win32ExceptionExtensions
{
    public static bool IsRecoverable(this Win32Exception ex)
    {
        return
            ex?.HResult == unchecked((int)0x8009030F) ||
            ex?.NativeErrorCode == unchecked((int)0x8009030F) ||
            (ex?.Message.Contains("The message or signature supplied for verification has been altered", StringComparison.OrdinalIgnoreCase) ?? false);
    }
}
