/*
 * Maps an exception through the settable Implementation delegate; when the delegate is null or
 * returns null, the input itself is returned.
 */
namespace LordaLin.Imms.Utilities;

public static class ExceptionTranslator
{
    public static Exception TranslateException(this Exception e)
    {
        return Implementation?.Invoke(e) ?? e;
    }

    public static Func<Exception, Exception> Implementation { get; set; } = e => e;
}
