/*
 * Displays a view model's asset list with filter, sort, favourite and create controls, and keeps
 * them in step with the view model through reactive subscriptions. When a view model is attached,
 * the view mirrors its Assets into a local collection that feeds the list box. It also subscribes
 * to view model properties that drive the empty-state text, summary bar, filter buttons, selection
 * clearing, favourite glyph and create button. All subscriptions go into the supplied disposables.
 * Activation restores scroll position, infinite scrolling and the saved selection index. Picking
 * an item sends its Id to the details command.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using DynamicData.Binding;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Extensions;
using LordaLin.Imms.Wpf.Utilities;
using LordaLin.Imms.Wpf.View.Extensions;
using ReactiveUI;
using Telerik.Windows.Input.Touch;
using Telerik.Windows.Controls;
using Telerik.Windows.Data;

namespace LordaLin.Imms.Wpf.View;

/// <summary>
/// Interaction logic for AssetListView.xaml
/// </summary>
[ContentPresentation(ContentId = "NavigationView.NavCenterView", Tag = "CenterFrame")]
public partial class AssetListView : UserControlView<AssetListViewModel>
{
    /// <summary>
    /// Created once and reused as the list's ItemsSource for every view model; OnViewModelChanged
    /// fills it from the view model's Assets.
    /// </summary>
    readonly IObservableCollection<AssetListModel> assets = new ObservableCollectionExtended<AssetListModel>();
    /// <summary>
    /// Compares items by Id, so different instances with the same Id count as one selection; two
    /// nulls also compare equal.
    /// </summary>
    readonly RadListBoxSelectionHandler<AssetListModel> selectionHandler;

    /// <summary>
    /// Stays null until OnViewModelChanged runs with a non-null view model.
    /// </summary>
    Adorner? createButton;

    public AssetListView()
    {
      InitializeComponent();
      selectionHandler = new RadListBoxSelectionHandler<AssetListModel>(AssetList, (x, y) => x?.Id == y?.Id);
      TouchManager.SetScrollViewerSwipeMode(AssetList, ScrollViewerSwipeMode.None);
    }

  /// <inheritdoc />
  protected override void OnViewModelChanged(CompositeDisposable disposables)
    {
      base.OnViewModelChanged(disposables);

      // ObserveOn moves each update onto the UI thread before the view's elements are touched.
      ViewModel?.WhenAnyValue(vm => vm.HasNoAssets)
        .ObserveOn(RxApp.MainThreadScheduler)
        .Subscribe(UpdateUi)
        .DisposeWith(disposables);

      ViewModel?.Assets.BindOnMainThread(assets, disposables);

      AssetList.ItemsSource = assets;

      // Plain assignment replaces the previous handler, so only the current view model receives
      // the details command.
      selectionHandler.SelectionChanged = model =>
      {
        ViewModel?.ShowAssetDetailsCommand.InvokeCommand(model.Id);
      };

      // The eight filter buttons each pair their title stream with a fixed label.
      ViewModel?.WhenAnyValue(vm => vm.UserButtonTitle)
        .SetFilterIsActive(UserFilterButton, "Assigned To", disposables);

      ViewModel?.WhenAnyValue(vm => vm.StatusButtonTitle)
        .SetFilterIsActive(StatusFilterButton, "Status", disposables);

      ViewModel?.WhenAnyValue(vm => vm.UsabilityButtonTitle)
        .SetFilterIsActive(UsabilityFilterButton, "Usability", disposables);

      ViewModel?.WhenAnyValue(vm => vm.ManufacturerButtonTitle)
        .SetFilterIsActive(ManufacturerFilterButton, "Manufacturer", disposables);

      ViewModel?.WhenAnyValue(vm => vm.ModelButtonTitle)
        .SetFilterIsActive(ModelFilterButton, "Model", disposables);

      ViewModel?.WhenAnyValue(vm => vm.ContractButtonTitle)
        .SetFilterIsActive(ContractFilterButton, "Contract", disposables);

      ViewModel?.WhenAnyValue(vm => vm.LocationButtonTitle)
        .SetFilterIsActive(LocationFilterButton, "Location", disposables);

      ViewModel?.WhenAnyValue(vm => vm.ConditionCodeButtonTitle)
        .SetFilterIsActive(ConditionCodeFilterButton, "Condition Code", disposables);

      ViewModel?.WhenAnyValue(vm => vm.SummaryBarModel)
        .ObserveOn(RxApp.MainThreadScheduler)
        .Subscribe(UpdateSummaryBar)
        .DisposeWith(disposables);

      // WhenAnyValue emits the current value on subscribe, so the selection is cleared once on
      // attach and again on every later change of ClearSelection.
      ViewModel?.WhenAnyValue(vm => vm.ClearSelection)
        .ObserveOn(ReactiveUI.RxApp.MainThreadScheduler)
        .Subscribe(_ =>
        {
          if (AssetList is null)
            return;
  
          AssetList.SelectedItem = null;
        })
        .DisposeWith(disposables);


      // The calls above use ?. and do nothing without a view model; everything below dereferences
      // ViewModel directly.
      if (ViewModel is null)
        return;

      this.BindCommand(ViewModel, vm => vm.ShowUserPickerCommand, v => v.UserFilterButton)
        .DisposeWith(disposables);
      
      this.BindCommand(ViewModel, vm => vm.ShowStatusPickerCommand, v => v.StatusFilterButton)
        .DisposeWith(disposables);
      
      this.BindCommand(ViewModel, vm => vm.ShowUsabilityPickerCommand, v => v.UsabilityFilterButton)
        .DisposeWith(disposables);
      
      this.BindCommand(ViewModel, vm => vm.ShowManufacturerPickerCommand, v => v.ManufacturerFilterButton)
        .DisposeWith(disposables);
      
      this.BindCommand(ViewModel, vm => vm.ShowModelPickerCommand, v => v.ModelFilterButton)
        .DisposeWith(disposables);
      
      this.BindCommand(ViewModel, vm => vm.ShowContractPickerCommand, v => v.ContractFilterButton)
        .DisposeWith(disposables);
      
      this.BindCommand(ViewModel, vm => vm.ShowLocationPickerCommand, v => v.LocationFilterButton)
        .DisposeWith(disposables);
      
      this.BindCommand(ViewModel, vm => vm.ShowConditionCodesPickerCommand, v => v.ConditionCodeFilterButton)
        .DisposeWith(disposables);
      
      this.BindCommand(ViewModel, vm => vm.ShowSortPickerCommand, v => v.SortButton)
        .DisposeWith(disposables);

      this.BindCommand(ViewModel, vm => vm.ResetFiltersToDefaultCommand, v => v.ResetFiltersToDefaultButton)
        .DisposeWith(disposables);

      // The favourite button saves this list as a favourite screen, or removes it (ST10).
      this.BindCommand(ViewModel, vm => vm.ToggleAddToFavoritesCommand, v => v.AddToFavoritesButton)
        .DisposeWith(disposables);
      // The initial emission sets the glyph and tooltip at once, so the button matches the stored
      // favourite state before any toggle.
      ViewModel.WhenAnyValue(vm => vm.IsFavorite)
        .ObserveOn(RxApp.MainThreadScheduler)
        .Subscribe(isFavorite =>
        {
          AddToFavoritesGlyph.Glyph = isFavorite ? "\uE735" : "\uE734";
          AddToFavoritesButton.ToolTip = isFavorite ? AppResources.RemoveFromFavorites : AppResources.AddToFavorites;
        })
        .DisposeWith(disposables);
      
      if (ViewModel is null) return;
      // The adorner sits on AssetListGrid and runs the asset creation command.
      createButton = AssetListGrid.AddAdorner(new Adorners.CreateButtonAdorner(AssetListGrid), ViewModel.ShowAssetCreationFormCommand);

      // Collapsed rather than Hidden, so a user who cannot create assets gets no reserved space
      // for the button.
      ViewModel.WhenAnyValue(vm => vm.CanCreateAsset)
        .Select(canCreate => canCreate ? Visibility.Visible : Visibility.Collapsed)
        .ObserveOn(RxApp.MainThreadScheduler)
        .BindTo(createButton, adorner => adorner.Visibility)
        .DisposeWith(disposables);
    }

    /// <inheritdoc />
    protected override void OnActivated(CompositeDisposable disposables)
    {
      base.OnActivated(disposables);

      FilterTabControl.EnableSwipe();
      
      if (ViewModel is null)
        return;

      // Starts from the view model's stored offset and reports later scrolling back through
      // UpdateScrollPosition.
      AssetList.ConfigureScrollViewer(ViewModel.ScrollPosition, ViewModel.UpdateScrollPosition);
      AssetList.ConfigureInfiniteScroll(ViewModel);

      // A negative index means nothing was selected, so for example -1 leaves the list unselected.
      if (ViewModel.SelectedIndex < 0)
        return;

      AssetList.SelectedIndex = ViewModel.SelectedIndex;
    }

    /// <inheritdoc />
    protected override Size MeasureOverride(Size constraint)
    {
      // w is the part of FiltersGrid not taken by the tab control, from the last layout pass. With
      // FiltersGrid 800 and tabs 600, w is 200; a 700 constraint measures the tabs at 500.
      // Math.Max turns a 150 constraint into 0 instead of a negative width.
      var w = FiltersGrid.ActualWidth - FilterTabControl.ActualWidth;
      var size = new Size(Math.Max(constraint.Width - w, 0), FilterTabControl.ActualHeight);
      
      FilterTabControl.Measure(size);

      return base.MeasureOverride(constraint);
    }

    void UpdateUi(bool hasNoAssets)
    {
      // Hidden rather than Collapsed keeps both elements' layout space, so toggling does not shift
      // the surrounding layout.
      TextBoxNoAssets.Visibility = hasNoAssets ? Visibility.Visible : Visibility.Hidden;
      AssetList.Visibility = hasNoAssets ? Visibility.Hidden : Visibility.Visible;
    }

    void UpdateSummaryBar(EntityListSummaryBarModel? summaryBarModel)
    {
      // A null model collapses the bar and leaves the old text in place, unseen, until a new model
      // arrives.
      SummaryBarTextBlock.Visibility = summaryBarModel == null ? Visibility.Collapsed : Visibility.Visible;

      if (summaryBarModel != null)
      {
        SummaryBarTextBlock.Text = summaryBarModel.GetSummaryText();
      }
    }
  }
