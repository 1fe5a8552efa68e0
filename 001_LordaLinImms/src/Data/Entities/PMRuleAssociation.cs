/*
 * Abstract base that carries a nullable RuleId and Rule link for rows attached to a PMRule.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public abstract class PMRuleAssociation : EntityWithId
{
    private PMRule? _rule;

    public long? RuleId { get; set; }
    public PMRule? Rule { get => _rule; set => SetProperty(ref _rule, value); }

    /// <summary>
    /// Generic over the derived type so each subclass can pass its own builder. It adds no mapping,
    /// so a subclass has to map the Rule relationship to its own collection.
    /// </summary>
    protected new void Configure<T>(EntityTypeBuilder<T> entity) where T : PMRuleAssociation
    {
        base.Configure(entity);
    }
}
