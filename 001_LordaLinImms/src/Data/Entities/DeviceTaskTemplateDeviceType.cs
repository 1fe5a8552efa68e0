/*
 * Holds the settings of a device task template for one device type: an optional work form, two
 * formula strings and a unit of measure. A unique index allows at most one row for each template
 * and device type pair. Deleting the template, the device type or the form also deletes the row.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Entities;

public class DeviceTaskTemplateDeviceType : EntityWithId, IEntityTypeConfiguration<DeviceTaskTemplateDeviceType>
{
    public long? DeviceTaskTemplateId { get; set; }
    private DeviceTaskTemplate? deviceTaskTemplate = null;
    public DeviceTaskTemplate? DeviceTaskTemplate { get => deviceTaskTemplate; set => SetProperty(ref deviceTaskTemplate, value); }
    public long? DeviceTypeId { get; set; }
    private DeviceType? deviceType = null;
    public DeviceType? DeviceType { get => deviceType; set => SetProperty(ref deviceType, value); }
    public long? FormId { get; set; }
    private WorkForm? form = null;
    public WorkForm? Form { get => form; set => SetProperty(ref form, value); }
    /// <summary>
    /// Formula and FormulaHours are free text capped at 2048 characters by MaxLength, and this
    /// entity stores them without parsing them.
    /// </summary>
    private string? formula = null;
    [MaxLength(2048)]
    public string? Formula { get => formula; set => SetProperty(ref formula, value); }
    private string? formulaHours = null;
    [MaxLength(2048)]
    public string? FormulaHours { get => formulaHours; set => SetProperty(ref formulaHours, value); }
    private MeasureUnit? unitOfMeasure = null;
    public MeasureUnit? UnitOfMeasure { get => unitOfMeasure; set => SetProperty(ref unitOfMeasure, value); }

    public void Configure(EntityTypeBuilder<DeviceTaskTemplateDeviceType> entity)
    {
        this.Configure<DeviceTaskTemplateDeviceType>(entity);
        // Stores the unit of measure as a string column instead of a number.
        entity.Property(p => p.UnitOfMeasure).HasConversion<string>();
        entity.HasOne(p => p.DeviceTaskTemplate)
            .WithMany(p => p.DeviceTypes)
            .HasForeignKey(p => p.DeviceTaskTemplateId)
            .OnDelete(DeleteBehavior.Cascade);
        entity.HasOne(p => p.DeviceType)
            .WithMany()
            .HasForeignKey(p => p.DeviceTypeId)
            .OnDelete(DeleteBehavior.Cascade);
        // Form cascades on delete, so deleting a WorkForm removes these settings rows instead of
        // clearing FormId.
        entity.HasOne(p => p.Form)
            .WithMany()
            .HasForeignKey(p => p.FormId)
            .OnDelete(DeleteBehavior.Cascade);
        entity.HasIndex(p => new { p.DeviceTaskTemplateId, p.DeviceTypeId })
            .IsUnique();
    }
}
