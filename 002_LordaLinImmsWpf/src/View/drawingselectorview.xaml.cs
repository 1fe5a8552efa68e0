/*
 * Drives the drawing selector. The view model's DrawingSets change set is projected on the UI
 * thread into DrawingSetItem wrappers, and each wrapper in turn projects its set's items into
 * DrawingItem wrappers; both the outline list and the drawing list show the same wrapper list. A
 * selection in the outline, a pick in the location list and a click on a drawing each become an
 * integer index passed to a view model command, so those indexes rely on the bound lists keeping
 * the view model's order. Search text reaches FilterDrawingSetsCommand after a 100 ms pause in
 * typing, and edit mode, favourites and the location panel follow view model properties. Every
 * subscription, including those the wrappers make, goes into the one disposables set passed to
 * OnViewModelChanged.
 */
using DynamicData;
using DynamicData.Binding;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Utilities;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Telerik.Windows.Controls;

namespace LordaLin.Imms.Wpf.View;

[ContentPresentation(ContentId = "NavigationView.NavCenterView", Tag = "CenterFrame")]
public partial class DrawingSelectorView : UserControlView<DrawingListViewModel>
{
	/// <summary>
	/// Both OutlineListBox and DrawingSetListBox show this collection, so an item selected in the
	/// outline is the very object to scroll to in the drawing list.
	/// </summary>
	private readonly IObservableCollection<DrawingSetItem> drawingSets = new ObservableCollectionExtended<DrawingSetItem>();

	/// <summary>
	/// Main-thread copy of the chosen set's locations; one index addresses it and the view model's
	/// Locations.
	/// </summary>
	private readonly IObservableCollection<LocationListModel> locations = new ObservableCollectionExtended<LocationListModel>();

	public DrawingSelectorView()
	{
		this.InitializeComponent();
	}

	protected override void OnViewModelChanged(CompositeDisposable disposables)
	{
		base.OnViewModelChanged(disposables);

		if (ViewModel is null)
		{
			return;
		}

		ViewModel
		.DrawingSets
		.Connect()
		.ObserveOn(RxApp.MainThreadScheduler)
		.Transform(model =>
		{
			// Each wrapper adds its subscriptions to this view's disposables, so they last until
			// the view model changes, not until the set leaves the change set.
			return new DrawingSetItem(model, OnDrawingItemClick, ViewModel.WhenAnyValue(vm => vm.IsInEditMode), disposables);
		})
		.Bind(drawingSets)
		.Subscribe()
		.DisposeWith(disposables);

		// When HasInvalidSystem is true, the search box and its clear button are hidden; when it
		// is false, both are shown.
		ViewModel
		.WhenAnyValue(vm => vm.HasInvalidSystem)
		.Select(hasInvalidSystem => hasInvalidSystem ? Visibility.Collapsed : Visibility.Visible)
		.ObserveOn(RxApp.MainThreadScheduler)
		.Subscribe(visible =>
		{
			SearchTextBox.Visibility = visible;
			ClearSearchButton.Visibility = visible;
		})
		.DisposeWith(disposables);

		// Each keystroke restarts a 100 ms timer. Only after typing pauses is the box's text read,
		// and it is read after ObserveOn so the read happens on the UI thread. For example, typing
		// "abc" quickly sends the single query "abc".
		Observable
		.FromEventPattern<System.Windows.Controls.TextChangedEventArgs>(SearchTextBox, "TextChanged")
		.Throttle(TimeSpan.FromMilliseconds(100))
		.ObserveOn(RxApp.MainThreadScheduler)
		.Select(_ => SearchTextBox.Text)
		.Subscribe(query =>
		{
			ViewModel.FilterDrawingSetsCommand.InvokeCommand(query);
		})
		.DisposeWith(disposables);

		// Clearing raises TextChanged, so the empty query reaches FilterDrawingSetsCommand through
		// the throttled pipeline above.
		ClearSearchButton.Click += (_, _) =>
		{
			SearchTextBox.Clear();
		};

		OutlineListBox.ItemsSource = drawingSets;
		DrawingSetListBox.ItemsSource = drawingSets;

		// A set's locations (listed once a set is picked in the outline); picking one narrows the
		// set to the drawings at that location.
		ViewModel.Locations.BindOnMainThread(locations, disposables);
		LocationListBox.ItemsSource = locations;
		// The panel shows only while the view model holds at least one location; a count of 0
		// collapses it.
		ViewModel.Locations.CountChanged
		.ObserveOn(RxApp.MainThreadScheduler)
		.Subscribe(count => LocationsPanel.Visibility = count > 0 ? Visibility.Visible : Visibility.Collapsed)
		.DisposeWith(disposables);

		// Edit mode files drawings under locations (each drawing then offers "Move to location").
		this.BindCommand(ViewModel, vm => vm.ToggleEditModeCommand, v => v.EditLocationsButton)
		.DisposeWith(disposables);
		// IsChecked is a nullable bool, so the flag is cast to bool? before it is assigned.
		this.OneWayBind(ViewModel, vm => vm.IsInEditMode, v => v.EditLocationsButton.IsChecked, inEditMode => (bool?)inEditMode)
		.DisposeWith(disposables);
		this.OneWayBind(ViewModel, vm => vm.CanEditLocation, v => v.EditLocationsButton.Visibility,
			canEdit => canEdit ? Visibility.Visible : Visibility.Collapsed)
		.DisposeWith(disposables);

		// Saves the drawing list as a favourite screen, or removes it.
		this.BindCommand(ViewModel, vm => vm.ToggleAddToFavoritesCommand, v => v.AddToFavoritesButton)
		.DisposeWith(disposables);
		ViewModel
		.WhenAnyValue(vm => vm.IsFavorite)
		.ObserveOn(RxApp.MainThreadScheduler)
		.Subscribe(isFavorite =>
		{
			// The tooltip names the action the next press takes: remove when the list is already a
			// favourite, add otherwise. The glyph switches on the same flag.
			AddToFavoritesGlyph.Glyph = isFavorite ? "\uE735" : "\uE734";
			AddToFavoritesButton.ToolTip = isFavorite ? AppResources.RemoveFromFavorites : AppResources.AddToFavorites;
		})
		.DisposeWith(disposables);
	}

	/// <summary>
	/// Reads the list from sender, so only a RadListBox sender is handled. The selection acts as a
	/// one-shot click: the index is forwarded and the list scrolled, and then the selection is
	/// cleared.
	/// </summary>
	private void OnOutlineItemClick(object sender, SelectionChangedEventArgs args)
	{
		if (sender is not RadListBox outlineListBox)
		{
			return;
		}

		// The picked set's locations are listed below the drawings; the index is the same in the
		// view model's DrawingSets.
		if (outlineListBox.SelectedIndex >= 0)
		{
			ViewModel?.DrawingSetClickCommand.InvokeCommand(outlineListBox.SelectedIndex);
		}

		if (outlineListBox.SelectedItem is { } selectedSet)
		{
			// ScrollIntoView takes the item (the same DrawingSetItem sits in both lists), not its
			// index.
			DrawingSetListBox.ScrollIntoView(selectedSet);
		}
		// Clearing runs this handler again with SelectedIndex -1 and no SelectedItem, which both
		// checks skip. It also means picking the same set again raises SelectionChanged once more.
		outlineListBox.SelectedItem = null;
	}

	private void OnLocationItemClick(object sender, SelectionChangedEventArgs args)
	{
		if (LocationListBox.SelectedIndex < 0)
		{
			return;
		}

		// Unlike the outline, the selection is left in place, so picking the location that is
		// already selected raises no new SelectionChanged.
		ViewModel?.LocationClickCommand.InvokeCommand(LocationListBox.SelectedIndex);
	}

	/// <summary>
	/// Edit mode: lists the locations; picking one files the drawing under it. Locations the user
	/// may not edit are shown disabled.
	/// </summary>
	private void OnFileUnderLocationClick(object sender, RoutedEventArgs args)
	{
		// Marked handled first, so the routed event stops here even when the method returns early.
		args.Handled = true;
		if (sender is not FrameworkElement { Tag: DrawingItem drawingItem } button || ViewModel is null)
		{
			return;
		}

		// A new menu is built from the current Locations on each click, so it shows every location
		// added or removed since the last opening.
		var menu = new ContextMenu { PlacementTarget = button };
		var locationIndex = 0;
		foreach (var location in ViewModel.Locations.Items)
		{
			// Copied into a local for each pass so each Click lambda keeps its own position.
			// Without the copy, every lambda would see locationIndex's final value, for example 3
			// for three locations.
			var index = locationIndex++;
			var menuItem = new MenuItem { Header = location.FullName, IsEnabled = location.CanEdit };
			// Sends the location's position in Locations together with the drawing's id.
			menuItem.Click += (_, _) => ViewModel?.UpdateLocationDrawingCommand.InvokeCommand((index, drawingItem.DrawingId));
			menu.Items.Add(menuItem);
		}

		// PlacementTarget is set, so the menu opens at the button that was pressed.
		menu.IsOpen = true;
	}

	/// <summary>
	/// Called back by DrawingItem with the set model and the item's position in that set; a null
	/// model sends nothing.
	/// </summary>
	private void OnDrawingItemClick(SetListModelBase? model, int selectedIndex)
	{
		if (model is not null)
		{
			ViewModel?
			.DrawingSetDrawingClickCommand
			.InvokeCommand((model, selectedIndex));
		}
	}
}

/// <summary>
/// Display wrapper for one set. Its name is copied once, and DrawingItems follows the set's
/// SetListItemModels on the UI thread.
/// </summary>
internal sealed class DrawingSetItem
{
	public string Name { get; }
	public IObservableCollection<DrawingItem> DrawingItems { get; } = new ObservableCollectionExtended<DrawingItem>();

	/// <summary>
	/// isInEditMode and disposables are passed unchanged to every DrawingItem, so all items share
	/// one edit-mode stream and one lifetime.
	/// </summary>
	public DrawingSetItem(SetListModelBase model, Action<SetListModelBase, int> onDrawingItemClicked, IObservable<bool> isInEditMode, CompositeDisposable disposables)
	{
		if (model is null)
		{
			throw new ArgumentNullException(nameof(model));
		}

		Name = model.Name;

		model
		.SetListItemModels
		.Connect()
		.ObserveOn(RxApp.MainThreadScheduler)
		.Transform(setItemModel =>
		{
			return new DrawingItem(model, setItemModel, onDrawingItemClicked, isInEditMode, disposables);
		})
		.Bind(DrawingItems)
		.Subscribe()
		.DisposeWith(disposables);
	}

}

internal sealed partial class DrawingItem : ReactiveObject
{
	/// <summary>
	/// Keys are looked up in the application resources; each must name a Geometry, or no
	/// placeholder image is set.
	/// </summary>
	private const string DrawingImagePlaceholderIconKey = "IconDrawingItemPlaceholder";
	private const string ItemListIconKey = "IconList";
	private readonly Action<SetListModelBase, int> onDrawingItemClicked;
	private readonly SetListModelBase setModel;
	private readonly SetListItemModelBase setItemModel;

	/// <summary>
	/// The source generator turns these fields into the Image, Name, Label, ActiveLocksText and
	/// IsFilingVisible properties, which raise change notifications.
	/// </summary>
	[Reactive] private System.Windows.Media.ImageSource image;
	[Reactive] private string name;
	[Reactive] private string label;
	[Reactive] private string activeLocksText;
	[Reactive] private bool isFilingVisible;
	public ReactiveCommand<Unit, Unit> DrawingItemClickCommand { get; }

	/// <summary>
	/// The drawing's id, as UpdateLocationDrawingCommand takes it.
	/// </summary>
	public long DrawingId => setItemModel.Id;

	public DrawingItem(SetListModelBase setModel, SetListItemModelBase setItemModel, Action<SetListModelBase, int> onDrawingItemClicked, IObservable<bool> isInEditMode, CompositeDisposable disposables)
	{
		this.setModel = setModel ?? throw new ArgumentNullException(nameof(setModel));
		this.setItemModel = setItemModel ?? throw new ArgumentNullException(nameof(setItemModel));
		this.onDrawingItemClicked = onDrawingItemClicked;

		DrawingItemClickCommand = ReactiveCommand.Create(HandleDrawingItemClick);
		Name = this.setItemModel.Name;

		// Only a drawing can be filed under a location, and only in edit mode.
		isInEditMode
		.ObserveOn(RxApp.MainThreadScheduler)
		.Subscribe(inEditMode => IsFilingVisible = inEditMode && setItemModel is DrawingListItemModel)
		.DisposeWith(disposables);

		// Only drawings get a thumbnail, a recently updated label and lock text; other set items
		// keep the list icon and have no label.
		if (setItemModel is DrawingListItemModel drawingModel)
		{
			// The placeholder is set first so that something shows until a non-null thumbnail
			// arrives; SetImage then replaces it, while an empty array leaves it in place.
			SetImagePlaceholder(DrawingImagePlaceholderIconKey);

			Label = drawingModel.GetRecentlyUpdatedString();
			ActiveLocksText = drawingModel.GetActiveLocksString();
			drawingModel
			.WhenAnyValue(m => m.Thumbnail)
			.Where(thumbnail => thumbnail is not null)
			.Subscribe(SetImage)
			.DisposeWith(disposables);

			// WhenAnyValue emits the current count as soon as it is subscribed, so the lock text
			// set just above is computed once more and then again on each change.
			drawingModel
			.WhenAnyValue(m => m.ActiveLockCount)
			.ObserveOn(RxApp.MainThreadScheduler)
			.Subscribe(_ =>
			{
				ActiveLocksText = drawingModel.GetActiveLocksString();
			})
			.DisposeWith(disposables);
		}
		else
		{
			SetImagePlaceholder(ItemListIconKey);
		}
	}

	private void HandleDrawingItemClick()
	{
		// The position is looked up at click time rather than stored, so it follows reorders of
		// the set; for example, an item now in third place gives 2. An item no longer in the set
		// throws instead of sending -1.
		int index = setModel.SetListItemModels.Items.IndexOf(setItemModel);
		if (index < 0)
		{
			throw new IndexOutOfRangeException(nameof(index));
		}

		onDrawingItemClicked?.Invoke(setModel, index);
	}

	private void SetImage(byte[]? imageData)
	{
		if (imageData is null || imageData.Length == 0)
		{
			return;
		}

		Image = ImageHelper.NewBitmapImage(imageData);
	}

	private void SetImagePlaceholder(string key)
	{
		// TryFindResource gives null for a missing key, and any resource that is not a Geometry is
		// ignored, so Image stays as it was.
		if (Application.Current.TryFindResource(key) is System.Windows.Media.Geometry iconDrawing)
		{
			// The geometry is filled dark gray, with a default Pen as its outline.
			Image = new System.Windows.Media.DrawingImage(new System.Windows.Media.GeometryDrawing(System.Windows.Media.Brushes.DarkGray, new System.Windows.Media.Pen(), iconDrawing));
		}
	}
}
