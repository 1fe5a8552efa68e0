/*
 * Shows a modal window hosting the barcode scanner control and returns the first barcode it reads,
 * trimmed. ShowDialog blocks until the window closes, so the returned task is always already
 * finished: it holds the text if a barcode was found and is cancelled otherwise.
 */
using System.Windows;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;
using LordaLin.Imms.Wpf.Controls;
using Telerik.Windows.Controls;

namespace LordaLin.Imms.Wpf.Utilities;

public sealed class WinBarcodeScanner : IBarcodeScanner
{
    public Task<string?> Scan(IViewPresenterOptions? options = default, CancellationToken ct = default)
    {
        var tcs = new TaskCompletionSource<string?>();

        var win = new Window
        {
            Owner = ApplicationExtensions.GetActiveWindow(Application.Current),
            WindowStartupLocation = WindowStartupLocation.CenterOwner,
            Height = 600,
            Width = 800,
            MinHeight = 300,
            MinWidth = 300,
            ShowInTaskbar = false,
            Title = "Barcode Scanner"
        };

        win.SetResourceReference(Window.BackgroundProperty, "PageBackgroundBrush");

        var scanner = new BarcodeScanner();
        scanner.BarcodeFound += (sender, args) =>
        {
            // TrySetResult keeps only the first barcode. The close is queued on the dispatcher
            // rather than done inside the event handler.
            tcs.TrySetResult(args.Text?.Trim());
            win.Dispatcher.BeginInvoke(() => win.Close());

        };
        win.Content = scanner;

        win.ShowDialog();

        if(!tcs.Task.IsCompleted)
        {
            tcs.TrySetCanceled();
        }

        return tcs.Task;
    }

    /// <summary>
    /// Does nothing; the scan ends only when its window closes.
    /// </summary>
    public Task Cancel(CancellationToken ct = default) => Task.CompletedTask;
}
