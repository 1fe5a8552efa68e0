/*
 * Describes a column that points at another table; only ForeignColumn is not required.
 */
namespace LordaLin.Imms.Data
{
    public sealed class DataForeignKey { public required string Column { get; init; } public required string ForeignTable {get; init; } public string ForeignColumn { get; init; } }
}
