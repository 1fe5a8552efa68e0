/*
 * Shows a case's drawings in a single row that opens them. Each time the view model's Model
 * changes, the drawing area is shown or collapsed, the popup list is rebound, and the row's name
 * and optional thumbnail are rebuilt. Clicking the row opens a popup when there are several
 * drawings, or navigates straight to the one display drawing. Picking a popup item closes the
 * popup and navigates to that item. A SerialDisposable keeps only the current display drawing's
 * thumbnail subscription alive, so an older drawing's image updates cannot overwrite the row.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Utilities;
using ReactiveUI;
using Telerik.Windows.Controls;

namespace LordaLin.Imms.Wpf.View;

public sealed partial class CaseDrawingListView : UserControlView<CaseDrawingListViewModel> {
    private const string DrawingImagePlaceholderIconKey = "IconDrawingItemPlaceholder";

    public CaseDrawingListView() {
        InitializeComponent();
    }

    protected override void OnViewModelChanged(CompositeDisposable disposables) {
        base.OnViewModelChanged(disposables);

        // Assigning a new Disposable disposes the previous one. Because the holder is tied to the
        // per-view-model disposables, the last thumbnail subscription also ends when the view
        // model is replaced.
        var thumbnailSubscription = new SerialDisposable().DisposeWith(disposables);

        ViewModel?.WhenAnyValue(vm => vm.Model)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(model => {
                DrawingContent.Visibility = model?.HasDrawings == true ? Visibility.Visible : Visibility.Collapsed;
                DrawingPopupList.ItemsSource = model?.Drawings;
                // Passing null when there are no drawings clears the name, collapses the thumbnail
                // column and drops any thumbnail subscription.
                UpdateDisplayedDrawing(model?.HasDrawings == true ? model : null, thumbnailSubscription);
            })
            .DisposeWith(disposables);
    }

    protected override void OnActivated(CompositeDisposable disposables) {
        base.OnActivated(disposables);
        RadButtonTouchHelper.RegisterButtonTouchEvents(this);
    }

    protected override void OnDeactivated() {
        RadButtonTouchHelper.UnregisterButtonTouchEvents(this);
        base.OnDeactivated();
    }

    private void DrawingButtonOnClick(object sender, RoutedEventArgs e) {
        var model = ViewModel?.Model;
        if (model?.HasDrawings != true) {
            return;
        }

        if (model.HasMultipleDrawings) {
            // The popup is anchored to the bottom of the hosting window, or to this control when
            // it is not inside a window.
            DrawingsPopup.PlacementTarget = (UIElement?)Window.GetWindow(this) ?? this;
            DrawingsPopup.Placement = PlacementMode.Bottom;
            DrawingsPopup.IsOpen = true;
        } else if (model.DisplayDrawing != null) {
            ViewModel?.NavigateDrawingCommand.InvokeCommand(model.DisplayDrawing);
        }
    }

    private void ClosePopupButtonOnClick(object sender, RoutedEventArgs e) {
        DrawingsPopup.IsOpen = false;
    }

    private void DrawingPopupListOnSelectionChanged(object sender, SelectionChangedEventArgs e) {
        var selectedDrawing = e.AddedItems.OfType<CaseDrawingListItemModel>().FirstOrDefault();
        if (selectedDrawing == null) {
            return;
        }

        DrawingsPopup.IsOpen = false;
        // Clearing the selection lets the same item be picked again later. The SelectionChanged
        // event this raises has no added items, so it returns at the null check above.
        DrawingPopupList.SelectedItem = null;

        if (ViewModel != null) {
            ViewModel.NavigateDrawingCommand.InvokeCommand(selectedDrawing);
        }
    }

    private void UpdateDisplayedDrawing(CaseDrawingListModel? model, SerialDisposable thumbnailSubscription) {
        // The old subscription is dropped first, so a drawing that is no longer displayed can't
        // update the image.
        thumbnailSubscription.Disposable = null;
        DrawingName.Text = model?.DisplayRowTitle ?? string.Empty;
        var showThumbnail = model?.ShowsDisplayRowThumbnail ?? false;
        // A zero-width column removes the thumbnail space entirely, and the margin below drops its
        // left gap to match.
        DrawingThumbnailColumn.Width = showThumbnail ? new GridLength(64) : new GridLength(0);
        DrawingThumbnailContainer.Visibility = showThumbnail ? Visibility.Visible : Visibility.Collapsed;
        DrawingName.Margin = showThumbnail ? new Thickness(12, 0, 8, 0) : new Thickness(0, 0, 8, 0);

        var displayDrawing = model?.DisplayDrawing;

        if (!showThumbnail || displayDrawing == null) {
            DrawingThumbnail.Source = null;
            return;
        }

        // The image is set right away, and the subscription then follows later Thumbnail changes
        // on the UI thread.
        SetImage(displayDrawing.Thumbnail);
        thumbnailSubscription.Disposable = displayDrawing
            .WhenAnyValue(item => item.Thumbnail)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(SetImage);
    }

    private void SetImage(byte[]? imageData) {
        // Null or zero-length data falls through to the placeholder icon.
        if (imageData != null && imageData.Length > 0) {
            DrawingThumbnail.Source = ImageHelper.NewBitmapImage(imageData);
            return;
        }

        // If the placeholder resource is not found, the image source is left null.
        var placeholderGeometry = (Geometry?)Application.Current.TryFindResource(DrawingImagePlaceholderIconKey);
        DrawingThumbnail.Source = placeholderGeometry == null
            ? null
            : new DrawingImage(new GeometryDrawing(Brushes.DarkGray, new Pen(), placeholderGeometry));
    }
}
