/*
 * Carries three nullable ids, each settable only during object initialization.
 */
namespace LordaLin.Imms.Utilities;

public sealed class NteValidationExclusion
{
    public NteValidationExclusion()
    {
    }

    public long? BillableLaborId { get; init; }
    public long? MaterialUsageId { get; init; }
    public long? MiscellaneousUsageId { get; init; }
}
