/*
 * Hosts the case detail child views in a tab control. The Details tab always comes first, followed
 * by work tickets, tasks, time and material and updates as the view model's flags allow. While
 * active, the view watches those flags and rebuilds the tabs only when their combination, the
 * structure key, changes. It also watches each tab title and renames the matching header in place.
 * Child views are created on the first rebuild and reused by later ones. Deactivation empties the
 * tab control and clears the cached views and the key, so the next activation builds everything
 * afresh.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Controls;
using LordaLin.Imms.Wpf.Extensions;
using LordaLin.Imms.Wpf.Utilities;
using LordaLin.Imms.Wpf.View.Layouts;
using ReactiveUI;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Map;

namespace LordaLin.Imms.Wpf.View;

/// <summary>
/// A view for 'CaseDetailsTab'
/// </summary>
[ContentPresentation(ContentId = "NavigationView.NavRightView", Tag = "RightFrame")]
public partial class CaseDetailsTabContainerView : UserControlView<CaseDetailsTabContainerViewModel>
{
	/// <summary>
	/// The flag combination from the last rebuild. Null means nothing is built yet, so the first
	/// flag emission always triggers a rebuild.
	/// </summary>
	private string? currentTabStructureKey;
	/// <summary>
	/// The cached child views are filled by EnsureTabViews and reset to null in OnDeactivated.
	/// </summary>
	private CaseDetailsContainerView? caseDetailsContainerView;
	private CaseWorkTicketListView? caseWorkTicketListView;
	private CaseTaskListView? caseTaskListView;
	private CaseDetailsTimeAndMaterialView? caseDetailsTimeAndMaterialView;
	private CaseUpdateListView? caseUpdateListView;

	/// <summary>
	/// Tab items
	/// </summary>
	private readonly List<RadTabItem> tabItems = [];

	public CaseDetailsTabContainerView()
	{
		InitializeComponent();
	}

	protected override void OnViewModelChanged(CompositeDisposable disposables)
	{
		base.OnViewModelChanged(disposables);
		if (ViewModel == null)
		{
			return;
		}

		// The zoom button goes into the toolbar's extra button slot only when the view model has a
		// zoom menu.
		if (ViewModel.HasZoomMenu)
		{
			Toolbar.AdditionalButtonsContainer.Content = new ToolbarButton
			{
				Icon = (System.Windows.Media.Geometry)System.Windows.Application.Current.TryFindResource("MagnifyPlus")!,
				ClickCommand = ViewModel.ZoomHereCommand,
			};
		}

		ConfigureToolbar();
	}

	protected override void OnActivated(CompositeDisposable disposables)
	{
		base.OnActivated(disposables);
		if (ViewModel is { } viewModel)
		{
			// WhenAnyValue emits the current values on subscribe, so this subscription also builds
			// the initial tabs.
			viewModel.WhenAnyValue(
					it => it.ShouldShowTasks,
					it => it.ShouldShowWorkTickets,
					it => it.ShouldShowTimeAndMaterials,
					it => it.ShouldShowUpdates,
					it => it.HasTabs)
				.ObserveOn(RxApp.MainThreadScheduler)
				.Subscribe(_ => UpdateTabsIfStructureChanged())
				.DisposeWith(disposables);
		}

		if (ViewModel is { } viewModelTask)
		{
			// Skip(1) drops the title emitted on subscribe, because UpdateTabs already uses the
			// current title when it builds the tab. Only later title changes rename a header.
			viewModelTask.WhenAnyValue(it => it.TaskTabTitle)
				.Skip(1)
				.ObserveOn(RxApp.MainThreadScheduler)
				.Subscribe(UpdateTabHeader)
				.DisposeWith(disposables);
		}

		if (ViewModel is { } viewModelWorkTicket)
		{
			viewModelWorkTicket.WhenAnyValue(it => it.WorkTicketTabTitle)
				.Skip(1)
				.ObserveOn(RxApp.MainThreadScheduler)
				.Subscribe(UpdateTabHeader)
				.DisposeWith(disposables);
		}

		if (ViewModel is { } viewModelTimeAndMaterial)
		{
			viewModelTimeAndMaterial.WhenAnyValue(it => it.TimeAndMaterialTabTitle)
				.Skip(1)
				.ObserveOn(RxApp.MainThreadScheduler)
				.Subscribe(UpdateTabHeader)
				.DisposeWith(disposables);
		}

		if (ViewModel is { } viewModelUpdate)
		{
			viewModelUpdate.WhenAnyValue(it => it.UpdatesTabTitle)
				.Skip(1)
				.ObserveOn(RxApp.MainThreadScheduler)
				.Subscribe(UpdateTabHeader)
				.DisposeWith(disposables);
		}

		if (ViewModel is not null)
		{
			// When the sidebar width changes, the tab strip is measured again.
			ViewModel.SidebarWidthChanged = () =>
			{
				TabControl.UpdateTabStripMeasure();
			};
		}

        RadTabControlTouchHelper.RegisterTouchEvents(TabControl);
        RadTabControlTouchHelper.EnableSwipe(TabControl);
        TabControl.SelectionChanged += (sender, args) =>
		{
			// The selected index is stored in the view model, and UpdateTabs reads it back after
			// each rebuild.
			ViewModel?.UpdateCurrentTabPosition(((RadTabControl)sender).SelectedIndex);
		};
	}

	protected override void OnDeactivated()
	{
		RadTabControlTouchHelper.UnregisterTouchEvents(TabControl);
		// After this reset, the next activation recreates the child views and rebuilds the tabs,
		// since the key is null again.
		TabControl.Items.RemoveAll();
		currentTabStructureKey = null;
		caseDetailsContainerView = null;
		caseWorkTicketListView = null;
		caseTaskListView = null;
		caseDetailsTimeAndMaterialView = null;
		caseUpdateListView = null;
		tabItems.Clear();
		base.OnDeactivated();
	}

	/// <summary>
	/// Update the tabs based on available data
	/// </summary>
	private void UpdateTabs()
	{
		// The Disposed check stops a rebuild after the view model's metadata is marked disposed.
		if (ViewModel == null || ((IViewModel)ViewModel).Metadata.Disposed)
		{
			return;
		}

		EnsureTabViews();

		tabItems.Clear();
		// Tabs are added in a fixed order: Details, work tickets, tasks, time and material,
		// updates. The order of the flags decides the position of each tab.
		tabItems.Add(new RadTabItem { Header = AppResources.Details, Content = caseDetailsContainerView! });
		if (ViewModel.ShouldShowWorkTickets)
		{
			tabItems.Add(new RadTabItem { Header = ViewModel.WorkTicketTabTitle, Content = caseWorkTicketListView! });
		}

		if (ViewModel.ShouldShowTasks)
		{
			tabItems.Add(new RadTabItem { Header = ViewModel.TaskTabTitle, Content = caseTaskListView! });
		}

		if (ViewModel.ShouldShowTimeAndMaterials)
		{
			tabItems.Add(new RadTabItem { Header = ViewModel.TimeAndMaterialTabTitle, Content = caseDetailsTimeAndMaterialView! });
		}

		if (ViewModel.ShouldShowUpdates)
		{
			tabItems.Add(new RadTabItem { Header = ViewModel.UpdatesTabTitle, Content = caseUpdateListView! });
		}

		TabControl.Items.RemoveAll();
		TabControl.Items.AddRange(tabItems);
		// The stored tab position is turned into an index using the number of tabs just added.
		TabControl.SelectedIndex = ViewModel.CurrentTabPosition.GetTabPosition(TabControl.Items.Count);
		TabControl.UpdateHeaderElementVisibility(ViewModel.HasTabs);

		if (!ViewModel.HasTabs)
		{
			return;
		}

		// Touch handling is unregistered and registered again after the items are replaced. This
		// step is skipped when HasTabs is false.
		RadTabControlTouchHelper.UnregisterTouchEvents(TabControl);
		RadTabControlTouchHelper.RegisterTouchEvents(TabControl);
	}

	private void UpdateTabsIfStructureChanged()
	{
		if (ViewModel == null || ((IViewModel)ViewModel).Metadata.Disposed)
		{
			return;
		}

		// For example, with work tickets and updates shown and tabs enabled, the key is
		// "True|False|False|True|True". Only a different key causes a rebuild.
		var nextTabStructureKey = BuildTabStructureKey();
		if (currentTabStructureKey == nextTabStructureKey)
		{
			return;
		}

		currentTabStructureKey = nextTabStructureKey;
		UpdateTabs();
	}

	/// <summary>
	/// Create the child views if needed and assign their view models.
	/// </summary>
	private void EnsureTabViews()
	{
		if (ViewModel == null || ((IViewModel)ViewModel).Metadata.Disposed)
		{
			return;
		}

		caseDetailsContainerView ??= new CaseDetailsContainerView();
		caseDetailsContainerView.ViewModel = ViewModel.CaseDetailsContainerViewModel;

		caseWorkTicketListView ??= new CaseWorkTicketListView();
		caseWorkTicketListView.ViewModel = ViewModel.CaseWorkTicketListViewModel;

		caseTaskListView ??= new CaseTaskListView();
		caseTaskListView.ViewModel = ViewModel.CaseTaskListViewModel;

		caseDetailsTimeAndMaterialView ??= new CaseDetailsTimeAndMaterialView();
		caseDetailsTimeAndMaterialView.ViewModel = ViewModel.CaseDetailsTimeAndMaterialViewModel;

		caseUpdateListView ??= new CaseUpdateListView();
		caseUpdateListView.ViewModel = ViewModel.CaseUpdateListViewModel;
	}

	private void UpdateTabHeader(string? newTabTitle)
	{
		if (ViewModel == null || tabItems.Count == 0)
		{
			return;
		}

		// For example, the title "Tasks (3)" gives the name "Tasks ", which matches a header such
		// as "Tasks (2)", and that header becomes "Tasks (3)". A null title, or one starting with
		// '(', gives an empty name and nothing changes. The first header starting with the name
		// wins.
		var tabName = newTabTitle?.Split('(').First();
		if (string.IsNullOrEmpty(tabName))
		{
			return;
		}

		var tabItem = tabItems.FirstOrDefault(it => (it.Header as string)?.StartsWith(tabName) == true);
		if (tabItem == null)
		{
			return;
		}

		tabItem.Header = newTabTitle;
	}

	private string BuildTabStructureKey()
	{
		if (ViewModel == null)
		{
			return string.Empty;
		}

		return string.Join(
			separator: "|",
			ViewModel.ShouldShowWorkTickets,
			ViewModel.ShouldShowTasks,
			ViewModel.ShouldShowTimeAndMaterials,
			ViewModel.ShouldShowUpdates,
			ViewModel.HasTabs
		);
	}

	private void ConfigureToolbar()
	{
		// The create-another icon comes from the category type through the converter. It is set
		// only when a category type exists and the create case item should be shown.
		if (ViewModel is { CategoryType: not null, ShouldDisplayCreateCaseMenuItem: true })
		{
			Toolbar.CreateAnotherIcon.IconGeometry = (System.Windows.Media.Geometry)new MaintenanceCategoryTypeToIconConverter()
				.Convert(ViewModel?.CategoryType, typeof(System.Windows.Media.Geometry), null, System.Globalization.CultureInfo.CurrentCulture);
		}
	}
}
