/*
 * Lists maintenance cases limited to the preventive-maintenance category, reusing the per-category
 * case list base and supplying only the parts that differ. The custom created and updated date
 * filters and the grouping are read from and written to the user session through
 * preventive-maintenance-specific accessors. This keeps them separate from other list screens'
 * settings. Each Restore override reads back exactly the value its matching Save override stores.
 */
using System.Text;


using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;

using Microsoft.Maui.ApplicationModel;

namespace LordaLin.Imms.ViewModels;

public class PreventiveMaintenanceListViewModel : BasePerCategoryCaseListViewModel<PreventiveMaintenanceListViewModel.Parameter>
{
    public PreventiveMaintenanceListViewModel(IHasUserSession hasUserSession,
        IDataActionExecutor dataActionExecutor,
        IViewModelNavigator navigator,
        IEventBus eventBus,
        IRecentScreenManager recentScreenManager,
        IFavoriteScreenManager favoriteScreenManager,
        ITimeZoneOffsetProvider timeZoneOffsetProvider,
        IDrawingSnapshotProvider drawingSnapshotProvider, 
        IDataLoadExecutor dataLoadExecutor,
        IObjectSelectionManager objectSelectionManager,
        IVersionTracking versionTracking)
        : base(
              hasUserSession,
              dataActionExecutor,
              navigator,
              eventBus,
              recentScreenManager,
              favoriteScreenManager,
              timeZoneOffsetProvider,
              drawingSnapshotProvider,
              dataLoadExecutor,
              objectSelectionManager,
              versionTracking)
    {
    }

    /// <summary>
    /// Only the Pm category is listed. The expression body builds a new set on every read of this
    /// property.
    /// </summary>
    protected override HashSet<MaintenanceCategoryType> CategoryTypes => [MaintenanceCategoryType.Pm];

    protected override Task<bool> CanCreateManualCaseAsync(DataContext dc, Data.Entities.User user, ISet<long> contractIds, CancellationToken ct)
    {
        // Manual case creation is always refused for this list, whatever the data context, user or
        // contract ids.
        return Task.FromResult(false);
    }

    protected override string GenerateScreenName()
    {
        // The screen name is the ScheduledWork resource text with the base name appended directly,
        // with no separator added here.
        StringBuilder sb = new StringBuilder(AppResources.ScheduledWork);
        sb.Append(base.GenerateScreenName());
        return sb.ToString();
    }

    protected override void RestoreCustomCreatedDate()
    {
        CreatedDaysCustomDate = HasUserSession.GetPreventiveMaintenanceListingCustomCreatedDateValue();
    }

    protected override void SaveCustomCreatedDate(DateTime? customCreatedDate)
    {
        HasUserSession.SetPreventiveMaintenanceListingCustomCreatedDateValue(customCreatedDate);
    }

    protected override void RestoreCustomUpdatedOnDate()
    {
        UpdatedDaysCustomDate = HasUserSession.GetPreventiveMaintenanceListingCustomUpdatedDateValue();
    }

    protected override void SaveCustomUpdatedOnDate(DateTime? customUpdatedOnDate)
    {
        HasUserSession.SetPreventiveMaintenanceListingCustomUpdatedDateValue(customUpdatedOnDate);
    }

    protected override void RestoreGrouping()
    {
        Grouping = HasUserSession.GetPreventiveMaintenanceListingGroupingValue();
    }

    protected override void SaveGrouping(EntityGrouping grouping)
    {
        HasUserSession.SetPreventiveMaintenanceListingGroupingValue(grouping);
    }

    protected override bool IsGroupingSet()
    {
        // Reports whether a grouping value has been stored in the session, as opposed to what
        // RestoreGrouping would read back.
        return HasUserSession.IsPreventiveMaintenanceListingGroupingValueSet();
    }

    /// <summary>
    /// Hides an inherited nested Parameter type and is the type given as the base class's generic
    /// argument. It adds no members to BaseCaseListParameter.
    /// </summary>
    public new class Parameter : BaseCaseListParameter
    {
        public Parameter()
        {
        }
    }
}
