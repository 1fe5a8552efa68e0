/*
 * Gives a task template an optional contract and a collection of links to task-set entity states.
 * Configure makes the contract link cascade on delete and adds a unique index over type and
 * contract.
 */
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System.ComponentModel.DataAnnotations.Schema;

namespace LordaLin.Imms.Data.Entities;

public class ImmsTaskTemplate : TaskTemplate,
    IHasContract,
    IEntityTypeConfiguration<ImmsTaskTemplate>
{
    private Contract contract;
    private ICollection<TaskSetEntityStateTaskTemplateLink> taskSetEntityStateLinks;

    public long? ContractId { get; set; }
    public Contract Contract
    {
        get => contract;
        set => SetProperty(ref contract, value);
    }

    [InverseProperty("TaskTemplate")]
    public ICollection<TaskSetEntityStateTaskTemplateLink> TaskSetEntityStateLinks
    {
        get => taskSetEntityStateLinks;
        set => SetProperty(ref taskSetEntityStateLinks, value);
    }

    public void Configure(EntityTypeBuilder<ImmsTaskTemplate> entity)
    {
        entity.HasOne(p => p.Contract)
            .WithMany()
            .HasForeignKey(p => p.ContractId)
            .OnDelete(DeleteBehavior.Cascade);

        // Allows at most one template per type within a contract, so adding a second template with
        // the same TypeId and ContractId fails when saved.
        entity.HasIndex(p => new
        {
            p.TypeId,
            p.ContractId
        }).IsUnique();
    }
}
