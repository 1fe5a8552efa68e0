/*
 * Saves a service budget's id, sync id, name and start and end dates in snapshot form. Its
 * category and location lists are copied through their own auto-save types. ToServiceBudget
 * reverses this and rebuilds each list entry with that entry's own conversion method.
 */
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Models;

public class CaseCreateServiceBudgetAutoSave
{
    public long Id { get; set; }

    public long? SyncId { get; set; }

    public string? Name { get; set; }

    public DateTime? Start { get; set; }

    public DateTime? End { get; set; }

    public CaseCreateServiceBudgetCategoryAutoSave[]? Categories { get; set; }

    public CaseCreateServiceBudgetLocationAutoSave[]? Locations { get; set; }

    private CaseCreateServiceBudgetAutoSave()
    {
    }

    public CaseCreateServiceBudgetAutoSave(ServiceBudget budget)
    {
        ArgumentNullException.ThrowIfNull(budget);

        Id = budget.Id;
        SyncId = budget.SyncId;
        Name = budget.Name;
        Start = budget.Start;
        End = budget.End;
        // A null Categories or Locations list on the budget stays null here instead of becoming
        // empty, and the conversion back keeps that null.
        Categories = budget.Categories?
            .Select(it => new CaseCreateServiceBudgetCategoryAutoSave(it))
            .ToArray();

        Locations = budget.Locations?
            .Select(it => new CaseCreateServiceBudgetLocationAutoSave(it))
            .ToArray();
    }

    /// <summary>
    /// Each element is converted in order, so the rebuilt lists match the saved ones in length and
    /// order.
    /// </summary>
    public ServiceBudget ToServiceBudget()
    {
        return new ServiceBudget
        {
            Id = Id,
            SyncId = SyncId,
            Name = Name,
            Start = Start,
            End = End,
            Categories = Categories?.Select(it => it.ToServiceBudgetCategory()).ToArray(),
            Locations = Locations?.Select(it => it.ToServiceBudgetLocation()).ToArray()
        };
    }
}
