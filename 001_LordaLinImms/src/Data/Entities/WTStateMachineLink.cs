/*
 * Assigns a WT state machine to an SRCategory, optionally scoped to a Contract. Configure wires
 * three foreign keys, each cascading on delete, so removing the category, contract or machine
 * removes the link.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public class WTStateMachineLink : CategoryStateMachineLink<WTStateMachine, SRCategory>,
    IHasContract,
    IEntityTypeConfiguration<WTStateMachineLink>
{
    private Contract? contract;

    public long? ContractId { get; set; }
    public Contract? Contract
    {
        get => contract;
        set => SetProperty(ref contract, value);
    }

    public void Configure(EntityTypeBuilder<WTStateMachineLink> entity)
    {
        // Base mapping runs first; the relations below then define the category, contract and
        // machine keys.
        base.Configure(entity);

        entity.HasOne(p => p.Category)
                .WithMany(p => p.WtMachines)
                .HasForeignKey(p => p.CategoryId)
            .OnDelete(DeleteBehavior.Cascade);
        // WithMany() has no argument because Contract keeps no collection of these links.
        entity.HasOne(p => p.Contract)
                .WithMany()
                .HasForeignKey(p => p.ContractId)
            .OnDelete(DeleteBehavior.Cascade);
        entity.HasOne(p => p.Machine)
                .WithMany()
                .HasForeignKey(p => p.MachineId)
            .OnDelete(DeleteBehavior.Cascade);
        // Allows one link per pair of CategoryId and ContractId, so a category gets at most one
        // machine for each contract.
        entity.HasIndex(p => new { p.CategoryId, p.ContractId }).IsUnique();
    }
}
