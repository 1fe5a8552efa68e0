using LordaLin.Imms.Data;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Actions;

/// <summary>
/// Counts the work packages of the home screen's filter user and systems in each priority and
/// timing group, with the same filter the work package list applies when a tile opens it.
/// </summary>
public sealed class GetHomeScreenWorkPackageModelAction : IDataAction<HomeScreenWorkPackageModel>
{
    private static readonly WorkPackagePriorityAndTiming[] Groupings =
    [
        WorkPackagePriorityAndTiming.PastDue,
        WorkPackagePriorityAndTiming.DueToday,
        WorkPackagePriorityAndTiming.DueSoon,
        WorkPackagePriorityAndTiming.InProgress,
        WorkPackagePriorityAndTiming.ShouldBeInProgress,
        WorkPackagePriorityAndTiming.Closeout,
        WorkPackagePriorityAndTiming.Unscheduled,
    ];

    public required IHasUserSession HasUserSession { get; init; }

    public required long WorkPackageFilterUserId { get; init; }

    public required HashSet<long> SystemIds { get; init; }

    public async Task<HomeScreenWorkPackageModel> Execute(DataContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);

        var tiles = new List<HomeScreenWorkPackageTileModel>(Groupings.Length);
        foreach (var grouping in Groupings)
        {
            // A one-item first page still carries the summary bar, whose shown count is the
            // number of work packages that match the filter.
            var result = await new GetWorkPackageListModelsAction(HasUserSession)
            {
                PriorityAndTiming = grouping,
                AssigneeIds = [WorkPackageFilterUserId],
                IncludeUnscheduled = true,
                SystemIds = SystemIds,
                Page = 0,
                PageSize = 1,
            }.Execute(dc, ct);

            tiles.Add(new HomeScreenWorkPackageTileModel
            {
                Grouping = grouping,
                Title = grouping.ToReadableString(),
                Count = result.SummaryBarModel?.ShownItemsCount ?? 0,
            });
        }

        return new HomeScreenWorkPackageModel
        {
            SectionTitle = AppResources.WorkPackages,
            Tiles = tiles,
        };
    }
}
