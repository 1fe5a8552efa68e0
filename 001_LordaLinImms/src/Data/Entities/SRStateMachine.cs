/*
 * Binds the generic state machine base to SRState and SRMachineTransition as its own EF Core
 * entity; its Configure adds no settings.
 */
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public class SRStateMachine : EntityStateMachine<SRState, SRMachineTransition>
        , IEntityTypeConfiguration<SRStateMachine>
{
    #region method: Configure

    #region method definition: Configure

    public void Configure(EntityTypeBuilder<SRStateMachine> entity)
    {
    }
    #endregion

    #endregion
}
