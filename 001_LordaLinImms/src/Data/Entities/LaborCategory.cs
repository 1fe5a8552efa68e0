using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Entities;

/// <summary>
/// Represents a category of labor that defines its name, optional description, and availability status.
/// </summary>
/// <remarks>The LaborCategory class is typically used to classify labor types in an inventory or service management
/// system. It inherits from a base class that provides unique identification and supports consistent naming across
/// entities. Configuration for database mapping is provided via the IEntityTypeConfiguration
/// interface.</remarks>
public class LaborCategory : EntityWithId, INamed, IDescribed, ICanBeDisabled, IEntityTypeConfiguration<LaborCategory>
{
    /// <summary>
    /// Gets or sets the description of the associated item.
    /// </summary>
    public string? Description { get; set => SetProperty(ref field, value); }

    /// <summary>
    /// Gets or sets a value indicating whether the item is disabled.
    /// </summary>
    public bool Disabled { get; set => SetProperty(ref field, value); }

    /// <summary>
    /// Gets or sets the name of the labor category.
    /// </summary>
    public string? Name { get; set => SetProperty(ref field, value); }

    /// <summary>
    /// Configures the entity type for <see cref="LaborCategory"/> in the Entity Framework Core model.
    /// </summary>
    /// <remarks>This method is typically used to configure the entity type directly, but it can
    /// also be called by another configuration method, such as one for a derived type that contains an
    /// instance of this entity.</remarks>
    /// <param name="entity">The entity builder used to configure the <see cref="LaborCategory"/> entity. Cannot be <see langword="null"/>.</param>
    public void Configure(EntityTypeBuilder<LaborCategory> entity)
    {
        // Call base implementation
        Configure<LaborCategory>(entity);

        // Add unique constraint and index for Name
        entity.HasIndex(p => p.Name)
            .IsUnique();
    }
}
