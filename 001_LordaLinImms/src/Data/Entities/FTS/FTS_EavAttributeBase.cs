/*
 * Abstract base that adds one nullable string Value to the shared search-row fields.
 */
namespace LordaLin.Imms.Data.Entities.FTS;

public abstract class FTS_EavAttributeBase : FTS_EntityBase
{
    public string? Value { get; set; }
}
