/*
 * Shows a device's details as rows driven by the view model. When a non-null Model arrives, it
 * sets the section header and fills each row, collapsing rows that have no value or a false flag.
 * Changes to DrawingListModel separately drive the drawings row and its popup list. Commands are
 * bound to the row controls, and every subscription is tied to the disposables passed in. A
 * drawings click opens the popup when there are several drawings or navigates straight away when
 * there is one, and picking an item in the popup navigates to it.
 */
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using LordaLin.Imms.Models;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.View.Layouts;
using ReactiveUI;
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Telerik.Windows.Controls;

namespace LordaLin.Imms.Wpf.View;

public partial class DeviceDetailsView : UserControlView<DeviceDetailsViewModel>
{
	public DeviceDetailsView()
	{
		InitializeComponent();
	}

	protected override void OnViewModelChanged(System.Reactive.Disposables.CompositeDisposable disposables)
	{
		base.OnViewModelChanged(disposables);

		// A null model is filtered out, so the rows keep their last values. Updates are moved to
		// the UI thread because they touch controls.
		ViewModel?.WhenAnyValue(vm => vm.Model)
			.Where(model => model is not null)
			.ObserveOn(RxApp.MainThreadScheduler)
			.Subscribe(model => { SectionHeader.SetHeader(model!.SectionHeader); UpdateUi(model); })
			.DisposeWith(disposables);

		// Unlike Model, null passes through here, and UpdateDrawingUi treats it as having no
		// drawings.
		ViewModel?.WhenAnyValue(vm => vm.DrawingListModel)
			.ObserveOn(RxApp.MainThreadScheduler)
			.Subscribe(UpdateDrawingUi)
			.DisposeWith(disposables);

		// Binding needs a view model, so with none only the drawings and model subscriptions are
		// skipped, through the null-conditional calls above.
		if (ViewModel is not null)
		{
			this.BindCommand(
					ViewModel,
					vm => vm.ShowStatusCommand,
					v => v.StatusButton)
				.DisposeWith(disposables);

			this.BindCommand(
					ViewModel,
					vm => vm.ShowLocationCommand,
					v => v.LocationButtonContainer)
				.DisposeWith(disposables);

			this.BindCommand(
					ViewModel,
					vm => vm.ShowCustomFieldsCommand,
					v => v.DetailsLayout)
				.DisposeWith(disposables);

			this.BindCommand(
					ViewModel,
					vm => vm.ShowComponentsCommand,
					v => v.ComponentsLayout)
				.DisposeWith(disposables);

			this.BindCommand(
					ViewModel,
					vm => vm.ShowConnectionsCommand,
					v => v.ConnectionsLayout)
				.DisposeWith(disposables);

			this.BindCommand(
					ViewModel,
					vm => vm.ShowParentDeviceCommand,
					v => v.TerminationParentContainer)
				.DisposeWith(disposables);

			this.BindCommand(
					ViewModel,
					vm => vm.ShowConnectedToDeviceCommand,
					v => v.TerminationConnectedToContainer)
				.DisposeWith(disposables);

			this.BindCommand(
					ViewModel,
					vm => vm.ShowGoToOptionsCommand,
					v => v.GoToLayout)
				.DisposeWith(disposables);

			this.BindCommand(
					ViewModel,
					vm => vm.ShowAccModelCommand,
					v => v.AccModelButton)
				.DisposeWith(disposables);

			this.BindCommand(
					ViewModel,
					vm => vm.ShowRefreshInfoCommand,
					v => v.RefreshStatusButton)
				.DisposeWith(disposables);

			// The refresh status text is the button's caption.
			this.OneWayBind(
					ViewModel,
					vm => vm.RefreshStatusText,
					v => v.RefreshStatusButton.Content)
				.DisposeWith(disposables);
		}
	}

	/// <summary>
	/// Gives a details row its name and value and shows it only when it is visible and has a value.
	/// </summary>
	private static void SetEntry(DetailsEntryLayout entry, string name, string? value, bool isVisible = true)
	{
		// A null value is stored as empty text. A value of null or "  " collapses the row even
		// when isVisible is true.
		entry.EntryName = name;
		entry.EntryValue = value ?? string.Empty;
		entry.Visibility = isVisible && !string.IsNullOrWhiteSpace(value)
			? System.Windows.Visibility.Visible
			: System.Windows.Visibility.Collapsed;
	}

	private static System.Windows.Visibility ToVisibility(bool isVisible)
		=> isVisible ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;

	/// <summary>
	/// Fills the device's rows from the model; a row whose fact is missing, or whose flag says no,
	/// is collapsed.
	/// </summary>
	private void UpdateUi(DeviceDetailsModel model)
	{
		SetEntry(StatusEntry, AppResources.Status, model.Status);
		// The status button follows its row, so it is hidden whenever the status is blank.
		StatusButton.Visibility = StatusEntry.Visibility;
		SetEntry(TypeEntry, AppResources.Type, model.Type);
		SetEntry(DescriptionEntry, AppResources.Description, model.Description);
		// BuildId is turned into text before the check, so the row shows whenever ShowBuildId is
		// true and that text is not blank.
		SetEntry(BuildIdEntry, AppResources.BuildId, model.BuildId.ToString(), model.ShowBuildId);

		// Location is set directly rather than through SetEntry, so a null name is stored as is.
		// The row is still hidden when the name is blank.
		LocationButtonContainer.EntryName = AppResources.Location;
		LocationButtonContainer.EntryValue = model.LocationName;
		LocationButtonContainer.Visibility = ToVisibility(!string.IsNullOrWhiteSpace(model.LocationName));

		// Both termination rows share one flag, and each container copies its entry's visibility.
		SetEntry(TerminationParentEntry, AppResources.Parent, model.TerminationParent, model.ShouldDisplayTerminationInfo);
		TerminationParentContainer.Visibility = TerminationParentEntry.Visibility;
		SetEntry(TerminationConnectedToEntry, AppResources.ConnectedTo, model.TerminationConnectedTo, model.ShouldDisplayTerminationInfo);
		TerminationConnectedToContainer.Visibility = TerminationConnectedToEntry.Visibility;

		DetailsLayout.EntryName = AppResources.Details;
		DetailsLayout.Visibility = ToVisibility(model.HasCustomFields);
		GoToLayout.EntryName = "Go to";
		GoToLayout.Visibility = ToVisibility(model.CanGoTo);
		// Components text goes into Content while connections text goes into EntryName. Each row's
		// visibility comes from its Has flag, not from whether the text is empty.
		ComponentsLayout.Content = model.ComponentsText;
		ComponentsLayout.Visibility = ToVisibility(model.HasComponents);
		ConnectionsLayout.EntryName = model.ConnectionsText;
		ConnectionsLayout.Visibility = ToVisibility(model.HasConnections);
		AccModelButton.EntryName = AppResources.ViewIn3D;
		AccModelButton.Visibility = ToVisibility(model.HasAccModel);
	}

	private void UpdateDrawingUi(DeviceDrawingListModel? model)
	{
		DrawingsButton.Visibility = model?.HasDrawings == true
			? System.Windows.Visibility.Visible
			: System.Windows.Visibility.Collapsed;

		// The list source is set before the early return, so a null model clears the popup list.
		DrawingsPopupList.ItemsSource = model?.Drawings;

		if (model?.HasDrawings != true)
		{
			// Closing the popup keeps it from staying open over a list that no longer has
			// drawings.
			DrawingsPopup.IsOpen = false;
			DrawingsLabel.Content = null;
			DrawingsValueTextBlock.Visibility = System.Windows.Visibility.Collapsed;
			DrawingsMoreIcon.Visibility = System.Windows.Visibility.Collapsed;
			return;
		}

		DrawingsLabel.Content = model.DetailsRowLabel;
		DrawingsValueTextBlock.FullText = model.DetailsRowValue ?? string.Empty;

		// With several drawings, the label takes the LabelPrimary resource at full opacity. With
		// one, the local foreground is cleared so the inherited one applies, and the label is
		// dimmed to 0.6.
		if (model.HasMultipleDrawings)
		{
			DrawingsLabel.SetResourceReference(Control.ForegroundProperty, "LabelPrimary");
			DrawingsLabel.Opacity = 1d;
		}
		else
		{
			DrawingsLabel.ClearValue(Control.ForegroundProperty);
			DrawingsLabel.Opacity = 0.6d;
		}

		// The value text shows only for a single drawing, but the more icon shows whenever there
		// is at least one drawing.
		DrawingsValueTextBlock.Visibility = model.HasSingleDrawing
			? System.Windows.Visibility.Visible
			: System.Windows.Visibility.Collapsed;
		DrawingsMoreIcon.Visibility = System.Windows.Visibility.Visible;
	}

	private void DrawingsButtonOnClick(System.Object sender, System.Windows.RoutedEventArgs e)
	{
		// Reads the current DrawingListModel rather than the one last rendered.
		DeviceDrawingListModel? model = ViewModel?.DrawingListModel;
		if (model?.HasDrawings != true)
		{
			return;
		}

		if (model.HasMultipleDrawings)
		{
			// The popup is centred over the owning window, or over this view when it has no
			// window.
			DrawingsPopup.PlacementTarget = (System.Windows.UIElement?)System.Windows.Window.GetWindow(this) ?? this;
			DrawingsPopup.Placement = PlacementMode.Center;
			DrawingsPopup.IsOpen = true;
			return;
		}

		DeviceDetailsViewModel? deviceDetailsViewModel = ViewModel;
		if (deviceDetailsViewModel is null)
		{
			return;
		}

		// In the single-drawing case, DisplayDrawing is taken as non-null. Subscribe is what runs
		// the ReactiveCommand's execution.
		deviceDetailsViewModel.NavigateDrawingCommand.Execute(model.DisplayDrawing!)
			.Subscribe();
	}

	private void ClosePopupButtonOnClick(System.Object sender, System.Windows.RoutedEventArgs e)
	{
		DrawingsPopup.IsOpen = false;
	}

	private void DrawingsPopupListOnSelectionChanged(System.Object sender, SelectionChangedEventArgs e)
	{
		// Only the first added item of the drawing type is used, so a change with no added items
		// is ignored.
		DeviceGoToDrawingItemModel? drawing = e.AddedItems.OfType<DeviceGoToDrawingItemModel>().FirstOrDefault();
		if (drawing is null)
		{
			return;
		}

		DrawingsPopup.IsOpen = false;
		// Clearing the selection lets the same drawing be picked again. It raises SelectionChanged
		// with no added items, which the null check ignores.
		DrawingsPopupList.SelectedItem = null;

		DeviceDetailsViewModel? deviceDetailsViewModel = ViewModel;
		if (deviceDetailsViewModel is null)
		{
			return;
		}

		deviceDetailsViewModel.NavigateDrawingCommand.Execute(drawing)
			.Subscribe();
	}
}
