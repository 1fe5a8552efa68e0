/*
 * Shows a modal synchronization menu. Its buttons are bound to view model commands, and it shows
 * server, user and version text whenever a new model asks for a reload. Logout takes up to two
 * confirmations. When DisplayLogoutAlert becomes true, the first dialog appears, and OK closes the
 * menu only if DoCheckDataLoss returns true. When DisplayDataLossAlert becomes true, the second
 * dialog appears, and OK logs out and closes the menu. Cancel in either dialog calls
 * DoCancelUserLogout. Every subscription goes into the supplied CompositeDisposable, so detaching
 * the view model removes them together.
 */
using System;
using System.CodeDom.Compiler;
using System.Linq;
using System.Net.Http;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Utilities;
using Microsoft.Extensions.DependencyInjection;
using ReactiveMarbles.ObservableEvents;
using ReactiveUI;
using Telerik.Windows.Controls;

namespace LordaLin.Imms.Wpf.View;

[WindowPresentation(Modal = true, WindowId = "SynchronizationMenuWindow")]
public partial class SynchronizationMenuWindow : WindowView<SynchronizationMenuViewModel>
{
    public SynchronizationMenuWindow()
    {
        InitializeComponent();

        // The cookie-clearing command is still bound below, but nothing in this class makes the
        // button visible again.
        ClearHttpCookiesButton.Visibility = Visibility.Collapsed;
    }

    protected override void OnViewModelChanged(CompositeDisposable disposables)
    {
        base.OnViewModelChanged(disposables);

        // This runs before the null check through the null-conditional operator. A model refreshes
        // the text only if it implements IShouldReloadModel and its ShouldReload, given these
        // disposables, returns true. Other models never update the UI. The refresh is moved to the
        // main thread because UpdateUi writes to controls.
        ViewModel?.WhenAnyValue(vm => vm.Model)
            .Where(model => (model as IShouldReloadModel)?.ShouldReload(disposables) == true)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(UpdateUi)
            .DisposeWith(disposables);

        // With no view model, no commands, logout dialogs or session switching are wired.
        if (ViewModel is null)
        {
            return;
        }

        this.BindCommand(ViewModel, vm => vm.SynchronizeDataCommand, v => v.SyncDataButton)
            .DisposeWith(disposables);
        this.BindCommand(ViewModel, vm => vm.CreateCaseCommand, v => v.CreateCaseButton)
            .DisposeWith(disposables);
        this.BindCommand(ViewModel, vm => vm.AddRemoveContractsCommand, v => v.AddRemoveContractsButton)
            .DisposeWith(disposables);
        this.BindCommand(ViewModel, vm => vm.ShowWhatsNewCommand, v => v.WhatsNewButton)
            .DisposeWith(disposables);
        this.BindCommand(ViewModel, vm => vm.ShowUserGuideCommand, v => v.UserGuideButton)
            .DisposeWith(disposables);
        this.BindCommand(ViewModel, vm => vm.ShowVideoGuideCommand, v => v.VideoGuideButton)
            .DisposeWith(disposables);
        this.BindCommand(ViewModel, vm => vm.ShowSettingsCommand, v => v.SettingsButton)
            .DisposeWith(disposables);
        this.BindCommand(ViewModel, vm => vm.ShowFeedbackCommand, v => v.FeedbackButton)
            .DisposeWith(disposables);
        this.BindCommand(ViewModel, vm => vm.ClearHttpCookiesCommand, v => v.ClearHttpCookiesButton)
            .DisposeWith(disposables);

        // Offered only where the build enables the profile archiver.
        this.BindCommand(ViewModel, vm => vm.ArchiveCurrentUserProfileCommand, v => v.ArchiveProfileButton)
            .DisposeWith(disposables);
        // Visibility is read once, when the view model is attached; later changes to
        // DisplayArchiveButton are not reflected.
        ArchiveProfileButton.Visibility = ViewModel.DisplayArchiveButton ? Visibility.Visible : Visibility.Collapsed;

        this.BindCommand(ViewModel, vm => vm.LogoutUserCommand, v => v.LogoutButton)
            .DisposeWith(disposables);

        SwitchUserSessionButton.Events()
            .Click
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ =>
                       {
                           // The menu is closed first, and then the NavigationViewModel is looked
                           // up. If the store is null or holds no NavigationViewModel, the click
                           // ends with only the menu closed. GetRequiredService throws when no
                           // store is registered, so the null test covers only a registration that
                           // resolves to null.
                           ViewModel.CloseCommand.InvokeCommand(Unit.Default);

                           if (Imms.App.Services.GetRequiredService<IViewModelStore>() is not { } store ||
                               store.OfType<NavigationViewModel>().FirstOrDefault() is not { } view)
                           {
                               return;
                           }

                           view.DisplaySwitchUserSessionCommand
                               .InvokeCommand(Unit.Default);
                       })
            .DisposeWith(disposables);

        // WhenAnyValue emits the current value first, so a flag that is already true opens the
        // dialog at once. The Where filter ignores false values, so clearing the flag does
        // nothing.
        ViewModel.WhenAnyValue(vm => vm.DisplayLogoutAlert)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Where(value => value)
            .Subscribe(_ =>
                RadWindow.Confirm(new DialogParameters
                                  {
                                      Header = AppResources.ApplicationLogout,
                                      Content = AppResources.ApplicationLogoutPrompt,
                                      OkButtonContent = AppResources.LogOut,
                                      CancelButtonContent = AppResources.Cancel,
                                      Owner = this.ParentOfType<Window>(),
                                      DialogStartupLocation = WindowStartupLocation.CenterOwner,
                                      Closed = (_, args) =>
                                      {
                                          // DialogResult is nullable, so the comparison with true
                                          // treats both a null and a false result as cancel.
                                          if (args.DialogResult == true)
                                          {
                                              // If DoCheckDataLoss returns false, the menu stays
                                              // open.
                                              if (ViewModel.DoCheckDataLoss())
                                              {
                                                  ViewModel.CloseCommand.InvokeCommand(Unit.Default);
                                              }
                                          }
                                          else
                                          {
                                              ViewModel.DoCancelUserLogout();
                                          }
                                      }
                                  }))
            .DisposeWith(disposables);

        ViewModel.WhenAnyValue(vm => vm.DisplayDataLossAlert)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Where(value => value)
            .Subscribe(_ =>
                {
                    // The prompt is wrapped in a 350-wide TextBlock so that long text wraps inside
                    // the dialog, whereas the first dialog passes a plain string.
                    var parameters = new DialogParameters
                                     {
                                         Header = AppResources.ApplicationDataLoss,
                                         Content = new TextBlock
                                                   {
                                                       Text = AppResources.ApplicationDataLossPrompt,
                                                       TextWrapping = TextWrapping.Wrap,
                                                       Width = 350
                                                   },
                                         OkButtonContent = AppResources.LogOut,
                                         CancelButtonContent = AppResources.Cancel,
                                         Owner = this.ParentOfType<Window>(),
                                         DialogStartupLocation = WindowStartupLocation.CenterOwner,
                                         Closed = (_, args) =>
                                                  {
                                                      if (args.DialogResult == true)
                                                      {
                                                          // The static logout runs before the menu closes.
                                                          SynchronizationMenuViewModel.DoUserLogout();
                                                          ViewModel.CloseCommand.InvokeCommand(Unit.Default);
                                                      }
                                                      else
                                                      {
                                                          ViewModel.DoCancelUserLogout();
                                                      }
                                                  }
                                     };

                    RadWindow.Confirm(parameters);
                })
            .DisposeWith(disposables);
    }

    private void UpdateUi(SynchronizationMenuModel model)
    {
        // A null host shows as empty text; the other three values are assigned as they are.
        ServerUriTextBlock.Text = model.ServerHost ?? string.Empty;
        UserNameTextBlock.Text = model.UserName;
        AppVersionTextBlock.Text = model.MobileVersion;
        ServerVersionTextBlock.Text = model.ServerVersion;
    }
}
