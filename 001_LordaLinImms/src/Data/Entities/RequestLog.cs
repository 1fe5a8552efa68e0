/*
 * Records one logged request: method, path, source, caller IP, headers and body, when it happened,
 * whether it succeeded and the failure reason, and the user it belonged to, if any.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public class RequestLog : EntityWithId, IEntityTypeConfiguration<RequestLog>
{
  private string _body;
  /// <summary>
  /// Body and Headers each allow up to 10485760 characters, far above the 2000 used for Path and
  /// FailureReason; fields without MaxLength get the provider's default column size.
  /// </summary>
  [MaxLength(10485760)]
  public string Body { get => _body; set => SetProperty(ref _body, value); }
  private DateTime? _date;
  public DateTime? Date { get => _date; set => SetProperty(ref _date, value); }
  private string _failureReason;
  [MaxLength(2000)]
  public string FailureReason { get => _failureReason; set => SetProperty(ref _failureReason, value); }
  private string _headers;
  [MaxLength(10485760)]
  public string Headers { get => _headers; set => SetProperty(ref _headers, value); }
  private string _ipAddress;
  public string IpAddress { get => _ipAddress; set => SetProperty(ref _ipAddress, value); }
  private string _method;
  public string Method { get => _method; set => SetProperty(ref _method, value); }
  private string _path;
  [MaxLength(2000)]
  public string Path { get => _path; set => SetProperty(ref _path, value); }
  private string _source;
  public string Source { get => _source; set => SetProperty(ref _source, value); }
  /// <summary>
  /// A plain bool, so an entry saved without setting it reads as unsuccessful.
  /// </summary>
  private bool _successful;
  public bool Successful { get => _successful; set => SetProperty(ref _successful, value); }
  public long? UserId { get; set; }
  private User _user;
  public User User { get => _user; set => SetProperty(ref _user, value); }
  public void Configure(EntityTypeBuilder<RequestLog> entity)
  {
    base.Configure(entity);
    // SetNull keeps log rows when their user is deleted and only clears UserId, so the request
    // history survives.
    entity.HasOne(p => p.User).WithMany().HasForeignKey(p => p.UserId).OnDelete(DeleteBehavior.SetNull);
  }
}
