/*
 * Records one update to an SR, adding new assignees, a captured geolocation, a link to an
 * SRHistory row and a flag for restarting metrics to ImmsEntityUpdate. Assignee rows point back
 * through SRUpdateAssignee.Update. When the history row is deleted, Configure sets HistoryId to
 * null instead of deleting the update.
 */
using System.ComponentModel.DataAnnotations.Schema;
using LordaLin.Imms.Client;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public class SRUpdate : ImmsEntityUpdate, IEntityTypeConfiguration<SRUpdate>
{
    private ICollection<SRUpdateAssignee> _assigned;
    private Geolocation _geolocation;
    private SRHistory _history;

    private bool _restartMetrics;

    // New assignees for this SR
    [InverseProperty("Update")]
    public ICollection<SRUpdateAssignee> Assigned
    {
        get => _assigned;
        set => SetProperty(ref _assigned, value);
    }

    // Captured geolocation, if not already set on the assets themselves
    public Geolocation Geolocation
    {
        get => _geolocation;
        set => SetProperty(ref _geolocation, value);
    }

    [Column("SRUpdate_HistoryId")]
    public long? HistoryId { get; set; }

    public SRHistory History
    {
        get => _history;
        set => SetProperty(ref _history, value);
    }

    // True if we should reset the statistics/ metrics
    public bool RestartMetrics
    {
        get => _restartMetrics;
        set => SetProperty(ref _restartMetrics, value);
    }

    /// <summary>
    /// Hides the base StateUpdate with a typed view. The getter casts with as, so a stored record
    /// of any other type reads as null, and the setter writes straight through to the base
    /// property.
    /// </summary>
    public new SRStateUpdateRecord StateUpdate
    {
        get => base.StateUpdate as SRStateUpdateRecord;
        set => base.StateUpdate = value;
    }

    public void Configure(EntityTypeBuilder<SRUpdate> entity)
    {
        base.Configure(entity);
        entity.HasOne(p => p.History) // History
            .WithMany()
            .HasForeignKey(p => p.HistoryId)
            .OnDelete(DeleteBehavior.SetNull);
    }
}
