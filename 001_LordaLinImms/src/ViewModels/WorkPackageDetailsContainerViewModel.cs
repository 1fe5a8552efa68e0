/*
 * Hosts two child view models for one work package, a details section and a relevant-drawings
 * section, and keeps both up to date. SetParameter must run first: it copies the package id, the
 * shared command-enable subject and the back stack into the children, and shows any cached title
 * at once. Initialize then starts a refresh without waiting for it. A refresh reads the package
 * number as the title, caches it, and refreshes the details section and then the drawings section,
 * one refresh at a time under a semaphore.
 */
using System.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using ReactiveUI.SourceGenerators;

using LordaLin.Imms.Actions;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.ViewModels;

public sealed partial class WorkPackageDetailsContainerViewModel
    : RefreshableContainerViewModel<WorkPackageDetailsContainerViewModel.Parameter>, ITitleViewModel
{
    [Reactive]
    private string title;

    public WorkPackageDetailsViewModel WorkPackageDetailsViewModel { get; }
    public WorkPackageDetailsRelevantDrawingsViewModel WorkPackageDetailsRelevantDrawingsViewModel { get; }
    public long WorkPackageId { get; set; }

    /// <summary>
    /// Starts true and is handed to both children in SetParameter, so one subject gates the
    /// commands of both sections.
    /// </summary>
    private readonly BehaviorSubject<bool> canExecuteCommands = new BehaviorSubject<bool>(true);

    public WorkPackageDetailsContainerViewModel(
            IDataActionExecutor dataActionExecutor,
            IViewModelNavigator navigator,
            IEventBus eventBus)
        : base(dataActionExecutor, navigator, eventBus)
    {
        ShouldDisplayRefreshEntityMenuItem = true;

        // The children are created here so they exist before SetParameter assigns their id,
        // subject and back stack.
        WorkPackageDetailsViewModel = this.NewAttached<WorkPackageDetailsViewModel>();
        WorkPackageDetailsRelevantDrawingsViewModel = this.NewAttached<WorkPackageDetailsRelevantDrawingsViewModel>();

        IsTitleCopyable = true;
    }

    public override async Task Initialize(CancellationToken ct = default)
    {
        await base.Initialize(ct);
        // The refresh task is not awaited, so Initialize returns before any data is loaded.
        DataActionExecutor.Run(RefreshViewModelAsync, ct).RunAndForget();
    }

    public override void SetParameter(Parameter parameter)
    {
        base.SetParameter(parameter);

        WorkPackageId = parameter.WorkPackageId;

        // Reuses the title that RefreshViewModelAsync stores for this id, so the header can show
        // before the query completes.
        TitleCache.Apply<WorkPackageDetailsContainerViewModel>(WorkPackageId, cachedTitle => Title = cachedTitle);

        WorkPackageDetailsViewModel.WorkPackageId = WorkPackageId;
        WorkPackageDetailsViewModel.CanExecuteCommands = canExecuteCommands;
        WorkPackageDetailsViewModel.BackStack = BackStack;

        WorkPackageDetailsRelevantDrawingsViewModel.WorkPackageId = WorkPackageId;
        WorkPackageDetailsRelevantDrawingsViewModel.CanExecuteCommands = canExecuteCommands;
    }

    protected override void RefreshEntity() => DataActionExecutor.Run(RefreshViewModelAsync, DisposeToken);

    protected override async Task RefreshViewModelAsync(DataContext dc, CancellationToken ct = default)
    {
        // A zero timeout makes WaitAsync return false at once if a refresh is already running, so
        // overlapping requests are dropped rather than queued.
        if (!await RefreshViewModelSemaphore.WaitAsync(0, ct))
        {
            return;
        }
        try
        {
            await DetailsSectionRefreshHelper.Default.RunAsync(WorkPackageDetailsViewModel, async sectionCt =>
            {
                var workPackageNumber = await dc
                    .Set<SR>()
                    .Where(sr => sr.Id == WorkPackageId)
                    .Select(sr => sr.Number)
                    .FirstOrDefaultAsync(sectionCt);
                // When no SR row has this id, the number is null and the generic work-package
                // label is shown, and that label is cached too.
                Title = workPackageNumber ?? AppResources.WorkPackage;
                TitleCache.Store<WorkPackageDetailsContainerViewModel>(WorkPackageId, Title);

                await WorkPackageDetailsViewModel.RefreshAsync(dc, sectionCt);
            }, ct);

            // Runs only after the details section above has finished, so both sections share dc in
            // sequence.
            await DetailsSectionRefreshHelper.Default.RefreshAsync(WorkPackageDetailsRelevantDrawingsViewModel, dc, ct);
        }
        finally
        {
            // Runs only on the path that acquired the semaphore, and in finally so a failed or
            // cancelled refresh does not block later ones.
            RefreshViewModelSemaphore.Release();
        }
    }

    public sealed class Parameter : ViewModelBackStackParameter
    {
        public long WorkPackageId { get; init; }
    }
}
