using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

namespace LordaLin.Imms.Data.Entities;

/// <summary>
/// Stores the required work ticket state ids as one text column, joined by '|' as the import
/// handler writes them. Null and empty text read back as an empty list.
/// </summary>
public class RequiredWtStateIdsValueConverter : ValueConverter<ICollection<string>, string>
{
    public RequiredWtStateIdsValueConverter() : base(
        v => v == null ? null : string.Join("|", v),
        v => string.IsNullOrEmpty(v) ? new List<string>() : v.Split('|', StringSplitOptions.None).ToList(),
        null
    )
    { }
}
