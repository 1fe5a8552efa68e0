/*
 * Shows one photo page. While the view is active, each change to ImagePath or Message shows the
 * image in a zoomable viewport if that file exists on disk; otherwise it shows the message text in
 * its place.
 */
using System.Windows;
using Han.Wpf.ViewportControl;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Utilities;
using ReactiveUI;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace LordaLin.Imms.Wpf.View;

public partial class PhotoPageView
{
    public PhotoPageView()
    {
        InitializeComponent();
        // Zoom is limited to between 1 and 5 times.
        ImageViewport.MinZoom = 1.0;
        ImageViewport.MaxZoom = 5.0;
    }

    protected override void OnActivated(CompositeDisposable disposables)
    {
        base.OnActivated(disposables);
        if (ViewModel is {} viewModel)
        {
            viewModel.WhenAnyValue(vm => vm.ImagePath, vm => vm.Message)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ => UpdateUi())
                .DisposeWith(disposables);
        }
    }

    private void UpdateUi()
    {
        if (ViewModel is null)
        {
            return;
        }
        // A path that is set but points to a missing file falls back to Message, and the viewport
        // is hidden.
        if (ViewModel.ImagePath is { } filePath && File.Exists(filePath))
        {
            PhotoView.Source = ImageHelper.NewBitmapImage(ViewModel!.ImagePath!);
            ImageViewport.Visibility = Visibility.Visible;
            MessageTextBlock.Visibility = Visibility.Collapsed;
        }
        else
        {
            MessageTextBlock.Text = ViewModel.Message;
            MessageTextBlock.Visibility = Visibility.Visible;
            ImageViewport.Visibility = Visibility.Collapsed;
        }
    }
}
