using System.ComponentModel.DataAnnotations;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Entities;

/// <summary>
/// Represents a lease entity that is owned by another entity, encapsulating details about the lease agreement,
/// including costs, cycles, and dates.
/// </summary>
/// <remarks>The <see cref="Lease"/> class provides properties to manage lease-related data,
/// such as the cost of the lease, its duration,  and the vendor involved. It also includes metadata about whether
/// the lease is defined and any  additional notes regarding the lease. This class is marked as <see
/// langword="[Owned]"/>,  indicating it is intended to be embedded within another entity.</remarks>
[Owned]
public class Lease : DataComponent
{
    /// <summary>
    /// Gets or sets the cost of the lease.
    /// </summary>
    public Price? LeaseCost { get; set => SetProperty(ref field, value); }

    /// <summary>
    /// Gets or sets the cycle of the lease (such as Monthly, Quarterly, Annually, Biannually, or Biennially).
    /// </summary>
    public MeasurePeriod? LeaseCycle { get; set => SetProperty(ref field, value); }

    /// <summary>
    /// Gets or sets the end date of the lease.
    /// </summary>
    public DateTime? LeaseEnd { get; set => SetProperty(ref field, value); }

    /// <summary>
    /// Gets or sets additional notes about the lease.
    /// </summary>
    public string? LeaseNotes { get; set => SetProperty(ref field, value); }

    /// <summary>
    /// Gets or sets the start date of the lease.
    /// </summary>
    public DateTime? LeaseStart { get; set => SetProperty(ref field, value); }

    /// <summary>
    /// Foreign key for LeaseVendor, without change notification. What happens when the vendor is
    /// deleted depends on the deleteBehavior passed to Configure, which defaults to SetNull.
    /// </summary>
    public long? LeaseVendorId { get; set; }

    /// <summary>
    /// Gets or sets the organization leasing to the vendor.
    /// </summary>
    public Organization? LeaseVendor { get; set => SetProperty(ref field, value); }

    /// <summary>
    /// Gets or sets a value indicating whether the object has been defined.
    /// </summary>
    [DataComponentDefined]
    [Required]
    public bool Defined { get; set => SetProperty(ref field, value); } = true;

    /// <summary>
    /// Configures the entity for use in an Entity Framework Core data model.
    /// </summary>
    /// <remarks>This method is typically used to configure the entity type directly, but it can
    /// also be called by another configuration method, such as one for a derived type that contains an
    /// instance of this entity.</remarks>
    /// <typeparam name="TEntity">The type of the entity being configured.</typeparam>
    /// <param name="entity">The entity builder used to configure the <see cref="Lease"/> entity. Cannot be <see langword="null"/>.</param>
    public static void Configure<TEntity>(OwnedNavigationBuilder<TEntity, Lease> entity,
        DeleteBehavior deleteBehavior = DeleteBehavior.SetNull) where TEntity : class
    {
        // Stores LeaseCycle as its member name, so renaming a MeasurePeriod member breaks stored
        // values.
        entity.Property(p => p.LeaseCycle).HasConversion<string>();
        // LeaseCost is nested as an owned type inside the owned Lease, so its columns belong to
        // the owner's table mapping.
        Price.Configure(entity.OwnsOne(p => p.LeaseCost));

        // How to handle LeaseVendorId reference to Organization (FKs to vendor table when deleted)
        entity.HasOne(p => p.LeaseVendor)
            .WithMany()
            .HasForeignKey(p => p.LeaseVendorId)
            .OnDelete(deleteBehavior);
    }
}
