using System.Reactive.Disposables;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Utilities;
using Microsoft.Web.WebView2.Core;

namespace LordaLin.Imms.Wpf.View;

/// <summary>
/// External sign-in page: shows the server's redirect URL and, once the provider sends the browser
/// back to the server, hands that URL to the view model's Login command.
/// </summary>
[WindowPresentation(WindowId = nameof(ExternalLoginWindow), Modal = true)]
public sealed partial class ExternalLoginWindow : WindowView<ExternalLoginViewModel>
{
    private bool hasLeftServer;

    public ExternalLoginWindow()
    {
        InitializeComponent();
    }

    protected override void OnViewModelChanged(CompositeDisposable disposables)
    {
        base.OnViewModelChanged(disposables);

        if (ViewModel?.RedirectUrl is not { } redirectUrl || !Uri.TryCreate(redirectUrl, UriKind.Absolute, out var redirectUri))
        {
            return;
        }

        LoginWebView.NavigationStarting += OnNavigationStarting;
        disposables.Add(Disposable.Create(() => LoginWebView.NavigationStarting -= OnNavigationStarting));
        LoginWebView.Source = redirectUri;
    }

    private void OnNavigationStarting(object? sender, CoreWebView2NavigationStartingEventArgs e)
    {
        if (ViewModel is not { } viewModel
            || !Uri.TryCreate(e.Uri, UriKind.Absolute, out var target)
            || !Uri.TryCreate(viewModel.ServerUri, UriKind.Absolute, out var server))
        {
            return;
        }

        // The provider's pages are left alone; the first navigation back to the server after the
        // browser has left it ends the external part of the sign-in.
        if (!string.Equals(target.Host, server.Host, StringComparison.OrdinalIgnoreCase))
        {
            hasLeftServer = true;
            return;
        }

        if (!hasLeftServer)
        {
            return;
        }

        e.Cancel = true;
        viewModel.Login.InvokeCommand(e.Uri);
    }
}
