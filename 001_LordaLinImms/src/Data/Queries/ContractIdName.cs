/*
 * Pairs a numeric contract id with its name as an immutable value.
 */
namespace LordaLin.Imms.Data.Queries;

public readonly record struct ContractIdName(long Id, string Name);
