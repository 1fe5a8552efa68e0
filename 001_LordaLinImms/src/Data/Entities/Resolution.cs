/*
 * Describes a named resolution that DeviceIssue and SR rows can point to, with a description, a
 * disable flag, a UUID, and audit fields recording who created, updated and approved it and when.
 * It implements the shared UUID, name, description, disable and last-modified interfaces, so it
 * can be passed wherever those are expected. Configure links the three audit users and makes both
 * the UUID and the name unique.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Entities;

public class Resolution : EntityWithId, IHasUUID, INamed, IDescribed, ICanBeDisabled, IHasLastModified, IEntityTypeConfiguration<Resolution>
{
  private DateTime? _approved;
  public DateTime? Approved { get => _approved; set => SetProperty(ref _approved, value); }
  public long? ApprovedById { get; set; }
  private User _approvedBy;
  public User ApprovedBy { get => _approvedBy; set => SetProperty(ref _approvedBy, value); }
  private DateTime? _created;
  public DateTime? Created { get => _created; set => SetProperty(ref _created, value); }
  public long? CreatedById { get; set; }
  private User _createdBy;
  public User CreatedBy { get => _createdBy; set => SetProperty(ref _createdBy, value); }
  private string _description;
  [MaxLength(8000)]
  public string Description { get => _description; set => SetProperty(ref _description, value); }
  private ICollection<DeviceIssue> _deviceIssues;
  /// <summary>
  /// This collection and Srs are the inverse side of Resolution navigations declared on DeviceIssue
  /// and SR; nothing in Configure below sets their foreign keys or delete behavior.
  /// </summary>
  [InverseProperty(nameof(DeviceIssue.Resolution))]
  public ICollection<DeviceIssue> DeviceIssues { get => _deviceIssues; set => SetProperty(ref _deviceIssues, value); }
  private bool _disabled;
  public bool Disabled { get => _disabled; set => SetProperty(ref _disabled, value); }
  private DateTime? _lastModified;
  /// <summary>
  /// LastModified is kept separately from Updated, and this class sets neither of them itself.
  /// </summary>
  public DateTime? LastModified { get => _lastModified; set => SetProperty(ref _lastModified, value); }
  private string _name;
  public string Name { get => _name; set => SetProperty(ref _name, value); }
  private ICollection<SR> _srs;
  [InverseProperty(nameof(SR.Resolution))]
  public ICollection<SR> Srs { get => _srs; set => SetProperty(ref _srs, value); }
  private DateTime? _updated;
  public DateTime? Updated { get => _updated; set => SetProperty(ref _updated, value); }
  public long? UpdatedById { get; set; }
  private User _updatedBy;
  public User UpdatedBy { get => _updatedBy; set => SetProperty(ref _updatedBy, value); }
  private string _uuid;
  /// <summary>
  /// 36 characters fits a UUID in its standard hyphenated text form.
  /// </summary>
  [MaxLength(36)]
  public string Uuid { get => _uuid; set => SetProperty(ref _uuid, value); }
  public void Configure(EntityTypeBuilder<Resolution> entity)
  {
    base.Configure(entity);
    // All three user links use SetNull, so deleting a user keeps the resolution and only clears
    // who approved, created or updated it.
    entity.HasOne(p => p.ApprovedBy).WithMany().HasForeignKey(p => p.ApprovedById).OnDelete(DeleteBehavior.SetNull);
    entity.HasOne(p => p.CreatedBy).WithMany().HasForeignKey(p => p.CreatedById).OnDelete(DeleteBehavior.SetNull);
    entity.HasOne(p => p.UpdatedBy).WithMany().HasForeignKey(p => p.UpdatedById).OnDelete(DeleteBehavior.SetNull);
    // Uuid and Name are each unique, so saving a second resolution with an existing UUID or name
    // fails at the database; both are nullable strings, and how several nulls are treated depends
    // on the database provider.
    entity.HasIndex(p => p.Uuid).IsUnique();
    entity.HasIndex(p => p.Name).IsUnique();
  }
}
