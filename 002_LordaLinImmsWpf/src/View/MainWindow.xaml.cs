/*
 * Main application window for MainViewModel. It restores its last WindowState from the app
 * settings store and saves every later change back to that store. Its header shows the session
 * name, the app title and the assembly version, and is rebuilt whenever SessionName changes. When
 * the window loads, it initializes the file share helper.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Text;
using System.Windows;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Utilities;
using Microsoft.Extensions.DependencyInjection;
using ReactiveUI;

namespace LordaLin.Imms.Wpf.View;

[WindowPresentation(
    WindowId = "MainWindow",
    Owned = false
)]
public partial class MainWindow : WindowView<MainViewModel>
{
    private readonly string? applicationVersion;

    public MainWindow()
    {
        InitializeComponent();
        // Version may be null, leaving applicationVersion null so the header omits the version.
        applicationVersion = typeof(App).Assembly.GetName().Version?.ToString();

        // If AppSettings is not registered, GetService returns null and the window state is
        // neither restored nor saved.
        if (Imms.App.Services.GetService<AppSettings>() is { } appSettings)
        {
            var windowStateKey = $"{typeof(MainWindow).FullName}.WindowState";
            // The key is the type's full name plus ".WindowState"; Normal is used when nothing was
            // stored yet.
            WindowState = appSettings.Store.Get(windowStateKey, WindowState.Normal);
            WindowStateChanged += (sender, args) => appSettings.Store.Set(windowStateKey, WindowState);
        }
    }

    protected override void OnViewModelChanged(CompositeDisposable disposables)
    {
        base.OnViewModelChanged(disposables);
        
        // The old content is detached before it is disposed, so the window never shows a disposed
        // view; it is disposed only if it implements IDisposable.
        var oldContent = MainView.Content;
        MainView.Content = null;
        (oldContent as IDisposable)?.Dispose();
        
        if (ViewModel == null) return;
        
        ViewModel.WhenAnyValue(vm => vm.SessionName)
            .Select(GetHeaderText)
            .BindTo(this, header => header.Header)
            .DisposeWith(disposables);
    }

    private string GetHeaderText(string? sessionName)
    {
        var sb = new StringBuilder(!string.IsNullOrEmpty(sessionName) ?
            $"{sessionName} - {AppResources.ZenviVan}" :
            AppResources.ZenviVan);

        if (!string.IsNullOrWhiteSpace(applicationVersion))
        {
            sb.Append($" v{applicationVersion}");
        }

        return sb.ToString();
    }

    private void MainWindow_OnLoaded(object sender, RoutedEventArgs e)
    {
        // GetRequiredService throws if WinFileShareHelper is not registered.
        Imms.App.Services.GetRequiredService<WinFileShareHelper>().Initialize();
    }
}
