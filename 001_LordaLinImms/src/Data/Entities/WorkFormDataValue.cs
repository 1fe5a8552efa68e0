/*
 * Abstract base for the typed work-form answers: each holds an optional Uuid of at most 36
 * characters and a link to the WorkFormData snapshot it belongs to.
 */
using System.ComponentModel.DataAnnotations;
using LordaLin.Imms.Client;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public abstract class WorkFormDataValue: EntityWithId, IHasUUID {
    public long? SnapshotId { get; set; }
    WorkFormData? snapshot;    
    public WorkFormData? Snapshot { get => snapshot; set => SetProperty(ref snapshot, value); }
    string? uuid;
    [MaxLength(36)]
    public string? Uuid { get => uuid; set => SetProperty(ref uuid, value); }
}
