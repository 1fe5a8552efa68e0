/*
 * Supplies the shared work ticket wiring for resource usage lists. Each subclass loads its own
 * kind of usage through RefreshAsync and names that kind through GetResourceUsageModelType, while
 * this class links newly created entries to the ticket.
 */
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using System.Threading;
using System.Threading.Tasks;

namespace LordaLin.Imms.ViewModels;

public abstract class WorkTicketResourceUsageListViewModel : ResourceUsageListViewModel,
                                                             IRefreshableWorkTicketTimeAndMaterialsViewModel
{
    protected WorkTicketResourceUsageListViewModel(IAnalyticsManager analyticsManager,
                                                   IViewModelNavigator navigator)
        : base(analyticsManager, navigator) { }

    /// <summary>
    /// Must be set before refreshing or creating, because the subclass queries and the create model
    /// both read it.
    /// </summary>
    public long WorkTicketId { get; set; }

    public abstract Task RefreshAsync(DataContext dc,
                                      WT workTicket,
                                      User currentUser,
                                      CancellationToken ct = default);

    /// <summary>
    /// A new entry is tied to the current work ticket and given the subclass's usage kind. For
    /// example, a material list creates material usage and a miscellaneous list creates
    /// miscellaneous usage.
    /// </summary>
    protected override void UpdateResourceUsageUpdateModelForCreateDisplay(
        ResourceUsageUpdateModel resourceUsageUpdateModel)
    {
        resourceUsageUpdateModel.Related = ResourceUsageUpdateModel.RelatedObject.WorkTicket;
        resourceUsageUpdateModel.RelatedObjectId = WorkTicketId;
        resourceUsageUpdateModel.Type = GetResourceUsageModelType();
    }

    protected abstract ResourceUsageModelType GetResourceUsageModelType();
}
