/*
 * Row models the home screen binds to its tiles: each tile pairs a count already formatted as
 * text, a tile color string and the command a tap runs. Cases and work tickets repeat the due
 * today, past due and all open trio per contract. Every property except
 * HomeScreenCasesItem.IsExpanded is init-only, so new figures mean building a new item.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using ReactiveUI;
using System.Reactive;
using System.Windows.Input;
using System.Reactive.Linq;

namespace LordaLin.Imms.ViewModels;

public sealed class HomeScreenDailyReportItem
{
    public string Name { get; init; }

    public string Value { get; init; }

    public string TileColor { get; init; }

    public ICommand Command { get; init; }

    public object CommandParameter { get; init; }
}

public sealed class HomeScreenCasesItem
{
    public string DisplayName { get; init; }
    public bool IsExpandable { get; init; }
    /// <summary>
    /// The one property that can change after creation; nothing here raises change notification, so
    /// a view bound to it is not told when it is set.
    /// </summary>
    public bool IsExpanded { get; set; }
    public long ContractSyncId { get; init; }
    public HomeScreenViewModel.HomeScreenContractCategoryModel Model { get; init; }

    public string DueTodayCount { get; init; }
    public string DueTodayTileColor { get; init; }
    public ICommand DueTodayCommand { get; init; }

    public string PastDueCount { get; init; }
    public string PastDueTileColor { get; init; }
    public ICommand PastDueCommand { get; init; }

    public string AllOpenCount { get; init; }
    public string AllOpenTileColor { get; init; }
    public ICommand AllOpenCommand { get; init; }

    public ICommand ToggleCommand { get; init; }
}

public sealed class HomeScreenWorkTicketsItem
{
    public long ContractId { get; init; }

    public string ContractName { get; init; }

    public string DueTodayCount { get; init; }
    public string DueTodayTileColor { get; init; }
    public ICommand DueTodayCommand { get; init; }

    public string PastDueCount { get; init; }
    public string PastDueTileColor { get; init; }
    public ICommand PastDueCommand { get; init; }

    public string AllOpenCount { get; init; }
    public string AllOpenTileColor { get; init; }
    public ICommand AllOpenCommand { get; init; }
}

public sealed class HomeScreenInProgressTaskItem
{
    public long TaskTemplateTypeId { get; init; }

    public string TaskName { get; init; }

    /// <summary>
    /// Text like the other counts here, so the value is formatted before the item is built.
    /// </summary>
    public string Count { get; init; }
    public string TileColor { get; init; }
    public ICommand Command { get; init; }
}
