/*
 * Transition entity for the invoice state machine, parameterised on InvoiceState and
 * InvoiceStateMachine; its Configure body is empty.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public class InvoiceMachineTransition : MachineTransition<InvoiceState, InvoiceStateMachine>
    , IEntityTypeConfiguration<InvoiceMachineTransition>
{
    public void Configure(EntityTypeBuilder<InvoiceMachineTransition> entity)
    {
    }
}
