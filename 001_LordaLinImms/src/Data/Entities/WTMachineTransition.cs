/*
 * Binds the generic transition to WTState and WTStateMachine; Configure adds nothing, leaving
 * mapping to conventions and the base class.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public class WTMachineTransition : MachineTransition<WTState, WTStateMachine>,
    IEntityTypeConfiguration<WTMachineTransition>
{
    public void Configure(EntityTypeBuilder<WTMachineTransition> entity) { }
}
