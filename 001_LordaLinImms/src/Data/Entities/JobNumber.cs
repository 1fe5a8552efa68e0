using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Entities;

/// <summary>
/// Represents a job number entity that extends the base entity functionality.
/// </summary>
/// <remarks>The <see cref="JobNumber"/> class provides functionality for managing job numbers, including
/// properties for business unit, company, composite job number, and additional metadata such as creation and
/// modification details. It also implements the <see cref="IEntityTypeConfiguration{T}"/> interface to allow
/// configuration of the entity's relationships and constraints.</remarks>
public class JobNumber : EntityWithId, INamed, ICanBeDisabled, IEntityTypeConfiguration<JobNumber>
{
    /// <summary>
    /// Gets or sets the business unit to which this job number belongs.
    /// </summary>
    public string? BusinessUnit { get; set => SetProperty(ref field, value); }

    /// <summary>
    /// Gets or sets the company associated with this job number.
    /// </summary>
    public string? Company { get; set => SetProperty(ref field, value); }

    /// <summary>
    /// Gets or sets the composite job number, which is a combination
    /// of company, business unit, division, job, and sub-job identifiers.
    /// </summary>
    public string? CompositeJobNumber { get; set => SetProperty(ref field, value); }

    /// <summary>
    /// Pairs with ContractJobNumber.JobNumber, so EF Core maps this collection and that reference
    /// as one relationship rather than two.
    /// </summary>
    [InverseProperty(nameof(ContractJobNumber.JobNumber))]
    public ICollection<ContractJobNumber>? Contracts { get; set => SetProperty(ref field, value); }

    /// <summary>
    /// Gets or sets the date and time when this job number was created.
    /// </summary>
    public DateTime? Created { get; set => SetProperty(ref field, value); }

    /// <summary>
    /// Foreign key for CreatedBy. Unlike the other properties, its setter does not go through
    /// SetProperty, so changing it raises no change notification. It is cleared when the referenced
    /// user is deleted.
    /// </summary>
    public long? CreatedById { get; set; }

    /// <summary>
    /// Gets or sets the user who created this job.
    /// </summary>
    public User? CreatedBy { get; set => SetProperty(ref field, value); }

    /// <summary>
    /// Foreign key for Customer. Deleting the customer organization deletes its job numbers through
    /// the cascade configured below, rather than leaving them without a customer.
    /// </summary>
    public long? CustomerId { get; set; }

    /// <summary>
    /// Gets or sets the customer associated with this job number.
    /// </summary>
    public Organization? Customer { get; set => SetProperty(ref field, value); }

    /// <summary>
    /// Gets or sets a value indicating whether this job number is disabled.
    /// </summary>
    public bool Disabled { get; set => SetProperty(ref field, value); }

    /// <summary>
    /// Gets or sets the division of the job.
    /// </summary>
    public string? Division { get; set => SetProperty(ref field, value); }

    /// <summary>
    /// Gets or sets a value indicating whether the job is federal.
    /// </summary>
    public bool Federal { get; set => SetProperty(ref field, value); }

    /// <summary>
    /// Gets or sets the job number associated with the current entity.
    /// </summary>
    public string? Job { get; set => SetProperty(ref field, value); }

    /// <summary>
    /// Gets or sets the collection of contract locations associated with this job number.
    /// </summary>
    [InverseProperty(nameof(ContractLocation.DefaultJobNumber))]
    public ICollection<ContractLocation>? Locations { get; set => SetProperty(ref field, value); }

    /// <summary>
    /// Gets or sets the name associated with the job or entity.
    /// </summary>
    public string? Name { get; set => SetProperty(ref field, value); }

    /// <summary>
    /// Gets or sets a secondary job-related identifier or classification.
    /// </summary>
    public string? SubJob { get; set => SetProperty(ref field, value); }

    /// <summary>
    /// Gets or sets the date and time of the most recent update, or <c>null</c> if the entity has not been updated.
    /// </summary>
    public DateTime? Updated { get; set => SetProperty(ref field, value); }

    /// <summary>
    /// Gets or sets the identifier of the user who last updated the record.
    /// </summary>
    public long? UpdatedById { get; set; }

    /// <summary>
    /// Gets or sets the user who last updated the job.
    /// </summary>
    public User? UpdatedBy { get; set => SetProperty(ref field, value); }

    /// <summary>
    /// Configures the entity type for <see cref="JobNumber"/> in the Entity Framework Core model.
    /// </summary>
    /// <remarks>This method sets up the relationships for the <see cref="JobNumber"/> entity. It establishes
    /// foreign key relationships with the <see cref="User"/> entity for both creation and update operations, as well as
    /// a foreign key relationship with the <see
    /// cref="Organization"/> entity for customer information.</remarks>
    /// <param name="entity">The <see cref="EntityTypeBuilder{T}"/> used to configure the <see cref="JobNumber"/> entity.</param>
    public void Configure(EntityTypeBuilder<JobNumber> entity)
    {
        // Call base implementation
        Configure<JobNumber>(entity);

        // How to handle CreatedById reference to User (FKs to users table when deleted => SetNull)
        entity.HasOne(p => p.CreatedBy)
            .WithMany()
            .HasForeignKey(p => p.CreatedById)
            .OnDelete(DeleteBehavior.SetNull);

        // How to handle CustomerId reference to Organization (FKs to organizations table when deleted => Cascade)
        entity.HasOne(p => p.Customer)
            .WithMany()
            .HasForeignKey(p => p.CustomerId)
            .OnDelete(DeleteBehavior.Cascade);

        // How to handle UpdatedById reference to User (FKs to users table when deleted => SetNull)
        entity.HasOne(p => p.UpdatedBy)
            .WithMany()
            .HasForeignKey(p => p.UpdatedById)
            .OnDelete(DeleteBehavior.SetNull);

        // No two job numbers may share a CompositeJobNumber, so an insert or update that repeats
        // an existing value fails when the changes are saved.
        entity.HasIndex(p => p.CompositeJobNumber)
            .IsUnique();
    }
}
