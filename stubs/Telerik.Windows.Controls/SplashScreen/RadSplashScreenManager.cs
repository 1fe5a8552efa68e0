// Stand-in for Telerik's RadSplashScreenManager: shows the splash (image, text, progress) in a borderless window on its own UI thread.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Telerik.Windows.Controls.SplashScreen;

namespace Telerik.Windows.Controls;

public static class RadSplashScreenManager
{
    private static Window? window;
    private static Dispatcher? dispatcher;

    public static object SplashScreenDataContext { get; set; } = new SplashScreenDataContext();

    public static bool IsSplashScreenActive => window != null;

    public static void Show()
    {
        if (dispatcher != null)
            return;
        var context = (SplashScreenDataContext)SplashScreenDataContext;
        using var ready = new ManualResetEventSlim();
        var thread = new Thread(() =>
        {
            var panel = new StackPanel { Margin = new Thickness(24) };
            if (context.ImagePath != null)
                panel.Children.Add(new Image { Source = new BitmapImage(new Uri(context.ImagePath)), Stretch = context.ImageStretch, Width = context.ImageWidth, Height = context.ImageHeight });
            // Each value is copied into the controls once, here, so changing the data context
            // later leaves the splash as it was, unlike Telerik's splash screen, which binds to
            // it.
            panel.Children.Add(new ContentControl { Content = context.Content, HorizontalAlignment = context.HorizontalContentAlignment, Margin = new Thickness(0, 12, 0, 0) });
            if (context.IsProgressBarVisible)
                panel.Children.Add(new ProgressBar { IsIndeterminate = context.IsIndeterminate, Height = 4, Margin = new Thickness(0, 12, 0, 0) });
            panel.Children.Add(new ContentControl { Content = context.Footer, HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(0, 12, 0, 0) });
            window = new Window
            {
                Content = panel,
                WindowStyle = WindowStyle.None,
                ResizeMode = ResizeMode.NoResize,
                SizeToContent = SizeToContent.WidthAndHeight,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                ShowInTaskbar = false,
                Topmost = true,
            };
            dispatcher = Dispatcher.CurrentDispatcher;
            window.Show();
            ready.Set();
            Dispatcher.Run();
        });
        thread.SetApartmentState(ApartmentState.STA);
        thread.IsBackground = true;
        thread.Start();
        ready.Wait();
    }

    public static void Close()
    {
        var current = dispatcher;
        if (current == null)
            return;
        current.Invoke(() => window?.Close());
        current.InvokeShutdown();
        window = null;
        dispatcher = null;
    }
}
