/*
 * Models an invoice row: its number, revision, dates, money totals, and links to the SR, the
 * current state, users and the latest update records. Properties go through the inherited
 * SetProperty, while the *Id auto-properties carry the raw foreign keys that Configure binds to
 * each navigation. Configure stores the integration result as text and maps each Price as an owned
 * value. It also sets what happens to the invoice when a linked row is deleted, and makes Number
 * unique.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using LordaLin.Imms.Client;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public class Invoice : EntityWithId, INumbered, IDescribed, IHasLastModified, IEntityTypeConfiguration<Invoice>
{
    private DateTime? _Created;
    
    private User _CreatedBy;
    private string _Description;
    private Price _Discount;
    private Price _GrandTotal;
    private InvoiceIntegrationResult? _IntegrationResult;
    private ICollection<InvoiceItem> _Items;
    private DateTime? _LastModified;
    private InvoiceStateUpdateRecord _LastStateUpdate;
    private InvoiceUpdate _LastUpdate;
    private string _Number;
    private DateTime? _Posted;
    private int _Revision;
    
    private SR _Sr;
    private InvoiceState _State;
    private Price _Tax;
    private decimal? _TaxRate;
    private Price _Total;
    private decimal? _TotalBillableHours;
    private Price _TotalBillableLabor;
    private Price _TotalMaterialUsage;
    private Price _TotalMiscellaneousUsage;
    private DateTime? _Updated;
    private User _UpdatedBy;

    public DateTime? Created
    {
        get { return _Created; }
        set { SetProperty(ref _Created, value); }
    }

    /// <summary>
    /// Raw key behind CreatedBy. Setting either this or the navigation stores the link, and the key
    /// becomes null when that user is deleted.
    /// </summary>
    public long? CreatedById { get; set; }

    public User CreatedBy
    {
        get { return _CreatedBy; }
        set { SetProperty(ref _CreatedBy, value); }
    }

    /// <summary>
    /// Caps both the column size and data-annotation validation at 32000 characters.
    /// </summary>
    [MaxLength(32000)]
    public string Description
    {
        get { return _Description; }
        set { SetProperty(ref _Description, value); }
    }

    public Price Discount
    {
        get { return _Discount; }
        set { SetProperty(ref _Discount, value); }
    }
    
    public Price GrandTotal
    {
        get { return _GrandTotal; }
        set { SetProperty(ref _GrandTotal, value); }
    }
    
    public InvoiceIntegrationResult? IntegrationResult
    {
        get { return _IntegrationResult; }
        set { SetProperty(ref _IntegrationResult, value); }
    }

    /// <summary>
    /// Paired with InvoiceItem.Invoice; InvoiceItem's Configure deletes every item when its invoice
    /// is deleted.
    /// </summary>
    [InverseProperty(nameof(InvoiceItem.Invoice))]
    public ICollection<InvoiceItem> Items
    {
        get { return _Items; }
        set { SetProperty(ref _Items, value); }
    }

    public DateTime? LastModified
    {
        get { return _LastModified; }
        set { SetProperty(ref _LastModified, value); }
    }

    /// <summary>
    /// Key of the most recent state-change record. That record also points back to this invoice
    /// through its own InvoiceId, so the two rows reference each other.
    /// </summary>
    public long? LastStateUpdateId { get; set; }

    public InvoiceStateUpdateRecord LastStateUpdate
    {
        get { return _LastStateUpdate; }
        set { SetProperty(ref _LastStateUpdate, value); }
    }

    public long? LastUpdateId { get; set; }

    public InvoiceUpdate LastUpdate
    {
        get { return _LastUpdate; }
        set { SetProperty(ref _LastUpdate, value); }
    }

    public string Number
    {
        get { return _Number; }
        set { SetProperty(ref _Number, value); }
    }

    public DateTime? Posted
    {
        get { return _Posted; }
        set { SetProperty(ref _Posted, value); }
    }

    public int Revision
    {
        get { return _Revision; }
        set { SetProperty(ref _Revision, value); }
    }

    public long? SrId { get; set; }

    public SR Sr
    {
        get { return _Sr; }
        set { SetProperty(ref _Sr, value); }
    }



    public long? StateId { get; set; }

    public InvoiceState State
    {
        get { return _State; }
        set { SetProperty(ref _State, value); }
    }

    public Price Tax
    {
        get { return _Tax; }
        set { SetProperty(ref _Tax, value); }
    }

    public decimal? TaxRate
    {
        get { return _TaxRate; }
        set { SetProperty(ref _TaxRate, value); }
    }

    public Price Total
    {
        get { return _Total; }
        set { SetProperty(ref _Total, value); }
    }

    public decimal? TotalBillableHours
    {
        get { return _TotalBillableHours; }
        set { SetProperty(ref _TotalBillableHours, value); }
    }

    public Price TotalBillableLabor
    {
        get { return _TotalBillableLabor; }
        set { SetProperty(ref _TotalBillableLabor, value); }
    }

    public Price TotalMaterialUsage
    {
        get { return _TotalMaterialUsage; }
        set { SetProperty(ref _TotalMaterialUsage, value); }
    }

    public Price TotalMiscellaneousUsage
    {
        get { return _TotalMiscellaneousUsage; }
        set { SetProperty(ref _TotalMiscellaneousUsage, value); }
    }

    public DateTime? Updated
    {
        get { return _Updated; }
        set { SetProperty(ref _Updated, value); }
    }

    public long? UpdatedById {
        get;
        set;
    }

    public User UpdatedBy {
        get { return _UpdatedBy; }
        set { SetProperty(ref _UpdatedBy, value); }
    }

    public void Configure(EntityTypeBuilder<Invoice> entity)
    {
        base.Configure(entity);

        // Saves the enum by member name. Reordering members is harmless, but renaming one leaves
        // older rows holding a name that no longer parses.
        entity.Property(p => p.IntegrationResult)
            .HasConversion<string>();
        // Each of the seven Price values is owned, so it has no key of its own and lives and dies
        // with the invoice. Price.Configure shapes every one of them the same way.
        Price.Configure(entity.OwnsOne(p => p.Discount));
        Price.Configure(entity.OwnsOne(p => p.GrandTotal));
        Price.Configure(entity.OwnsOne(p => p.Tax));
        Price.Configure(entity.OwnsOne(p => p.Total));
        Price.Configure(entity.OwnsOne(p => p.TotalBillableLabor));
        Price.Configure(entity.OwnsOne(p => p.TotalMaterialUsage));
        Price.Configure(entity.OwnsOne(p => p.TotalMiscellaneousUsage));
        
        // Deleting a user nulls CreatedById instead of removing invoices; UpdatedBy below works
        // the same way.
        entity.HasOne(p => p.CreatedBy)
            .WithMany()
            .HasForeignKey(p => p.CreatedById)
            .OnDelete(DeleteBehavior.SetNull);
        
        // One-to-one with no inverse navigation. The key sits on Invoice, so deleting the
        // referenced record only clears LastStateUpdateId.
        entity.HasOne(p => p.LastStateUpdate)
            .WithOne()
            .HasForeignKey<Invoice>(p => p.LastStateUpdateId)
            .IsRequired(false)
            .OnDelete(DeleteBehavior.SetNull);

        // Same shape as LastStateUpdate, for the latest general update.
        entity.HasOne(p => p.LastUpdate)
            .WithOne()
            .HasForeignKey<Invoice>(p => p.LastUpdateId)
            .IsRequired(false)
            .OnDelete(DeleteBehavior.SetNull);
        
        // The key sits on Invoice, and a one-to-one gives SrId a unique index, so two invoices
        // cannot reference one SR. Deleting that SR deletes the invoice.
        entity.HasOne(p => p.Sr)
            .WithOne()
            .HasForeignKey<Invoice>(p => p.SrId)
            .IsRequired(false)
            .OnDelete(DeleteBehavior.Cascade);

        // Many invoices share a state row; deleting that row cascades to every invoice in it.
        entity.HasOne(p => p.State)
            .WithMany()
            .HasForeignKey(p => p.StateId)
            .OnDelete(DeleteBehavior.Cascade);

        entity.HasOne(p => p.UpdatedBy)
            .WithMany()
            .HasForeignKey(p => p.UpdatedById)
            .OnDelete(DeleteBehavior.SetNull);

        // Duplicate invoice numbers fail at save time with a database error, not in the setter.
        entity.HasIndex(p => p.Number)
            .IsUnique();
    }
}
