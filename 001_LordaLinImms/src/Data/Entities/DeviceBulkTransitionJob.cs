/*
 * Job record that carries a list of device ids as one string, a target device state, a comment, an
 * optional effective time and two boolean flags. Its Configure only applies the JobState base
 * mapping.
 */
using System;

using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System.ComponentModel.DataAnnotations;

namespace LordaLin.Imms.Data.Entities;

public class DeviceBulkTransitionJob : JobState, IEntityTypeConfiguration<DeviceBulkTransitionJob>
{
    /// <summary>
    /// 10485760 is 10 × 1024 × 1024 characters, the same cap used for DeviceIds below.
    /// </summary>
    [MaxLength(10485760)]
    public string Comment
    {
        get => comment;
        set => SetProperty(ref comment, value);
    }
    
    /// <summary>
    /// All device ids share this single text column, so the whole list must fit within the length
    /// cap.
    /// </summary>
    [MaxLength(10485760)]
    public string DeviceIds
    {
        get => deviceIds;
        set => SetProperty(ref deviceIds, value);
    }

    public DateTime? EffectiveTime
    {
        get => effectiveTime;
        set => SetProperty(ref effectiveTime, value);
    }

    public bool EnforceDependencyTransition
    {
        get => enforceDependencyTransition;
        set => SetProperty(ref enforceDependencyTransition, value);
    }
    
    /// <summary>
    /// Configure below sets no delete rule for TargetState, so its key is left to the default
    /// mapping.
    /// </summary>
    public long? TargetStateId { get; set; }
    public DeviceState TargetState
    {
        get => targetState;
        set => SetProperty(ref targetState, value);
    }

    public bool Undo
    {
        get => undo;
        set => SetProperty(ref undo, value);
    }

    public void Configure(EntityTypeBuilder<DeviceBulkTransitionJob> entity)
    {
        Configure<DeviceBulkTransitionJob>(entity);
    }
    
    private string comment;
    private string deviceIds;
    private DateTime? effectiveTime;
    private bool enforceDependencyTransition;
    private DeviceState targetState;
    private bool undo;
}
