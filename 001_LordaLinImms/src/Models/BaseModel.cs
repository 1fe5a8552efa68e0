/*
 * An init-only base for summary models, carrying identity, state and priority colours, category,
 * LOTO and past-due flags, and device names.
 */
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Models;

public abstract class BaseModel
{
    public long Id { get; init; }

    public string Name { get; init; }

    public string NumberString { get; init; }

    public string StateName { get; init; }

    public int StateArgbColor { get; init; }

    public int PriorityArgbColor { get; init; }

    public MaintenanceCategoryType? CategoryType { get; init; }

    public bool IsLotoCase { get; init; }

    public bool IsLotoLocked { get; init; }

    public CaseCategoryIconKind CategoryIconKind { get; init; }

    public bool IsPastDue { get; init; }

    /// <summary>
    /// Defaults to an empty list, so an unset value is never null.
    /// </summary>
    public List<string> Devices { get; init; } = [];
}
