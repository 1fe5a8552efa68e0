/*
 * Holds one named column's value within a row; the value may be null.
 */
namespace LordaLin.Imms.Data
{
    public sealed class DataCell { public required string Column { get; init; } public object? Value { get; set; } }
}
