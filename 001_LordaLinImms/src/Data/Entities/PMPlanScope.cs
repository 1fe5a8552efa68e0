/*
 * Abstract base for the plan join rows that holds only the nullable PlanId and Plan link. Each
 * subclass maps that link itself to its own collection on PMPlan.
 */
using System.ComponentModel.DataAnnotations.Schema;
using LordaLin.Imms.Client;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public abstract class PMPlanScope : EntityWithId
{
    private PMPlan? _plan;

    public long? PlanId { get; set; }
    public PMPlan? Plan { get => _plan; set => SetProperty(ref _plan, value); }
}
