/*
 * Models one line of an invoice: description, quantity, unit and total Price, a price multiplier,
 * a measure unit, a type and a display order. Nothing here computes TotalPrice from the other
 * values; callers set it. Configure stores both enums as text, owns both Prices, and ties each
 * line to its invoice.
 */
using System;
using LordaLin.Imms.Client;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public class InvoiceItem : EntityWithId, IDescribed, IEntityTypeConfiguration<InvoiceItem>
{
    private string _Description;
    private Invoice _Invoice;
    private MeasureUnit? _Measure;
    private int _Order;
    private decimal _PriceMultiplier;
    private decimal _Quantity;
    private Price _TotalPrice;
    private InvoiceItemType? _Type;
    private Price _UnitPrice;

    public string Description
    {
        get { return _Description; }
        set { SetProperty(ref _Description, value); }
    }

    public long? InvoiceId { get; set; }

    public Invoice Invoice
    {
        get { return _Invoice; }
        set { SetProperty(ref _Invoice, value); }
    }

    public MeasureUnit? Measure
    {
        get { return _Measure; }
        set { SetProperty(ref _Measure, value); }
    }

    /// <summary>
    /// Only stored; nothing here enforces ordering or uniqueness of Order among an invoice's items.
    /// </summary>
    public int Order
    {
        get { return _Order; }
        set { SetProperty(ref _Order, value); }
    }

    /// <summary>
    /// A non-nullable decimal, so a new item starts at 0 until set.
    /// </summary>
    public decimal PriceMultiplier
    {
        get { return _PriceMultiplier; }
        set { SetProperty(ref _PriceMultiplier, value); }
    }

    public decimal Quantity
    {
        get { return _Quantity; }
        set { SetProperty(ref _Quantity, value); }
    }

    public Price TotalPrice
    {
        get { return _TotalPrice; }
        set { SetProperty(ref _TotalPrice, value); }
    }

    public InvoiceItemType? Type
    {
        get { return _Type; }
        set { SetProperty(ref _Type, value); }
    }

    public Price UnitPrice
    {
        get { return _UnitPrice; }
        set { SetProperty(ref _UnitPrice, value); }
    }

    public void Configure(EntityTypeBuilder<InvoiceItem> entity)
    {
        base.Configure(entity);

        // Both nullable enums are saved by name. A null stays null, and renaming a member breaks
        // reading older rows.
        entity.Property(p => p.Measure)
            .HasConversion<string>();
        entity.Property(p => p.Type)
            .HasConversion<string>();
        Price.Configure(entity.OwnsOne(p => p.TotalPrice));
        Price.Configure(entity.OwnsOne(p => p.UnitPrice));

        // Deleting the invoice deletes its items. An item with a null InvoiceId is allowed because
        // the key is nullable.
        entity.HasOne(p => p.Invoice)
            .WithMany(p => p.Items)
            .HasForeignKey(p => p.InvoiceId)
            .OnDelete(DeleteBehavior.Cascade);
    }
}
