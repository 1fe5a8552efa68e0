/*
 * Pages through the view model's page view models, each wrapped in a PhotoPageView shown by a
 * pager. The page index flows both ways. CurrentPageIndex moves the pager, and pager changes,
 * touch swipes and left-button drags report a new index through UpdatePageIndex. Swipes and drags
 * wrap around at both ends. Gesture handlers are attached on activation and removed on
 * deactivation, and command bindings are disposed with the activation.
 */
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Utilities;
using ReactiveUI;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;
using Telerik.Windows.Controls;
using Telerik.Windows.Data;
using Telerik.Windows.Input.Touch;

namespace LordaLin.Imms.Wpf.View;

[WindowPresentation(WindowId = "PhotoWindow", OwnerId = "MainWindow")]
public sealed partial class PhotoWindow
{
    /// <summary>
    /// A touch swipe must move more than 100 units horizontally in either direction to change the
    /// page.
    /// </summary>
    private const double OffsetThreshold = 100;
    /// <summary>
    /// A left-button drag must move more than 80 units horizontally from the press point to change
    /// the page.
    /// </summary>
    private const double MousePositionOffset = 80;
    /// <summary>
    /// Press point of the current drag; it is cleared after a page change, so one drag turns at
    /// most one page until the next press.
    /// </summary>
    private Point? lastMousePosition;

    public PhotoWindow()
    {
        InitializeComponent();
    }

    protected override void OnActivated(CompositeDisposable disposables)
    {
        base.OnActivated(disposables);
        if (ViewModel is null)
        {
            return;
        }
        // The page views are built once per activation from PageViewModels as they are at that
        // moment.
        Pager.Source = new QueryableCollectionView(ViewModel.PageViewModels
            .Select(it => new PhotoPageView { ViewModel = it })
            .ToArray()
        );
        // The Where filter skips MoveToPage when the pager already shows the index, such as after
        // the pager itself reported the change.
        ViewModel.WhenAnyValue(vm => vm.CurrentPageIndex)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Where(index => Pager.PageIndex != index)
            .Subscribe(index =>
            {
                Pager.MoveToPage(index);
            })
            .DisposeWith(disposables);
        Pager.PageIndexChanged += (sender, args) =>
        {
            ViewModel.UpdatePageIndex(args.NewPageIndex);
        };
        // With zero or one page the pager is hidden.
        Pager.Visibility = ViewModel.PageViewModels.Count <= 1 ? Visibility.Collapsed : Visibility.Visible;
        TouchManager.AddSwipeEventHandler(ContentContainer, OnGallerySwipe);
        ContentContainer.PreviewMouseDown += OnMouseDown;
        ContentContainer.PreviewMouseMove += OnMouseMove;
        // The button bar appears if either editing or sharing is allowed.
        DockPanel.Visibility = ViewModel.IsEditable || ViewModel.IsShareable ? Visibility.Visible : Visibility.Collapsed;
        // Edit is the only way to the photo editor; Cancel closes the viewer without a photo to edit.
        this.BindCommand(ViewModel, vm => vm.EditCommand, v => v.EditButton)
            .DisposeWith(disposables);
        this.BindCommand(ViewModel, vm => vm.ShareCommand, v => v.ShareButton)
            .DisposeWith(disposables);
        this.BindCommand(ViewModel, vm => vm.CloseCommand, v => v.CancelButton)
            .DisposeWith(disposables);
    }
    
    protected override void OnDeactivated()
    {
        TouchManager.RemoveSwipeEventHandler(ContentContainer, OnGallerySwipe);
        ContentContainer.PreviewMouseDown -= OnMouseDown;
        ContentContainer.PreviewMouseMove -= OnMouseMove;
        base.OnDeactivated();
    }

    private void OnGallerySwipe(object sender, SwipeEventArgs args)
    {
        args.Handled = true;
        SwipePage(args.HorizontalChange);
    }

    /// <summary>
    /// Examples: -150 goes to the previous page, 150 goes to the next page, and 50 or exactly 100
    /// changes nothing.
    /// </summary>
    private void SwipePage(double horizontalOffset)
    {
        if (horizontalOffset < -OffsetThreshold)
        {
            SwipePageLeft();
            return;
        }
        if (horizontalOffset > OffsetThreshold)
        {
            SwipePageRight();
        }
    }

    private void OnMouseDown(object sender, MouseButtonEventArgs args)
    {
        lastMousePosition = args.GetPosition(this);
    }
    
    private void OnMouseMove(object sender, MouseEventArgs args)
    {
        // Example: after a press at X=200, a move to X=290 passes 280 and goes to the previous
        // page, while a move to X=110 passes 120 and goes to the next page.
        if (args.LeftButton == MouseButtonState.Pressed && lastMousePosition.HasValue)
        {
            var point = args.GetPosition(this);
            if (point.X > lastMousePosition.Value.X + MousePositionOffset)
            {
                SwipePageLeft();
                lastMousePosition = null;
            }
            else if (point.X < lastMousePosition.Value.X - MousePositionOffset)
            {
                SwipePageRight();
                lastMousePosition = null;
            }
        }
        args.Handled = true;
    }

    private void SwipePageLeft()
    {
        // Wraps from the first page to the last; with 4 pages, index 0 becomes 3.
        var index = ViewModel!.CurrentPageIndex - 1;
        if (index < 0)
        {
            index = ViewModel.PageViewModels.Count - 1;
        }
        ViewModel.UpdatePageIndex(index);
    }

    private void SwipePageRight()
    {
        // Wraps from the last page to the first; with 4 pages, index 3 becomes 0.
        var index = ViewModel!.CurrentPageIndex + 1;
        if (index >= ViewModel.PageViewModels.Count)
        {
            index = 0;
        }
        ViewModel.UpdatePageIndex(index);
    }
}
