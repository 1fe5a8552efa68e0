/*
 * Immutable record holding a single required Name, set at initialization.
 */
namespace LordaLin.Imms.Models
{
    public sealed record MiscellaneousUsageNameModel
    {
        public required string Name { get; init; }
    }
}
