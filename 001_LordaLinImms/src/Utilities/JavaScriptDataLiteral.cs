using Newtonsoft.Json;

namespace LordaLin.Imms.Utilities;

/// <summary>Serializes CLR values for embedding as a single line in a classic <c>&lt;script&gt;</c> assignment.</summary>
public static class JavaScriptDataLiteral
{
    private static readonly JsonSerializerSettings Settings = new()
    {
        StringEscapeHandling = StringEscapeHandling.EscapeHtml,
    };

    /// <summary>Serializes a CLR value as JSON for embedding in a classic script assignment.</summary>
    public static string FromValue(object value)
    {
        // The output is a JSON literal that can stand directly on the right of a JavaScript
        // assignment.
        return JsonConvert.SerializeObject(value, Settings);
    }
}
