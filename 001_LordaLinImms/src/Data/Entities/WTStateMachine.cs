/*
 * Binds the generic state machine to WTState and WTMachineTransition; Configure adds nothing,
 * leaving mapping to conventions and the base class.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public class WTStateMachine : EntityStateMachine<WTState, WTMachineTransition>,
    IEntityTypeConfiguration<WTStateMachine>
{
    public void Configure(EntityTypeBuilder<WTStateMachine> entity) { }
}
