/*
 * Code-behind for the work activity list panel, rewired whenever its view model changes. It keeps
 * two row collections, one built from the model's work activities and one from the custom coloring
 * values, and shows whichever the coloring scheme calls for. The scheme and custom-coloring menus
 * are bound to view-model commands, the custom-field submenu is rebuilt when the field list
 * changes, and hiding the panel invokes the close command.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using DynamicData;
using DynamicData.Binding;
using LordaLin.Imms.Models;
using static LordaLin.Imms.Models.WorkActivityListModel;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Utilities;
using ReactiveUI;
using DrawingCustomColoringOption = LordaLin.Imms.Models.DrawingCustomColoringOption;

namespace LordaLin.Imms.Wpf.View;

[ContentPresentation(ContentId = "NavigationView.WorkActivitySelectorContent")]
public partial class WorkActivityListView : UserControlView<WorkActivityListViewModel>
{
    /// <summary>
    /// Work activity rows, shown for every scheme except Custom.
    /// </summary>
    private readonly IObservableCollection<WorkActivityListItem> workActivities =
        new ObservableCollectionExtended<WorkActivityListItem>();

    /// <summary>
    /// Coloring-value rows, shown only under the Custom scheme.
    /// </summary>
    private readonly IObservableCollection<WorkActivityListItem> customColoringItems =
        new ObservableCollectionExtended<WorkActivityListItem>();

    #region LifeCycle Methods

    public WorkActivityListView()
    {
        InitializeComponent();
        IsVisibleChanged += OnVisibilityChanged;
    }

    #endregion

    #region IDisposable Methods

    public override void Dispose()
    {
        // The constructor attached this handler outside any view-model disposables, so it has to
        // be detached by hand.
        IsVisibleChanged -= OnVisibilityChanged;
        base.Dispose();
    }

    #endregion

    #region ViewLifecycleMixin Methods

    /// <summary>
    /// Every subscription here goes into disposables, and disposing that set ends them. The work
    /// activity pipeline uses Switch, so a replaced WorkActivities collection stops feeding rows
    /// and the new one takes over, with null collections skipped. Both row pipelines bind with a
    /// reset threshold of 25, so a larger batch resets the collection instead of applying its
    /// changes one by one.
    /// </summary>
    protected override void OnViewModelChanged(CompositeDisposable disposables)
    {
        base.OnViewModelChanged(disposables);

        // Blank titles are ignored, so the header keeps its last text.
        ViewModel?
            .WhenAnyValue(x => x.Title)
            .Where(title => !string.IsNullOrWhiteSpace(title))
            .Subscribe(title => Title.Text = title)
            .DisposeWith(disposables);

        // Any change to the custom field list rebuilds the whole custom-field submenu on the UI
        // thread.
        ViewModel?
            .CustomFields.Connect()
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => SetupColoringSchemeOptions())
            .DisposeWith(disposables);

        // sectioned item list building
        ViewModel?
            .WhenAnyValue(vm => vm.Model.WorkActivities)
            .Where(it => it != null)
            .Select(it => it!.AsObservableChangeSet())
            .Switch()
            .Transform(CreateWorkActivityListItem)
            .Bind(workActivities, 25)
            .Subscribe()
            .DisposeWith(disposables);

        // custom coloring items list building
        ViewModel?
            .ColoringValues.Connect()
            .ObserveOn(RxApp.MainThreadScheduler)
            .Transform(CreateColorSchemeListItem)
            .Bind(customColoringItems, 25)
            .Subscribe()
            .DisposeWith(disposables);

        // Both collections stay bound, so switching the scheme only swaps the ItemsSource and
        // rebuilds nothing.
        ViewModel?
            .WhenAnyValue(vm => vm.ColoringScheme)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(scheme => WorkActivityList.ItemsSource = scheme != DrawingColoringScheme.Custom
                ? workActivities : customColoringItems)
            .DisposeWith(disposables);

        // These items get fresh option objects and no subscriptions, so nothing is added to
        // disposables.
        BindCustomColoringOptionMenuItems();
        BindColoringSchemeMenuItems(disposables);
    }

    #endregion

    #region View Methods

    /// <summary>
    /// All Work and By Status leave a custom colouring (ST6); the ticked entry follows the
    /// scheme. A left click on the button opens the same menu as a right click.
    /// </summary>
    private void BindColoringSchemeMenuItems(CompositeDisposable disposables)
    {
        if (ViewModel == null) return;

        AllWorkMenuItem.Command = ViewModel.SetColoringSchemeCommand;
        AllWorkMenuItem.CommandParameter = DrawingColoringScheme.AllWork;

        ByStatusMenuItem.Command = ViewModel.SetColoringSchemeCommand;
        ByStatusMenuItem.CommandParameter = DrawingColoringScheme.ByStatus;

        ViewModel
            .WhenAnyValue(vm => vm.ColoringScheme)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(scheme =>
            {
                // Under Custom, neither entry is ticked.
                AllWorkMenuItem.IsChecked = scheme == DrawingColoringScheme.AllWork;
                ByStatusMenuItem.IsChecked = scheme == DrawingColoringScheme.ByStatus;
            })
            .DisposeWith(disposables);

        ColorSchemeButton.Click += OnColorSchemeButtonClick;
        // Registering the removal in disposables detaches the handler together with the view-model
        // subscriptions.
        Disposable.Create(() => ColorSchemeButton.Click -= OnColorSchemeButtonClick).DisposeWith(disposables);
    }

    private void OnColorSchemeButtonClick(object sender, RoutedEventArgs e)
    {
        if (ColorSchemeButton.ContextMenu is not { } menu) return;

        // Opening the menu through IsOpen sets no placement target, so the button is set to anchor
        // it as a right click would.
        menu.PlacementTarget = ColorSchemeButton;
        menu.IsOpen = true;
    }

    private void BindCustomColoringOptionMenuItems()
    {
        if (ViewModel == null) return;

        DeviceTypeMenuItem.Command = ViewModel.SetCustomColoringOptionCommand;
        // Each item sends a new option that names only its coloring type; custom fields are added
        // separately in SetupColoringSchemeOptions.
        DeviceTypeMenuItem.CommandParameter = new DrawingCustomColoringOption
        {
            ColoringType = DrawingCustomColoringType.DeviceType
        };

        LocationMenuItem.Command = ViewModel.SetCustomColoringOptionCommand;
        LocationMenuItem.CommandParameter = new DrawingCustomColoringOption
        {
            ColoringType = DrawingCustomColoringType.Location
        };

        CategoryMenuItem.Command = ViewModel.SetCustomColoringOptionCommand;
        CategoryMenuItem.CommandParameter = new DrawingCustomColoringOption
        {
            ColoringType = DrawingCustomColoringType.Category
        };
    }

    private void SetupColoringSchemeOptions()
    {
        if (ViewModel == null) return;

        // The submenu is rebuilt from scratch, so removed fields vanish and none are listed twice.
        CustomFieldMenuItem.Items.Clear();

        foreach (var trait in ViewModel.CustomFields.Items)
        {
            // The parameter carries the field itself. The tick is set only here, by comparing the
            // current option's CustomFieldAttributeId with the field Id.
            var menuItem = new MenuItem
            {
                Header = trait.AttributeName,
                Command = ViewModel.SetCustomColoringOptionCommand,
                CommandParameter = new DrawingCustomColoringOption
                {
                    ColoringType = DrawingCustomColoringType.CustomField,
                    CustomField = trait
                },
                IsChecked = ViewModel.CustomColoringOption?.CustomFieldAttributeId == trait.Id
            };

            CustomFieldMenuItem.Items.Add(menuItem);
        }
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// A click runs SetSelectedCustomColoringValueCommand with the row's model; the row itself
    /// watches SelectedModel to bold the chosen value.
    /// </summary>
    private WorkActivityListItem CreateColorSchemeListItem(DrawingCustomColoringValueModel coloringValueModel) =>
        new DrawingCustomColoringValueItem(coloringValueModel, ViewModel!, model =>
                ViewModel?.SetSelectedCustomColoringValueCommand.InvokeCommand(model), coloringValueModel.Indented);

    private WorkActivityListItem CreateWorkActivityListItem(WorkActivityModel model)
    {
        // A model with no WorkActivity value becomes a section header. Otherwise State gets a
        // state row, both template types get a task-template row, and any other type throws.
        return !model.WorkActivity.HasValue ?
            new WorkActivitySectionItem(model, filterModel => ViewModel?.ActivitySelected(filterModel)) :
            model.WorkActivity.Value.GetWorkActivityType() switch
            {
                WorkActivity.Type.State => new WorkActivityStateItem(model, ViewModel!, filterModel => ViewModel?.ActivitySelected(filterModel)),
                WorkActivity.Type.StateTaskTemplate => new WorkActivityTaskTemplateItem(model, ViewModel!, filterModel => ViewModel?.ActivitySelected(filterModel)),
                WorkActivity.Type.TaskTemplate => new WorkActivityTaskTemplateItem(model, ViewModel!, filterModel => ViewModel?.ActivitySelected(filterModel)),
                _ => throw new ArgumentOutOfRangeException()
            };
    }

    #endregion

    #region Other Events

    private void OnVisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        // Becoming visible does nothing; only hiding invokes the close command.
        if (IsVisible) return;
        ViewModel?.CloseWindowCommand.InvokeCommand();
    }

    #endregion
}
