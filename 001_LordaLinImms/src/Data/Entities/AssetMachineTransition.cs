/*
 * Maps asset state-machine transitions as an EF Core entity. Configure adds no settings of its
 * own.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities
{
public class AssetMachineTransition : MachineTransition<AssetState, AssetStateMachine> , IEntityTypeConfiguration<AssetMachineTransition>
{
    public void Configure( EntityTypeBuilder<AssetMachineTransition> entity )
    {
    }
}
}
