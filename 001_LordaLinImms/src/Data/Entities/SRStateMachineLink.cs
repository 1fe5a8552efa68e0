/*
 * Attaches an SR state machine to an SR category, optionally scoped to a contract, as an EF Core
 * entity. Configure runs the shared link setup and then sets each of the three foreign keys to
 * cascade deletes, and a unique index limits links to one per category and contract pair.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public class SRStateMachineLink : CategoryStateMachineLink<SRStateMachine, SRCategory>, IHasContract
    , IEntityTypeConfiguration<SRStateMachineLink>
{
    #region property: ContractId

    #region property definition: ContractId

    public long? ContractId { get; set; }

    #endregion

    #endregion
    #region property: Contract

    #region member data: Contract

    private Contract contract;

    #endregion

    #region property definition: Contract

    public Contract Contract
    {
        get => this.contract;
        set => this.SetProperty(ref this.contract, value);
    }

    #endregion

    #endregion
    #region method: Configure

    #region method definition: Configure

    public new void Configure(EntityTypeBuilder<SRStateMachineLink> entity)
    {
        this.Configure<SRStateMachineLink>(entity);
        entity.HasOne(p => p.Category).WithMany(p => p.SrMachines).HasForeignKey(p => p.CategoryId).OnDelete(DeleteBehavior.Cascade);
        entity.HasOne(p => p.Contract).WithMany().HasForeignKey(p => p.ContractId).OnDelete(DeleteBehavior.Cascade);
        entity.HasOne(p => p.Machine).WithMany().HasForeignKey(p => p.MachineId).OnDelete(DeleteBehavior.Cascade);
        // Because the pair is unique, a category can have at most one machine per contract, and
        // saving a second link for the same category and contract fails.
        entity.HasIndex(p => new { p.CategoryId, p.ContractId }).IsUnique();
    }
    #endregion

    #endregion


}
