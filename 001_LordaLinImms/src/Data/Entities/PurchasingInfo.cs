/*
 * Tracks the purchasing state of its owner as an owned value: the request number, status and link;
 * the order number, status, line number and link; a comment, drawing and drop zone; and a sync
 * error message. The owner's configuration must call the static Configure so that the status enum
 * is stored as text. Like Purchase, it carries a Defined flag marked with DataComponentDefined.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Entities;

[Owned]
public class PurchasingInfo : DataComponent
{
  /// <summary>
  /// Defined starts true for every new instance, and [Required] makes it the only non-nullable
  /// column in this component.
  /// </summary>
  private bool _defined = true;
  [DataComponentDefined]
  [Required]
  public bool Defined { get => _defined; set => SetProperty(ref _defined, value); }
  private string _comment;
  public string Comment { get => _comment; set => SetProperty(ref _comment, value); }
  private string _drawing;
  public string Drawing { get => _drawing; set => SetProperty(ref _drawing, value); }
  private string _dropZone;
  public string DropZone { get => _dropZone; set => SetProperty(ref _dropZone, value); }
  /// <summary>
  /// Nullable, unlike RequestLineNumber on PurchaseOrderLine, so an unset line number stays null
  /// rather than 0.
  /// </summary>
  private int? _lineNumber;
  public int? LineNumber { get => _lineNumber; set => SetProperty(ref _lineNumber, value); }
  private string _orderNumber;
  public string OrderNumber { get => _orderNumber; set => SetProperty(ref _orderNumber, value); }
  private string _orderStatus;
  public string OrderStatus { get => _orderStatus; set => SetProperty(ref _orderStatus, value); }
  private string _orderUrl;
  public string OrderUrl { get => _orderUrl; set => SetProperty(ref _orderUrl, value); }
  private string _requestNumber;
  public string RequestNumber { get => _requestNumber; set => SetProperty(ref _requestNumber, value); }
  /// <summary>
  /// A null status means none has been recorded; it is stored through the string conversion set in
  /// Configure.
  /// </summary>
  private PurchasingInfoStatus? _requestStatus;
  public PurchasingInfoStatus? RequestStatus { get => _requestStatus; set => SetProperty(ref _requestStatus, value); }
  private string _requestUrl;
  public string RequestUrl { get => _requestUrl; set => SetProperty(ref _requestUrl, value); }
  private string _syncError;
  public string SyncError { get => _syncError; set => SetProperty(ref _syncError, value); }
  public static void Configure<TEntity>(OwnedNavigationBuilder<TEntity, PurchasingInfo> entity) where TEntity : class
  {
    // Storing the enum by member name means rows stay correct if members are reordered or
    // renumbered, but renaming a member leaves existing rows holding a name that no longer maps to
    // it.
    entity.Property(p => p.RequestStatus).HasConversion<string>();
  }
}
