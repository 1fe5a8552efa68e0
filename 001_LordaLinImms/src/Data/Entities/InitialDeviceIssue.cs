/*
 * Records the cause, resolution, related device issue and symptoms of an initial device issue.
 * Configure adds three optional relationships on top of the inherited configuration, each
 * cascading on delete.
 */
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System.ComponentModel.DataAnnotations.Schema;

namespace LordaLin.Imms.Data.Entities;

public class InitialDeviceIssue : DeviceIssueBase,
    IEntityTypeConfiguration<InitialDeviceIssue>
{
    private ProblemCause cause;
    private DeviceIssue deviceIssue;
    private Resolution resolution;
    private ICollection<SRInitialSymptom> symptoms;

    public long? CauseId { get; set; }
    public ProblemCause Cause
    {
        get => cause;
        set => SetProperty(ref cause, value);
    }

    public long? DeviceIssueId { get; set; }
    public DeviceIssue DeviceIssue
    {
        get => deviceIssue;
        set => SetProperty(ref deviceIssue, value);
    }

    public long? ResolutionId { get; set; }
    public Resolution Resolution
    {
        get => resolution;
        set => SetProperty(ref resolution, value);
    }

    /// <summary>
    /// Only the InverseProperty attribute pairs this with SRInitialSymptom; Configure adds nothing
    /// for it.
    /// </summary>
    [InverseProperty("InitialDeviceIssue")]
    public ICollection<SRInitialSymptom> Symptoms
    {
        get => symptoms;
        set => SetProperty(ref symptoms, value);
    }

    public void Configure(EntityTypeBuilder<InitialDeviceIssue> entity)
    {
        Configure<InitialDeviceIssue>(entity);

        // Cascade means deleting a ProblemCause, DeviceIssue or Resolution deletes the initial
        // issues that reference it rather than clearing the key.
        entity.HasOne(p => p.Cause)
            .WithMany()
            .HasForeignKey(p => p.CauseId)
            .OnDelete(DeleteBehavior.Cascade);

        entity.HasOne(p => p.DeviceIssue)
            .WithMany()
            .HasForeignKey(p => p.DeviceIssueId)
            .OnDelete(DeleteBehavior.Cascade);

        entity.HasOne(p => p.Resolution)
            .WithMany()
            .HasForeignKey(p => p.ResolutionId)
            .OnDelete(DeleteBehavior.Cascade);
    }
}
