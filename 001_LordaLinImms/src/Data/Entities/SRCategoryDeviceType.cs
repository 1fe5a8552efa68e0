/*
 * Pairs an SRCategory with a DeviceType and an Enforcement value for that pairing. Both foreign
 * keys are nullable, yet Configure gives each relation cascading delete, so removing the category
 * or the device type removes the row. Enforcement is marked required and stored as a string
 * column. No unique index is declared, so the database accepts the same category and device type
 * pair more than once.
 */
using LordaLin.Imms.Client;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq.Expressions;

namespace LordaLin.Imms.Data.Entities;

public class SRCategoryDeviceType : EntityWithId, IEntityTypeConfiguration<SRCategoryDeviceType>
{
    private SRCategory? _category;
    private DeviceType? _deviceType;
    private SRCategoryDeviceTypeEnforcement? _enforcement;

    /// <summary>
    /// IMMS_SR_category
    /// </summary>
    public long? CategoryId { get; set; }
    /// <summary>
    /// IMMS_SR_category
    /// </summary>
    public SRCategory? Category
    {
        get { return _category; }
        set { SetProperty(ref _category, value); }
    }
    /// <summary>
    /// IMMS_device_type
    /// </summary>
    public long? DeviceTypeId { get; set; }
    /// <summary>
    /// IMMS_device_type
    /// </summary>
    public DeviceType? DeviceType
    {
        get { return _deviceType; }
        set { SetProperty(ref _deviceType, value); }
    }
    /// <summary>
    /// Required on a nullable type makes Entity Framework Core map a non-nullable column, so saving
    /// a row with Enforcement left null fails.
    /// </summary>
    [Required]
    public SRCategoryDeviceTypeEnforcement? Enforcement
    {
        get { return _enforcement; }
        set { SetProperty(ref _enforcement, value); }
    }

    /// <summary>
    /// Configures the entity of type <see cref="SRCategoryDeviceType"/>.
    /// </summary>
    public void Configure(EntityTypeBuilder<SRCategoryDeviceType> entity)
    {
        Configure<SRCategoryDeviceType>(entity);

        // Base:
        /* Relations */
        entity.HasOne(p => p.Category)
            .WithMany()
            .HasForeignKey(p => p.CategoryId)
            .OnDelete(DeleteBehavior.Cascade);
        entity.HasOne(p => p.DeviceType)
            .WithMany()
            .HasForeignKey(p => p.DeviceTypeId)
            .OnDelete(DeleteBehavior.Cascade);
        /* Properties */
        entity.Property(p => p.Enforcement)
            .HasConversion<string>(); 
    }
}
