/*
 * Shows the rules of behavior in an embedded WebView2 inside a modal window owned by MainWindow.
 * The page comes from the view model's RulesFileUri. Every navigation is checked against the view
 * model's TrustedServerUri before it proceeds, and closes started by the user are redirected
 * through CloseCommand.
 */
using System;
using System.Reactive.Disposables;
using System.Windows;
using Microsoft.Web.WebView2.Core;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Utilities;
using ReactiveUI;
using Telerik.Windows.Controls;

namespace LordaLin.Imms.Wpf.View;

[WindowPresentation(WindowId = nameof(RulesOfBehaviorWindow), Modal = true, OwnerId = nameof(MainWindow))]
public sealed partial class RulesOfBehaviorWindow : WindowView<RulesOfBehaviorViewModel>
{
    public static readonly Uri BlankPageUri = new("about:blank");

    public RulesOfBehaviorWindow()
    {
        InitializeComponent();
        // The handler is attached once in the constructor, so it also sees the navigation caused
        // by the binding setting Source.
        RulesWebView.NavigationStarting += OnRulesWebViewNavigationStarting;
    }

    protected override void OnViewModelChanged(CompositeDisposable disposables)
    {
        base.OnViewModelChanged(disposables);

        // A null RulesFileUri is shown as about:blank.
        this.OneWayBind(ViewModel, vm => vm.RulesFileUri, v => v.RulesWebView.Source, uri => uri ?? BlankPageUri)
            .DisposeWith(disposables);
    }

    /// <summary>
    /// A close the user starts goes through the view model's CloseCommand, which marks the rules
    /// as shown and closes the window through the navigator; that close, marked for release, goes
    /// through.
    /// </summary>
    protected override void OnPreviewClosed(WindowPreviewClosedEventArgs args)
    {
        if (ViewModel is null || ((IViewModel)ViewModel).Metadata.MarkedForRelease)
        {
            return;
        }

        args.Cancel = true;
        ViewModel.CloseCommand.InvokeCommand();
    }

    private void OnRulesWebViewNavigationStarting(object? sender, CoreWebView2NavigationStartingEventArgs args)
    {
        // Any navigation is cancelled while the view model or its TrustedServerUri is missing, or
        // when the target is empty.
        if (ViewModel?.TrustedServerUri is null || string.IsNullOrWhiteSpace(args.Uri))
        {
            args.Cancel = true;
            return;
        }

        // Relative or unparsable targets are cancelled too.
        if (!Uri.TryCreate(args.Uri, UriKind.Absolute, out var nextUri))
        {
            args.Cancel = true;
            return;
        }

        // What remains proceeds only if TrustedServerUriPolicy accepts it for the view model's
        // server, with the branch setting for development HTTP servers passed along.
        args.Cancel = !TrustedServerUriPolicy.IsTrustedContentUri(
            nextUri,
            ViewModel.TrustedServerUri,
            BranchBehaviors.AllowExplicitDevelopmentHttpServerUris);
    }
}
