/*
 * Overlay driven by IsActive. Activation shows it at once with the spinner hidden, and the spinner
 * appears only if the overlay is still active after a one-second delay, so short loads never flash
 * it. One CancellationTokenSource field tracks the pending delay; starting a new delay or hiding
 * the overlay cancels and disposes it. Unloading collapses the overlay but leaves IsActive as it
 * is, so loading again shows the overlay if IsActive is still true.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Wpf.View.Layouts;

public partial class LoadingOverlayLayout : UserControl
{
    private const int LoadingIndicatorDelayMilliseconds = 1000;
    private CancellationTokenSource loadingIndicatorTokenSource;

    public static readonly DependencyProperty IsActiveProperty =
        DependencyProperty.Register(
            "IsActive",
            typeof(bool),
            typeof(LoadingOverlayLayout),
            new PropertyMetadata(false, OnIsActiveChanged));

    public bool IsActive
    {
        get => (bool)GetValue(IsActiveProperty);
        set => SetValue(IsActiveProperty, value);
    }

    public LoadingOverlayLayout()
    {
        InitializeComponent();
        Visibility = Visibility.Collapsed;
        Loaded += OnLoaded;
        Unloaded += OnUnloaded;
    }

    private static void OnIsActiveChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((LoadingOverlayLayout)d).OnIsActiveChanged((bool)e.NewValue);
    }

    private void OnIsActiveChanged(bool isActive)
    {
        if (isActive)
        {
            ShowOverlay();
        }
        else
        {
            HideOverlay();
        }
    }

    private void ShowOverlay()
    {
        Visibility = System.Windows.Visibility.Visible;
        Spinner.Visibility = System.Windows.Visibility.Collapsed;
        StartLoadingIndicatorDelay();
    }

    private void HideOverlay()
    {
        CancelLoadingIndicatorDelay();
        Spinner.Visibility = System.Windows.Visibility.Collapsed;
        Visibility = System.Windows.Visibility.Collapsed;
    }

    private void StartLoadingIndicatorDelay()
    {
        // Cancels any earlier pending delay first, so only the latest activation can reveal the
        // spinner.
        CancelLoadingIndicatorDelay();
        loadingIndicatorTokenSource = new CancellationTokenSource();
        ShowLoadingIndicatorAsync(loadingIndicatorTokenSource.Token).RunAndForget();
    }

    private void CancelLoadingIndicatorDelay()
    {
        if (loadingIndicatorTokenSource == null)
        {
            return;
        }

        loadingIndicatorTokenSource.Cancel();
        loadingIndicatorTokenSource.Dispose();
        loadingIndicatorTokenSource = null;
    }

    private async Task ShowLoadingIndicatorAsync(CancellationToken ct)
    {
        try
        {
            // Cancelling during the delay throws OperationCanceledException, which is caught
            // below. If IsActive turns false after 400 ms the spinner never shows; if it stays
            // true for 1500 ms the spinner shows at about 1000 ms.
            await Task.Delay(LoadingIndicatorDelayMilliseconds, ct);
            if (ct.IsCancellationRequested)
            {
                return;
            }

            // Runs on the dispatcher thread, which owns Spinner. The checks are repeated there
            // because the overlay may be deactivated between the end of the delay and this
            // callback.
            await Dispatcher.BeginInvoke(new System.Action(() =>
            {
                if (ct.IsCancellationRequested || !IsActive)
                {
                    return;
                }

                Spinner.Visibility = System.Windows.Visibility.Visible;
            }));
        }
        catch (OperationCanceledException)
        {
            // Loading done before delay elapsed; suppress spinner
        }
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        // Restores the overlay after an unload collapsed it while IsActive stayed true, which also
        // restarts the one-second delay.
        if (IsActive && Visibility != System.Windows.Visibility.Visible)
        {
            ShowOverlay();
        }
    }

    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
        CancelLoadingIndicatorDelay();
        Spinner.Visibility = System.Windows.Visibility.Collapsed;
        Visibility = System.Windows.Visibility.Collapsed;
    }
}
