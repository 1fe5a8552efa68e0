using System.Collections;
using System.Globalization;

namespace LordaLin.Imms.Client;

internal sealed partial class KeyValueArgs
{
    /// <summary>
    /// Adds a value as text. A null value is left out; a collection adds the key once for each
    /// item (key=1&amp;key=2); booleans are "true"/"false"; numbers use the invariant culture; enums
    /// use their wire names.
    /// </summary>
    public void Add<T>(string key, T value)
    {
        switch (value)
        {
            case null:
                return;
            case string s:
                List.Add(new KeyValuePair<string, string>(key, s));
                return;
            case IEnumerable items:
                foreach (object? item in items)
                    Add(key, item);
                return;
            default:
                List.Add(new KeyValuePair<string, string>(key, Format(value)));
                return;
        }
    }

    private static string Format(object value) => value switch
    {
        bool b => b ? "true" : "false",
        Enum e => EnumMemberConverter.ToWireName(e),
        DateTime d => JsonDtoSerializer.ToEpochMilliseconds(d).ToString(CultureInfo.InvariantCulture),
        DateTimeOffset d => d.ToUnixTimeMilliseconds().ToString(CultureInfo.InvariantCulture),
        IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
        _ => value.ToString() ?? string.Empty,
    };
}
