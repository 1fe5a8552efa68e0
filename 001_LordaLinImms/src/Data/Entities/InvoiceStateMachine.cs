/*
 * State machine entity for invoices, built on EntityStateMachine with InvoiceState and
 * InvoiceMachineTransition. Contracts lists the contracts whose InvoiceStateMachine points here,
 * paired through InverseProperty, and Configure adds no further mapping.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public class InvoiceStateMachine : EntityStateMachine<InvoiceState, InvoiceMachineTransition>, IEntityTypeConfiguration<InvoiceStateMachine>
{
    private ICollection<Contract> _Contracts;

    [InverseProperty(nameof(Contract.InvoiceStateMachine))]
    public ICollection<Contract> Contracts {
        get { return _Contracts; }
        set { SetProperty(ref _Contracts, value); }
    }

    public void Configure(EntityTypeBuilder<InvoiceStateMachine> entity)
    {
    }
}
