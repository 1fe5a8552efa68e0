/*
 * Drives the modal login window. When a view model is attached, it binds the server address,
 * username and password fields both ways, wires five buttons to view-model commands, and
 * subscribes to message, provider and re-authentication changes, delivering each on the UI thread.
 * The selected provider switches the window between a list of provider chips and a credentials
 * form. Small helpers recompute which text blocks and buttons are shown. Every binding and
 * subscription is added to the disposables passed in, so they end together with that set.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Wpf.View.Layouts;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Utilities;
using ReactiveUI;
using Telerik.Windows.Controls;
using LordaLin.Imms.Utilities;
using DynamicData.Binding;

namespace LordaLin.Imms.Wpf.View;

[WindowPresentation(WindowId = nameof(LoginWindow), Modal = true)]
public partial class LoginWindow
{

    public LoginWindow()
    {
        InitializeComponent();
    }

    protected override void OnViewModelChanged(System.Reactive.Disposables.CompositeDisposable disposables)
    {
        // CanClose is set before the null check, so the window stays closable even when no view
        // model is attached and nothing gets bound.
        base.OnViewModelChanged(disposables);
        
        CanClose = true;
        
        if (ViewModel == null)
        {
            return;
        }

        // Read once per view-model change and handed to GetDisplayUserMessage with every
        // UserMessage value.
        var defaultUserMessage = AppResources.PleaseEnterTheServerAddress;

        this.Bind(
            ViewModel,
            vm => vm.ServerUri,
            v => v.LoginServerUri.Text).DisposeWith(disposables);

        this.Bind(
            ViewModel,
            vm => vm.Username,
            v => v.LoginUsername.Text).DisposeWith(disposables);

        // PasswordBox.Password is not a dependency property, so the binding cannot observe it; the
        // PasswordChanged event is passed as the explicit signal that pushes typed text back to
        // the view model.
        this.Bind(
            ViewModel,
            vm => vm.Password,
            v => v.LoginPassword.Password,
            Observable.FromEventPattern<RoutedEventHandler, RoutedEventArgs>(
                      handler => LoginPassword.PasswordChanged += handler,
                      handler => LoginPassword.PasswordChanged -= handler)).DisposeWith(disposables);

        ViewModel.LoginUser.CanExecute.Subscribe(it => LoginButton.IsEnabled = it).DisposeWith(disposables);

        // When the single-line form is empty or whitespace, the error block collapses instead of
        // leaving an empty gap.
        ViewModel.WhenAnyValue(vm => vm.ErrorMessage)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(errorMessage =>
            {
                var singleLine = LoginViewHelper.GetSingleLineMessage(errorMessage);
                ErrorMessage.Text = singleLine;
                ErrorMessage.Visibility = string.IsNullOrWhiteSpace(singleLine)
                    ? Visibility.Collapsed
                    : Visibility.Visible;
            })
            .DisposeWith(disposables);

        ViewModel.WhenAnyValue(vm => vm.UserMessage)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(userMessage =>
            {
                var displayUserMessage = LoginViewHelper.GetDisplayUserMessage(userMessage, defaultUserMessage);
                UserMessageTextBlock.Text = displayUserMessage;
                // Visibility is re-evaluated after the text is set, because
                // UpdateUserMessageVisibility reads the text block's current Text.
                UpdateUserMessageVisibility(ViewModel.AuthenticationProvider);
            })
            .DisposeWith(disposables);

        ViewModel.WhenAnyValue(vm => vm.TipText)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(tipText =>
            {
                TipTextBlock.Text = tipText;
                // UpdateTipVisibility reads ViewModel.TipText rather than the text block, so
                // ordering here matters less than for the user message.
                UpdateTipVisibility(ViewModel.AuthenticationProvider);
            })
            .DisposeWith(disposables);

        this.BindCommand(
            ViewModel,
            vm => vm.LoginUser,
            v => v.LoginButton).DisposeWith(disposables);

        this.BindCommand(
            ViewModel,
            vm => vm.ClearSelectedProviderCommand,
            v => v.BackButton).DisposeWith(disposables);

        this.BindCommand(
            ViewModel,
            vm => vm.CloseCommand,
            v => v.CloseButton).DisposeWith(disposables);

        this.BindCommand(
            ViewModel,
            vm => vm.ImportUserProfileCommand,
            v => v.ImportButton).DisposeWith(disposables);

        // The login diagnostic: the current diagnostic code and the recent login log.
        this.BindCommand(
            ViewModel,
            vm => vm.ShowDiagnosticCommand,
            v => v.ShowDiagnosticButton).DisposeWith(disposables);

        // Any change set on the provider collection rebuilds the whole chip list rather than
        // patching single entries.
        ViewModel.AuthenticationProviders.Connect()
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => UpdateProvidersList())
            .DisposeWith(disposables);

        // notifyOnInitialValue makes the current provider, possibly null, lay out the window
        // immediately, not only after the first change.
        ViewModel.WhenValueChanged(vm => vm.AuthenticationProvider, notifyOnInitialValue: true)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(UpdateUiForAuthenticationProvider)
            .DisposeWith(disposables);

        ViewModel.WhenAnyValue(vm => vm.ReAuthenticating)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(UpdateActionButtonsVisibility)
            .DisposeWith(disposables);

        // Applies button visibility synchronously, before the scheduled subscription above
        // delivers its first value; the method is idempotent, so the repeat does no harm.
        UpdateActionButtonsVisibility(ViewModel.ReAuthenticating);
    }

    /// <summary>
    /// A null provider means chip-list mode, where the credential fields are hidden; a non-null
    /// provider means form mode for that provider.
    /// </summary>
    private void UpdateUiForAuthenticationProvider(AuthenticationProvider? authenticationProvider)
    {
        if (ViewModel == null)
        {
            return;
        }

        // Focus goes to the server field with the caret at the end and nothing selected, so the
        // user can extend the default address.
        if (ViewModel.IsDefaultUri)
        {
            LoginServerUri.Focus();
            LoginServerUri.SelectionStart = LoginServerUri.Text.Length;
            LoginServerUri.SelectionLength = 0;
        }

        if (authenticationProvider == null)
        {            
            LoginProvidersContainer.Visibility = Visibility.Visible;
            LoginUsernameWrapper.Visibility = Visibility.Collapsed;
            LoginPasswordWrapper.Visibility = Visibility.Collapsed;
            LoginButton.Visibility = Visibility.Collapsed;
            BackButton.Visibility = Visibility.Collapsed;
            UpdateUserMessageVisibility(null);
            UpdateTipVisibility(null);
            return;
        }

        LoginProvidersContainer.Visibility = Visibility.Collapsed;
        LoginUsernameWrapper.Visibility = authenticationProvider.ShouldDisplayUsernameField() ? Visibility.Visible : Visibility.Collapsed;
        LoginPasswordWrapper.Visibility = authenticationProvider.ShouldDisplayPasswordField() ? Visibility.Visible : Visibility.Collapsed;        
        LoginButton.Visibility = Visibility.Visible;
        // While re-authenticating, Back stays hidden, so the user cannot return to the provider
        // list.
        BackButton.Visibility = ViewModel.ReAuthenticating ? Visibility.Collapsed : Visibility.Visible;
        UpdateUserMessageVisibility(authenticationProvider);
        UpdateTipVisibility(authenticationProvider);

        // Providers that need neither field get no focus change.
        if (!authenticationProvider.ShouldDisplayUsernameOrPasswordField())
        {
            return;
        }

        // For example, with "alice" already in the username field and both fields shown, focus
        // goes to the password field.
        if (string.IsNullOrWhiteSpace(LoginUsername.Text) && LoginUsernameWrapper.Visibility == Visibility.Visible)
        {
            LoginUsername.Focus();
        }
        else if (LoginPasswordWrapper.Visibility == Visibility.Visible)
        {
            LoginPassword.Focus();
        }
    }

    protected override void OnActivated(System.Reactive.Disposables.CompositeDisposable disposables)
    {
        base.OnActivated(disposables);

        var activeWindow = System.Windows.Application.Current.GetActiveWindow();

        activeWindow?.Activate();
    }

    protected override void OnClosed(WindowClosedEventArgs args)
    {
        // A null view model does not match this pattern, so the application is not shut down in
        // that case.
        if (ViewModel is { ReAuthenticating: false, Authenticated: false })
        {
            Application.Current.Shutdown(); // Exit the application if the login window was closed before authentication.
        }

        base.OnClosed(args);
    }

    private void UpdateProvidersList()
    {
        if (ViewModel == null)
        {
            return;
        }

        // Clearing first is required because this runs on every collection change; without it,
        // chips would pile up as duplicates.
        LoginProvidersContainer.Children.Clear();

        var authenticationProviders = ViewModel.AuthenticationProviders.Items.ToArray();
        // The container's visibility is also set by UpdateUiForAuthenticationProvider, so
        // whichever runs last decides it.
        LoginProvidersContainer.Visibility = authenticationProviders.Length > 0 ? Visibility.Visible : Visibility.Collapsed;

        foreach (var authenticationProvider in authenticationProviders)
        {
            var providerChipText = LoginViewHelper.GetProviderChipText(authenticationProvider);
            var providerMessageText = authenticationProvider.GetProviderMessageText();
            
            var providerChipLayout = new AuthenticationProviderChipLayout();
            providerChipLayout.Configure(providerChipText, providerMessageText);
            // Each foreach iteration has its own loop variable, so every chip selects the provider
            // it was built for.
            providerChipLayout.Click += (_, _) => ViewModel.SetSelectedAuthenticationProvider(authenticationProvider);

            LoginProvidersContainer.Children.Add(providerChipLayout);
        }
    }

    private void UpdateActionButtonsVisibility(bool reAuthenticating)
    {
        CloseButton.Visibility = reAuthenticating ? Visibility.Visible : Visibility.Collapsed;
        // Import is offered only outside re-authentication and only when the branch flag enables
        // it.
        ImportButton.Visibility = !reAuthenticating && BranchBehaviors.IsDebugUserProfileArchiverEnabled
            ? Visibility.Visible
            : Visibility.Collapsed;
        // For example, when reAuthenticating is true, Close is visible and Import collapsed, so
        // the container shows; when both buttons are collapsed, the container collapses too.
        LoginActionButtonsContainer.Visibility = CloseButton.Visibility == Visibility.Visible || ImportButton.Visibility == Visibility.Visible
            ? Visibility.Visible
            : Visibility.Collapsed;
    }

    private void UpdateUserMessageVisibility(AuthenticationProvider? authenticationProvider)
    {
        var shouldShowUserMessage = LoginViewHelper.ShouldShowUserMessage(UserMessageTextBlock.Text, authenticationProvider);
        UserMessageTextBlock.Visibility = shouldShowUserMessage ? Visibility.Visible : Visibility.Collapsed;
    }

    private void UpdateTipVisibility(AuthenticationProvider? authenticationProvider)
    {
        // Passes null when no view model is attached, leaving the decision to the helper.
        var shouldShowTipText = LoginViewHelper.ShouldShowTipText(ViewModel?.TipText, authenticationProvider);
        TipTextBlock.Visibility = shouldShowTipText ? Visibility.Visible : Visibility.Collapsed;
    }
}
