/*
 * Lets the user pick a production cell, remembers the choice in the user session, and offers the
 * session's cell as a result. Initialize reads the user's assigned cells and all cells through the
 * data executor. It groups them into production lines and fills two lists: one with the lines
 * built from assigned cells, and one with the lines holding none of them. Select, save and close
 * act on SelectedProductionCell and the session, and all four commands share one can-execute
 * subject. Closing goes through the navigator, and Dispose then completes Result with whatever
 * cell the session holds at that moment.
 */
using System.Diagnostics.CodeAnalysis;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using DynamicData;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace LordaLin.Imms.ViewModels;

public partial class ProductionCellsViewModel :
    ViewModel,
    IViewModelWithResult<ProductionCellModel>
{
    /// <summary>
    /// Completed only in Dispose, with the session's cell rather than SelectedProductionCell, so
    /// discarding yields the cell stored before. Asynchronous continuations keep awaiting code from
    /// running inside Dispose.
    /// </summary>
    private readonly TaskCompletionSource<ProductionCellModel?> result =
        new(TaskCreationOptions.RunContinuationsAsynchronously);

    /// <summary>
    /// Passed to every command created in the constructor; nothing here changes its value.
    /// </summary>
    private readonly BehaviorSubject<bool> canExecuteCommands = new(true);

    private readonly IDataActionExecutor dataActionExecutor;
    private readonly IViewModelNavigator navigator;
    private readonly IHasUserSession hasUserSession;

    /// <summary>
    /// Holds only the assigned cells, grouped by line; a line's unassigned cells are not listed
    /// here.
    /// </summary>
    private readonly SourceList<ProductionLineModel> assignedProductionLines = new();
    /// <summary>
    /// Holds only lines in which the user has no assigned cell.
    /// </summary>
    private readonly SourceList<ProductionLineModel> allProductionLines = new();

    public IObservableList<ProductionLineModel> AssignedProductionLines => assignedProductionLines;
    public IObservableList<ProductionLineModel> AllProductionLines => allProductionLines;

    public Task<ProductionCellModel?> Result => result.Task;

    /// <summary>
    /// Has no change notification of its own; views learn of changes through the RefreshUiToggle
    /// flip.
    /// </summary>
    public bool ShowOnlyAssigned { get; private set; }

    /// <summary>
    /// Names the mode a toggle would switch to: ShowAll while only assigned cells are shown.
    /// </summary>
    public string ViewModelName => ShowOnlyAssigned
        ? AppResources.ShowAll
        : AppResources.ShowAssigned;

    /// <summary>
    /// The title of the view model displayed to the user.
    /// </summary>
    [Reactive]
    private string title = AppResources.ProductionCells;

    [Reactive]
    private ProductionCellModel? selectedProductionCell;

    [Reactive]
    private ProductionCellState currentState;

    [Reactive]
    private bool canSave;

    /// <summary>
    /// The value itself means nothing; only the change matters.
    /// </summary>
    [Reactive]
    private bool refreshUiToggle; // used for forcing refresh

    /// <summary>
    /// Gets the command to save the currently selected production cell.
    /// </summary>
    public ReactiveCommand<Unit, Unit> SaveCommand { get; }

    /// <summary>
    /// Gets the command to select a production cell from the available options.
    /// </summary>
    public ReactiveCommand<ProductionCellModel, Unit> SelectCommand { get; }

    /// <summary>
    /// Gets the command to toggle the view mode and display all.
    /// </summary>
    public ReactiveCommand<Unit, Unit> ToggleViewModeCommand { get; }

    /// <summary>
    /// Gets the command to close the current view.
    /// </summary>
    public ReactiveCommand<Unit, Unit> CloseCommand { get; }

    public ProductionCellsViewModel(
        IDataActionExecutor dataActionExecutor,
        IViewModelNavigator navigator,
        IHasUserSession hasUserSession)
    {
        this.dataActionExecutor = dataActionExecutor ?? throw new ArgumentNullException(nameof(dataActionExecutor));
        this.navigator = navigator ?? throw new ArgumentNullException(nameof(navigator));
        this.hasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));

        // Unlike the other commands, saving is also gated on CanSave, observed on the main thread.
        SaveCommand = LockableReactiveCommand.CreateFromLockableTask(
            DoSaveAsync,
            canExecuteCommands,
            this.WhenAnyValue(x => x.CanSave)
                .ObserveOn(RxApp.MainThreadScheduler));

        SelectCommand = LockableReactiveCommand.Create<ProductionCellModel>(
            DoSelectProductionCell, canExecuteCommands);

        ToggleViewModeCommand = LockableReactiveCommand.Create(
            DoToggleViewMode, canExecuteCommands);

        CloseCommand = LockableReactiveCommand.CreateFromLockableTask(
            DoDiscardAsync, canExecuteCommands);
    }

    public override async Task Initialize(CancellationToken ct = default)
    {
        await DoSetupAssignedProductionCells(ct);
    }

    public override void Dispose()
    {
        // TrySetResult lets a repeated Dispose pass without throwing.
        result.TrySetResult(hasUserSession.GetCurrentProductionCell());
        base.Dispose();
    }

    private async Task DoSetupAssignedProductionCells(CancellationToken ct = default)
    {
        await dataActionExecutor.Run(async (dc, ct2) =>
        {
            List<ProductionCellSelection> productionCells;
            // Expects a user session to exist. An unknown user name simply yields no assigned
            // cells.
            var user = await dc.Users.GetUser(hasUserSession.UserSession!.UserName, ct: ct2);
            if (user is not null)
            {
                productionCells = await dc.UserProductionCells
                    .Where(it => it.AssigneeId == user!.Id)
                    .Include(it => it.ProductionCell)
                    .ThenInclude(it => it.ProductionLine)
                    .Select(it => new ProductionCellSelection
                    {
                        Id = it.ProductionCell.Id,
                        Name = it.ProductionCell.Name,
                        ProductionLineId = it.ProductionCell.ProductionLineId,
                        ProductionLineName = it.ProductionCell.ProductionLine!.Name,
                        IsAssigned = true,
                    })
                    .ToListAsync(ct2);
            }
            else
            {
                productionCells = [];
            }

            // Appends every cell with IsAssigned false, so an assigned cell appears twice. Once as
            // assigned, and once as not.
            productionCells = [
                ..productionCells,
                ..await dc.ProductionCells
                    .Select(it => new ProductionCellSelection
                    {
                        Id = it.Id,
                        Name = it.Name,
                        ProductionLineId = it.ProductionLineId,
                        ProductionLineName = it.ProductionLine!.Name,
                    })
                    .ToListAsync(ct2),
            ];

            // Lazy, so it is evaluated again for each Contains call below. A cell without a line
            // id throws here and below.
            var assignedLines = productionCells
                .Where(it => it.IsAssigned)
                .DistinctBy(it => it.ProductionLineId)
                .Select(it => it.ProductionLineId!.Value);

            // Both lists are cleared and refilled through updaters that are disposed when this
            // lambda ends.
            using var updater = assignedProductionLines.CreateDisposableTransactionalUpdater();
            updater.Edit(it => it.Clear());
            updater.Edit(it => it.AddRange(pdi(productionCells.Where(it => it.IsAssigned))));

            using var allUpdater = allProductionLines.CreateDisposableTransactionalUpdater();
            allUpdater.Edit(it => it.Clear());
            allUpdater.Edit(it => it.AddRange(pdi(productionCells.Where(it => !assignedLines.Contains(it.ProductionLineId!.Value)))));
        }, ct);

        // Restored only after both lists are filled, since the check below searches them.
        SelectedProductionCell = hasUserSession.GetCurrentProductionCell();
        if (SelectedProductionCell is not null)
        {
            // Both the assigned and the non-assigned lines are searched here. A remembered cell
            // found in none of them is cleared from the session.
            if (allProductionLines.Items.Concat(assignedProductionLines.Items).SelectMany(it => it.Cells).All(it => it.Id != SelectedProductionCell.Id))
            {
                hasUserSession.ClearCurrentProductionCell();
                SelectedProductionCell = null;
            }
        }
        // Nothing selected starts in CheckIn, and a remembered cell starts in CheckOut.
        SetState(SelectedProductionCell is null);
        // Shows assigned cells only when some exist and the current selection, if any, is among
        // them.
        ShowOnlyAssigned = assignedProductionLines.Count > 0
            && (SelectedProductionCell is null || assignedProductionLines.Items.SelectMany(it => it.Cells).Any(it => it.Id == SelectedProductionCell.Id));

        SetNeedsUiRefresh();
    }

    /// <summary>
    /// Groups by the (line id, line name) pair, in order of first appearance. Each group becomes
    /// one line whose cells keep only id and name; the line id is dropped.
    /// </summary>
    private static List<ProductionLineModel> pdi(IEnumerable<ProductionCellSelection> productionCells)
    {
        return productionCells
            .GroupBy(it => (it.ProductionLineId, it.ProductionLineName))
            .Select(it => new ProductionLineModel
            {
                Name = it.Key.ProductionLineName,
                Cells = it.Select(cell => new ProductionCellModel
                {
                    Id = cell.Id,
                    Name = cell.Name,
                })
                .ToList(),
            })
            .ToList();
    }

    /// <summary>
    /// Handles the saving of the currently selected production cell.
    /// </summary>
    private async Task DoSaveAsync(CancellationToken ct = default)
    {
        // Equality is by Id, through the overloaded operators.
        var existing = hasUserSession.GetCurrentProductionCell();
        if (SelectedProductionCell is not null && SelectedProductionCell != existing)
        {
            // Picking a different cell stores it as the session's cell.
            hasUserSession.SetCurrentProductionCell(SelectedProductionCell);
        }
        else
        {
            // Saving with no selection, or with the cell already stored, clears the session, which
            // acts as a check-out.
            hasUserSession.ClearCurrentProductionCell();
            SelectedProductionCell = null;
        }
        await DoCloseAsync(ct);
    }

    /// <summary>
    /// Selects a production cell as the current cell.
    /// </summary>
    private void DoSelectProductionCell(ProductionCellModel? productionCellModel)
    {
        if (productionCellModel is null)
        {
            return;
        }
        SelectedProductionCell = productionCellModel;
        // CheckIn when the pick differs from the stored cell, and CheckOut when it is the same
        // one.
        SetState(hasUserSession.GetCurrentProductionCell() != SelectedProductionCell);
        SetNeedsUiRefresh();
    }

    /// <summary>
    /// Toggles between displaying only assigned production cells and displaying all.
    /// </summary>
    private void DoToggleViewMode()
    {
        ShowOnlyAssigned = !ShowOnlyAssigned;
        SetNeedsUiRefresh();
    }

    /// <summary>
    /// Handles the discarding of changes and closing of the view.
    /// </summary>
    private async Task DoDiscardAsync(CancellationToken ct = default)
    {
        await DoCloseAsync(ct);
    }

    /// <summary>
    /// Closes the view model.
    /// </summary>
    private async Task DoCloseAsync(CancellationToken ct)
    {
        await navigator.Close(this, ct: ct);
    }

    private void SetState(bool checkIn)
    {
        CurrentState = checkIn
            ? ProductionCellState.CheckIn
            : ProductionCellState.CheckOut;
        SetCanSave();
    }

    private void SetCanSave()
    {
        // Reduces to: a cell is selected, or the state is CheckOut. After initializing with no
        // stored cell, the selection is null and the state is CheckIn, so saving is disabled.
        CanSave = SelectedProductionCell is not null
            || (SelectedProductionCell is null && CurrentState == ProductionCellState.CheckOut);
    }

    private void SetNeedsUiRefresh()
    {
        RefreshUiToggle = !RefreshUiToggle;
    }

    /// <summary>
    /// Flat row from the database queries, before grouping into lines.
    /// </summary>
    private sealed class ProductionCellSelection
    {
        public long Id { get; init; }

        public string Name { get; init; } = null!;

        public long? ProductionLineId { get; init; }

        public string ProductionLineName { get; init; } = null!;

        public bool IsAssigned { get; init; }
    }
}

/// <summary>
/// A line as shown to the user: its name and its cells.
/// </summary>
public sealed class ProductionLineModel
{
    public string Name { get; init; } = null!;
    public List<ProductionCellModel> Cells { get; init; } = null!;
}

/// <summary>
/// Two instances are equal when their Ids match, whatever their names. For the operators, null
/// equals null and nothing else.
/// </summary>
public sealed class ProductionCellModel
{
    public long Id { get; init; }

    public string Name { get; init; } = null!;

    private bool Equals(ProductionCellModel other) => Id == other.Id;

    public override bool Equals(object? obj) =>
        ReferenceEquals(this, obj) || obj is ProductionCellModel other && Equals(other);

    public override int GetHashCode() => Id.GetHashCode();

    public static bool operator ==(ProductionCellModel? left, ProductionCellModel? right) => Equals(left, right);

    public static bool operator !=(ProductionCellModel? left, ProductionCellModel? right) => !Equals(left, right);
}
