using LordaLin.Imms.Client;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

/// <summary>
/// Gets and/or sets how many times that a service record is selected with a symptom for a particular contract and
/// device type. This number is incremented when a symptom is used. An old device or contract can be disabled so that
/// the statistics wouldn't be affected and wouldn't appear on the list in the app anymore.
/// </summary>
public class SymptomOccurrences : EntityWithId, ICanBeDisabled, IHasContract, IEntityTypeConfiguration<SymptomOccurrences>
{
    private Contract? contract;
    private DeviceType? deviceType;
    private bool disabled;
    /// <summary>
    /// Raised each time the symptom is picked for a service record. An int tops out at
    /// 2,147,483,647, and in an unchecked context one more wraps it to a negative number.
    /// </summary>
    private int occurrences;
    private Symptom? symptom;

    public long? ContractId { get; set; }

    public Contract? Contract
    {
        get => contract;
        set => SetProperty(ref contract, value);
    }

    public long? DeviceTypeId { get; set; }

    public DeviceType? DeviceType
    {
        get => deviceType;
        set => SetProperty(ref deviceType, value);
    }

    /// <summary>
    /// Gets and/or sets whether this occurrence data is disabled, as in, typically because the associated contract or
    /// device type has been disabled.
    /// </summary>
    public bool Disabled
    {
        // Disabled rows are kept so their counts survive, but they are left out of statistics and
        // lists.
        get => disabled;
        set => SetProperty(ref disabled, value);
    }

    /// <summary>
    /// Gets and/or sets the number of occurrences of a symptom for a particular contract and device type.
    /// </summary>
    public int Occurrences
    {
        get => occurrences;
        set => SetProperty(ref occurrences, value);
    }

    public long? SymptomId { get; set; }

    public Symptom? Symptom
    {
        get => symptom;
        set => SetProperty(ref symptom, value);
    }

    public void Configure(EntityTypeBuilder<SymptomOccurrences> entity)
    {
        Configure<SymptomOccurrences>(entity);
        // Deleting the contract, device type or symptom removes its count rows, so that history is
        // lost rather than disabled.
        _ = entity.HasOne(p => p.Contract)
            .WithMany()
            .HasForeignKey(p => p.ContractId)
            .OnDelete(DeleteBehavior.Cascade);
        _ = entity.HasOne(p => p.DeviceType)
            .WithMany()
            .HasForeignKey(p => p.DeviceTypeId)
            .OnDelete(DeleteBehavior.Cascade);
        _ = entity.HasOne(p => p.Symptom)
            .WithMany(p => p.Occurrences)
            .HasForeignKey(p => p.SymptomId)
            .OnDelete(DeleteBehavior.Cascade);
        // One counter per symptom, contract and device type. A second row for the same set of
        // three fails on save, so callers must increment the existing row instead of adding one.
        // Rows with a null key part may be exempt, depending on the database.
        _ = entity.HasIndex(p => new { p.SymptomId, p.ContractId, p.DeviceTypeId }).IsUnique();
    }
}
