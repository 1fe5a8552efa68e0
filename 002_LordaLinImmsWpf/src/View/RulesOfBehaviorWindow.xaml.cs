using System;
using System.Windows;
using Microsoft.Web.WebView2.Core;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Utilities;

namespace LordaLin.Imms.Wpf.View;

[WindowPresentation(WindowId = nameof(RulesOfBehaviorWindow), Modal = true, OwnerId = nameof(MainWindow))]
public sealed partial class RulesOfBehaviorWindow : WindowView<RulesOfBehaviorViewModel>
{
    public static readonly Uri BlankPageUri = new("about:blank");

    public RulesOfBehaviorWindow()
    {
        InitializeComponent();
        // Subscribed in the constructor so every navigation, including the first, is checked.
        RulesWebView.NavigationStarting += OnRulesWebViewNavigationStarting;
    }

    private void OnRulesWebViewNavigationStarting(object? sender, CoreWebView2NavigationStartingEventArgs args)
    {
        // Without a trusted server or a target address nothing is allowed to load.
        if (ViewModel?.TrustedServerUri is null || string.IsNullOrWhiteSpace(args.Uri))
        {
            args.Cancel = true;
            return;
        }

        // Relative or malformed addresses are refused before the trust policy sees them.
        if (!Uri.TryCreate(args.Uri, UriKind.Absolute, out var nextUri))
        {
            args.Cancel = true;
            return;
        }

        // Only addresses the policy accepts for the trusted server load; the branch setting
        // decides whether explicit development HTTP servers count.
        args.Cancel = !TrustedServerUriPolicy.IsTrustedContentUri(
            nextUri,
            ViewModel.TrustedServerUri,
            BranchBehaviors.AllowExplicitDevelopmentHttpServerUris);
    }
}
