/*
 * Declares time zone offset lookup as an int or a string, and async display of an offset model.
 */
using LordaLin.Imms.Models;

namespace LordaLin.Imms.Utilities;

public interface ITimeZoneOffsetProvider
{
    int GetOffset(string timeZoneId);
    string GetOffsetString(string timeZoneId);
    Task ShowTimeZoneOffsetAsync(TimeZoneOffsetDisplayModel model, CancellationToken ct = default);
}
