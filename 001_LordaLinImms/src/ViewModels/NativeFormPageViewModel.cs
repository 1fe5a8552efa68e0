/*
 * Represents one page of a native entity form, given the shared form model and a zero-based page
 * index, and exposes that page's custom field groups. While the view is active, it watches each
 * group's IsVisible and flips RefreshUiToggle on the main thread so that bound UI re-evaluates. A
 * thumbnail event from the event bus does the same. The page registers with the event bus in the
 * constructor and unregisters in Dispose. CreateCaseAsync opens a case editor for a field inside a
 * data action. When the editor returns a value, it raises the model's related case count and marks
 * the field as having a case.
 */
using Microsoft.EntityFrameworkCore;
using System.Collections.Immutable;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using LordaLin.Imms.Data;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;
using ReactiveUI.SourceGenerators;

namespace LordaLin.Imms.ViewModels;

public sealed partial class NativeFormPageViewModel : ViewModelWithBackStack<ViewModelBackStackParameter>
{
    // Needed after rotation to set content to previous scroll offset.
    public float? PreviousScrollOffset { get; set; }

    private readonly IDataActionExecutor dataActionExecutor;
    private readonly IEventBus eventBus;
    [Reactive] private EntityNativeFormModel model;

    // Triggers UI refresh by toggling of UI elements that are bound to this property.
    [Reactive] private bool refreshUiToggle;

    // Form display type: regular data-form vs wizard
    public FormDisplayType DisplayType { get; }

    public ICustomFieldFileManager CustomFieldFileManager { get; }
    public ITimeZoneOffsetProvider TimeZoneOffsetProvider { get; }
    public IAutoCompleteProvider AutoCompleteProvider { get; }
    public int Page { get; }
    [Reactive] private bool isVisible = true;

    // This is a combined visibility that consider other fields that might have hidden this one
    public void UpdateVisibility()
    {
        // The page is visible if any group on it is visible or, on the last page only, if the
        // model's additional data is visible. For example, a last page whose groups are all hidden
        // still shows when IsAdditionalDataVisible is true.
        IsVisible = Model.PageGroups(Page).Any(it => it.IsVisible) ||
                    (IsLastPage() && Model.IsAdditionalDataVisible);
    }

    public NativeFormPageViewModel(
        EntityNativeFormModel model,
        IDataActionExecutor dataActionExecutor,
        IEventBus eventBus,
        IViewModelNavigator navigator,
        ICustomFieldFileManager customFieldFileManager,
        ITimeZoneOffsetProvider timeZoneOffsetProvider,
        IAutoCompleteProvider autoCompleteProvider,
        FormDisplayType displayType,
        int page) : base(navigator)
    {
        ArgumentNullException.ThrowIfNull(model);
        ArgumentNullException.ThrowIfNull(dataActionExecutor);
        ArgumentNullException.ThrowIfNull(eventBus);
        ArgumentNullException.ThrowIfNull(customFieldFileManager);
        ArgumentNullException.ThrowIfNull(timeZoneOffsetProvider);
        ArgumentNullException.ThrowIfNull(autoCompleteProvider);

        Model = model;
        this.dataActionExecutor = dataActionExecutor;
        this.eventBus = eventBus;
        CustomFieldFileManager = customFieldFileManager;
        TimeZoneOffsetProvider = timeZoneOffsetProvider;
        AutoCompleteProvider = autoCompleteProvider;
        DisplayType = displayType;
        Page = page;

        // Paired with the Unsubscribe in Dispose. The [Subscribe] handler below receives events
        // only between these two calls.
        eventBus.Subscribe(this);
    }

    protected override void OnActivated(CompositeDisposable disposables)
    {
        base.OnActivated(disposables);
        var customFieldGroups = PageGroups();
        foreach (CustomFieldGroup customFieldGroup in customFieldGroups)
        {
            // ObserveOn moves the toggle onto the main thread, whichever thread changes IsVisible.
            // Each subscription is tied to the disposables passed in, so it is released with them.
            customFieldGroup.WhenAnyValue(it => it.IsVisible)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ => RefreshUiToggle = !RefreshUiToggle)
                .DisposeWith(disposables);
        }
    }

    public override void Dispose()
    {
        eventBus.Unsubscribe(this);
        base.Dispose();
    }

    public IList<CustomFieldGroup> PageGroups()
    {
        return Model.PageGroups(Page);
    }

    public bool IsLastPage()
    {
        // Page is compared with the last map index. For example, with three entries only page 2 is
        // last.
        return Page == Model.PageGroupMap.Count - 1;
    }

    public async Task CreateCaseAsync(CustomField customField, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(customField);
        // The executor supplies the DbContext and the token given to the lambda, and that lambda
        // token is the one used for the database and navigation calls.
        await dataActionExecutor.Run(async (dc, ct) =>
            {
                await DoCreateCaseAsync(dc, customField, ct);
            },
            ct
        );
    }

    private async Task DoCreateCaseAsync(
        DbContext dc,
        CustomField customField,
        CancellationToken ct)
    {
        // Either value may be null. A missing device gives an empty device id list, and a missing
        // task gives no related task id.
        Data.Entities.Device? device = await Model.Entity.GetDeviceAsync(dc, ct);
        Data.Entities.Task? task = await Model.Entity.GetTaskAsync(dc, ct);

        // Auto-generate name
        string name = await Model.Entity.GetFormNameAsync(dc, ct) + ". " + customField.TypeAttributeModel.Attribute.Name;
        // With form name "Inspection" and attribute "Pressure", the name is "Inspection.
        // Pressure". A first value of "High" extends it to "Inspection. Pressure: High". A null or
        // empty first value adds nothing.
        var defaultValue = customField.Values.FirstOrDefault()?.StringValue();
        if (!string.IsNullOrEmpty(defaultValue))
        {
            name += ": " + defaultValue;
        }

        CaseUpdateViewModel? created = await Navigator.Navigate<CaseUpdateViewModel, BaseUpdateViewModel.Parameter>(new()
        {
            CaseDeviceIds = device != null ? [device.Id] : [],
            RelatedTaskId = task?.Id,

            RelatedFormFieldId = customField.TypeAttributeModel.Attribute.Id,

            Name = name,
            ShouldNavigateToObject = false,

            ViewPresenterTag = nameof(TaskFormViewModel),
            BackStack = AppDeviceIdiom.IsAndroidPhone
                ? ToBackStack()
                : ImmutableStack<ViewModelBackStackEntry>.Empty
        }, ViewPresenterOptionsProvider.GetOptions(nameof(TaskFormViewModel)), ct);

        // Awaiting created.Result waits for the editor to finish. A null view model or a result
        // without a value leaves the model and field untouched.
        if (created != null && (await created.Result).HasValue)
        {
            Model.RelatedOpenCasesCount += 1;
            customField.HasRelatedCase = true;
            Model.SetNeedsUiRefresh();
        }
    }

    // Note - needed by the toolbar camera
    [Subscribe]
    private void OnThumbnailCreatedComplete(ThumbnailsCreatedEvent @event)
    {
        Model?.SetNeedsUiRefresh();
        // Flipping the value is what raises the change notification; the value itself carries no
        // meaning.
        RefreshUiToggle = !RefreshUiToggle;
    }
}
