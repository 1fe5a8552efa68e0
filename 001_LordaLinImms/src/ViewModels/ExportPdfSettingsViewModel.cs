/*
 * Holds the PDF export settings for drawing-based case and device lists, and the commands that
 * edit them. Activation rebuilds the configuration from the list type, carries over the previous
 * custom-field selection and restores saved values; when devices are selected, it turns on a
 * selected-only items list. Most toggle commands flip one flag on the device-list configuration
 * and request a UI refresh. The paper-size and custom-field commands open an item picker through
 * the navigator, apply the picked ids and save the configuration at once; the toggles do not save.
 */
using System.Diagnostics.CodeAnalysis;
using LordaLin.Imms.Actions;
using LordaLin.Imms.Data;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using ReactiveUI;
using LordaLin.Imms.Utilities.PdfGenerator;
using LordaLin.Imms.Views;

namespace LordaLin.Imms.ViewModels;

public sealed class ExportPdfSettingsViewModel : BaseExportSettingsViewModel
{
    private readonly IViewModelNavigator navigator;
    private readonly IDataActionExecutor dataActionExecutor;

    public ReactiveCommand<Unit, Unit> ShowPaperSizesCommand { get; }
    public ReactiveCommand<Unit, Unit> ToggleOrientationCommand { get; }
    public ReactiveCommand<Unit, Unit> ShowCustomFieldsCommand { get; }
    public ReactiveCommand<Unit, Unit> ToggleQrCodeCommand { get; }
    public ReactiveCommand<Unit, Unit> ToggleUseSidebarCommand { get; }
    public ReactiveCommand<Unit, Unit> ToggleItemsListCommand { get; }
    public ReactiveCommand<Unit, Unit> ToggleLegendCommand { get; }
    public ReactiveCommand<Unit, Unit> ToggleLotoCommand { get; }
    public ReactiveCommand<Unit, Unit> ToggleOnlySelectedItemsCommand { get; }
    public ReactiveCommand<Unit, Unit> ToggleOpenIssuesCommand { get; }
    public ReactiveCommand<Unit, Unit> ToggleSlipSheetCommand { get; }
    public ReactiveCommand<Unit, Unit> ToggleCaseListCommand { get; }

    /// <summary>
    /// Hard cast: this throws InvalidCastException if ExportConfig holds a non-PDF configuration; a
    /// null ExportConfig comes back as null.
    /// </summary>
    public PdfExportConfiguration PdfExportConfig =>
        (PdfExportConfiguration) this.ExportConfig;

    public string AnnotationsLabelValue
    {
        // With three attribute ids chosen this reads "3 " followed by the SelectedLowercase
        // resource; a case-list configuration, or a null or empty selection, gives an empty
        // string.
        get
        {
            if (this.ExportConfig is not PdfExportDeviceListConfiguration config ||
                config.SelectedAttributeIds is not { Count: > 0 })
            {
                return string.Empty;
            }
            return $"{config.SelectedAttributeIds.Count} {AppResources.SelectedLowercase}";
        }
    }

    /// <summary>
    /// Filled in by the container's SetParameter.
    /// </summary>
    public IImmutableStack<ViewModelBackStackEntry> BackStack { get; set; } = null;

    /// <summary>
    /// The two picker commands are built with LockableReactiveCommand from async methods; the
    /// toggles are plain synchronous ReactiveCommands.
    /// </summary>
    public ExportPdfSettingsViewModel(IHasUserSession hasUserSession, IViewModelNavigator navigator,
        IDataActionExecutor dataActionExecutor) : base(hasUserSession)
    {
        this.navigator = navigator ?? throw new ArgumentNullException(nameof(navigator));
        this.dataActionExecutor = dataActionExecutor ?? throw new ArgumentNullException(nameof(dataActionExecutor));
        
        this.ShowPaperSizesCommand = LockableReactiveCommand
            .CreateFromTask(DoShowPaperSizes);
        this.ToggleOrientationCommand = ReactiveCommand
            .Create(DoToggleOrientation);
        this.ShowCustomFieldsCommand = LockableReactiveCommand
            .CreateFromTask(DoShowCustomFields);
        this.ToggleQrCodeCommand = ReactiveCommand
            .Create(DoToggleQrCode);
        this.ToggleUseSidebarCommand = ReactiveCommand
            .Create(DoToggleUseSidebar);
        this.ToggleItemsListCommand = ReactiveCommand
            .Create(DoToggleItemsList);
        this.ToggleLegendCommand = ReactiveCommand
            .Create(DoToggleLegend);
        this.ToggleLotoCommand = ReactiveCommand
            .Create(DoToggleLoto);
        this.ToggleOnlySelectedItemsCommand = ReactiveCommand
            .Create(DoToggleOnlySelectedItems);
        this.ToggleOpenIssuesCommand = ReactiveCommand
            .Create(DoToggleOpenIssues);
        this.ToggleSlipSheetCommand = ReactiveCommand
            .Create(DoToggleSlipSheet);
        this.ToggleCaseListCommand = ReactiveCommand
            .Create(DoToggleCaseList);
    }

    protected override void OnActivated(CompositeDisposable disposables)
    {
        base.OnActivated(disposables);
        
        // (Partial) Export Selection
        var attributeIds = (this.ExportConfig as PdfExportDeviceListConfiguration)
            ?.SelectedAttributeIds;

        // Only the drawing variants are valid here; a plain case or device list throws
        // ArgumentOutOfRangeException.
        this.ExportConfig = this.ExportListType switch
        {
            ExportListType.CaseListWithDrawing => new PdfExportCaseListConfiguration(),
            ExportListType.DeviceListWithDrawing => new PdfExportDeviceListConfiguration
            {
                SelectedAttributeIds = attributeIds
            },
            _ => throw new ArgumentOutOfRangeException(nameof(this.ExportListType))
        };
        this.ExportConfig.Restore(this.HasUserSession);

        if (this.ExportConfig is not PdfExportDeviceListConfiguration config)
        {
            return;
        }
        
        // A null or empty selection gets an empty set, so later IntersectWith and the label work on
        // a real set; only a non-empty selection goes on to selected-only export.
        if (this.SelectedIds is not { Count: > 0 })
        {
            // Empty container for attribute IDs
            config.SelectedAttributeIds = [];
            return;
        }
        
        // (Partial) Export Selection
        config.GenerateItemsList = true;
        config.OnlySelectedItems = true;
        
        // Requests a UI refresh so the forced flags show.
        SetNeedsUiRefresh();
    }

    /// <summary>
    /// Single-value picker seeded with the current paper size; a null navigation result or an empty
    /// pick leaves the paper size unchanged.
    /// </summary>
    private async Task DoShowPaperSizes(CancellationToken ct = default)
    {
        var pickerItems = GetPaperSizes()
            .Select(it => new ItemPickerListViewModel.PickerItem(it.Id, it.Title))
            .ToList();
        
        var parameter = new ItemPickerListViewModel.Parameter
        {
            Title = AppResources.PaperSize,
            SelectedIds = [this.PdfExportConfig.PaperSize.Id],
            Items = pickerItems,
            IsSingleValue = true
        };
        var result = (await this.navigator.Navigate<ItemPickerViewModel, ItemPickerListViewModel.Parameter>(
            parameter, options: new ViewPresenterOptions { Tag = "NavigationProxy" }, ct: ct
        ));
        if (result == null) return;
        var resultIds = await result.Result;
        if (resultIds == null || !resultIds.Any()) return;
        
        // Maps the first picked id back to its PaperSize. First throws if that id is not in
        // PaperSizes.All, so the picker items and this lookup must come from the same list.
        var paperSize = GetPaperSizes().First(it => it.Id == resultIds.First());
        PdfExportConfig.PaperSize = paperSize;
        // Saved at once, unlike the flag toggles below.
        this.ExportConfig.Save(this.HasUserSession);
        SetNeedsUiRefresh();
    }
    
    private static IEnumerable<PaperSize> GetPaperSizes() => PaperSizes.All;

    /// <summary>
    /// The only toggle that acts on any PDF configuration, case list or device list.
    /// </summary>
    private void DoToggleOrientation()
    {
        PdfExportConfig.IsPortrait = !PdfExportConfig.IsPortrait;
        SetNeedsUiRefresh();
    }

    /// <summary>
    /// Device lists only. Loads the custom fields of the selected devices, lists the recently used
    /// ones on top, and opens a picker preselected with the current choice.
    /// </summary>
    private async Task DoShowCustomFields(CancellationToken ct = default)
    {
        if (this.PdfExportConfig is not PdfExportDeviceListConfiguration config)
        {
            return;
        }
        
        // Cancelled through DisposeToken, not the command's ct, so only disposing the view model
        // stops the field lookup.
        var fields = await dataActionExecutor
            .Run(new GetDeviceListCustomFieldsAction
            {
                HasUserSession = HasUserSession,
                DeviceIds = SelectedIds
            }, DisposeToken);
        var pickerItems = fields
            .Select(it => new ItemPickerListViewModel.PickerItem(it.Id, it.AttributeName))
            .ToList();
        // Recent items keep the order of pickerItems, not the order of RecentAttributeIds. With no
        // recent ids the list is empty and both section titles stay empty.
        var recentItems = config.RecentAttributeIds != null
            ? pickerItems
                .Where(it => config.RecentAttributeIds.Contains(it.Id))
                .ToList()
            : new List<ItemPickerListViewModel.PickerItem>();
        // Drops ids of fields the devices no longer have. Example: fields 1, 2, 3 and a stored
        // selection of 2 and 5 leave only 2 preselected. When the configuration already holds a
        // set, that same set is pruned in place.
        var selectedAttributeIds = config.SelectedAttributeIds ?? [];
        var attributeIds = fields.Select(it => it.Id).ToHashSet();
        selectedAttributeIds.IntersectWith(attributeIds);
        
        var parameter = new ItemPickerListViewModel.Parameter
        {
            Title = AppResources.CustomField,
            Items = pickerItems,
            ItemsTitle = recentItems.Count != 0 ? AppResources.All : string.Empty,
            SelectedIds = selectedAttributeIds,
            TopItemsTitle = recentItems.Count != 0 ? AppResources.Recent : string.Empty,
            TopItems = recentItems,
            SelectOnClose = AppDeviceIdiom.IsWindows,
            CanClearValue = AppDeviceIdiom.IsWindows
        };
        var result = (await this.navigator.Navigate<ItemPickerViewModel,
            ItemPickerListViewModel.Parameter>(
            parameter, options: new ViewPresenterOptions { Tag = "NavigationProxy" },
            ct: ct
        ));
        if (result == null) return;
        var resultIds = await result.Result;
        
        // Whatever the picker returns replaces the selection and updates the recent ids before the
        // configuration is saved.
        config.SelectedAttributeIds = resultIds;
        config.UpdateRecentAttributeIds(resultIds);
        this.ExportConfig.Save(this.HasUserSession);
        SetNeedsUiRefresh();
    }

    /// <summary>
    /// This toggle and the ones after it, except DoToggleCaseList, return without change unless the
    /// configuration is for a device list.
    /// </summary>
    private void DoToggleQrCode()
    {
        if (PdfExportConfig is not PdfExportDeviceListConfiguration config) return;
        
        config.GenerateQrCode = !config.GenerateQrCode;
        SetNeedsUiRefresh();
    }

    private void DoToggleUseSidebar()
    {
        if (PdfExportConfig is not PdfExportDeviceListConfiguration config) return;
        
        config.UseSidebar = !config.UseSidebar;
        SetNeedsUiRefresh();
    }

    private void DoToggleItemsList()
    {
        if (PdfExportConfig is not PdfExportDeviceListConfiguration config) return;
        
        config.GenerateItemsList = !config.GenerateItemsList;
        // Switching the items list off also clears OnlySelectedItems; switching it back on does
        // not restore it.
        if (!config.GenerateItemsList)
        {
            config.OnlySelectedItems = false;
        }
        SetNeedsUiRefresh();
    }

    private void DoToggleLegend()
    {
        if (PdfExportConfig is not PdfExportDeviceListConfiguration config) return;
        
        config.GenerateLegend = !config.GenerateLegend;
        SetNeedsUiRefresh();
    }

    private void DoToggleLoto()
    {
        if (PdfExportConfig is not PdfExportDeviceListConfiguration config) return;
        
        config.GenerateLoto = !config.GenerateLoto;
        SetNeedsUiRefresh();
    }

    private void DoToggleOnlySelectedItems()
    {
        if (PdfExportConfig is not PdfExportDeviceListConfiguration config) return;
        
        config.OnlySelectedItems = !config.OnlySelectedItems;
        SetNeedsUiRefresh();
    }

    private void DoToggleOpenIssues()
    {
        if (PdfExportConfig is not PdfExportDeviceListConfiguration config) return;
        
        config.GenerateOpenIssues = !config.GenerateOpenIssues;
        SetNeedsUiRefresh();
    }

    private void DoToggleSlipSheet()
    {
        if (PdfExportConfig is not PdfExportDeviceListConfiguration config) return;
        
        config.GenerateSlipSheet = !config.GenerateSlipSheet;
        SetNeedsUiRefresh();
    }

    /// <summary>
    /// Counterpart of the device-list toggles: acts only on a case-list configuration.
    /// </summary>
    private void DoToggleCaseList()
    {
        if (PdfExportConfig is not PdfExportCaseListConfiguration config) return;
        
        config.GenerateCaseList = !config.GenerateCaseList;
        SetNeedsUiRefresh();
    }
}
