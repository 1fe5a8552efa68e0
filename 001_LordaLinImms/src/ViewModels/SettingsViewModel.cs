/*
 * Loads the signed-in user's settings from the session into reactive properties and lets the user
 * edit them. From there the user either saves them back to the session or leaves without saving.
 * Initialize runs DoSetupSettings to read the values and decide which optional settings apply to
 * the current data loader type. OnActivated registers the editable properties with a
 * ChangeMonitor. That monitor then decides whether saving writes anything, which property names go
 * into the SettingsChangedEvent, and whether discarding asks for confirmation. Every path that
 * finishes editing ends in DoCloseAsync, except the garbage-collector command, which closes
 * through the navigator directly.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Threading.Tasks;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions.Permissions;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Utilities.DataLoader;
using LordaLin.Imms.Views;
using Microsoft.Extensions.Logging;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using AppResources = LordaLin.Imms.AppResources;

namespace LordaLin.Imms.ViewModels
{
    public partial class SettingsViewModel : ViewModelWithBackStack<ViewModelBackStackParameter>
    {
        /// <summary>
        /// Serves both as the source of the current user and as the store every setting is read
        /// from at setup and written to on save.
        /// </summary>
        private readonly IHasUserSession hasUserSession;
        private readonly IAnalyticsManager analyticsManager;
        private readonly IDataActionExecutor dataActionExecutor;
        private readonly IEventBus eventBus;
        
        /// <summary>
        /// Public so the view can reach it; here it maps locale codes to display names, lists the
        /// locales for the picker, and applies the chosen locale on save.
        /// </summary>
        public readonly ISupportedLanguageTranslations SupportedLanguageTranslations;
        
        /// <summary>
        /// The source generator turns each [Reactive] field into a public property that raises
        /// change notifications. Only the properties registered in OnActivated count as edits;
        /// AreDeveloperSettingsEnabled, the production-cell visibility flag and the localization
        /// display name are not tracked.
        /// </summary>
        [Reactive] private bool isBackdatingEnabled;
        [Reactive] private bool areDeveloperSettingsEnabled;
        [Reactive] private bool isUsePmSchedulingWindowEnabled;
        [Reactive] private bool shouldPromptToDisconnectBteDevice;
        [Reactive] private bool isSuggestCasesFromRecentEnabled;
        [Reactive] private bool isSuggestCaseNotifyEnabled;
        [Reactive] private bool isDeviceStatusLastCompletedTaskEnabled;
        
        /// <summary>
        /// Holds the locale code, which is what is saved and tracked; the display name next to it
        /// is only shown to the user.
        /// </summary>
        [Reactive]
        private string currentApplicationLocalization;
        [Reactive]
        private string currentApplicationLocalizationDisplayName;
        
        [Reactive] private bool isShouldDownloadAllDevicesEnabled;
        [Reactive] private bool isShouldDownloadPreviousPmResultsEnabled;
        [Reactive] private bool isProductionCellShouldDisplayNumberOfDaysToPullCompletedTasksEnabled;
        /// <summary>
        /// Loaded and saved as an int and tracked with an explicit integer comparer.
        /// </summary>
        [Reactive] private int productionCellNumberOfDaysToPullCompletedTasks;
        
        /// <summary>
        /// Set to true before opening the locale picker or the wrench diagnostics view; nothing in
        /// this class sets it back to false.
        /// </summary>
        public bool IsNavigatingToChildView { get; set; }
        /// <summary>
        /// Captured once at setup and compared with CurrentApplicationLocalization on save to
        /// decide whether to tell the user the localization changed.
        /// </summary>
        private string InitialApplicationLocalization { get; set; }
        
        /// <summary>
        /// Computed in DoSetupSettings. Both flags gate loading, saving and event reporting of
        /// their settings, so a hidden setting is never written back to the session.
        /// </summary>
        public bool ShouldDisplayDownloadAllDevicesSetting { get; private set; }
        public bool ShouldDisplayDownloadPreviousPmResultsSetting { get; private set; }

        public ReactiveCommand<Unit, Unit> SaveSettingsCommand { get; }
        public ReactiveCommand<Unit, Unit> DiscardCommand { get; }
        public ReactiveCommand<Unit, Unit> RunGarbageCollectorCommand { get; }
        
        public ReactiveCommand<Unit, Unit> DisplayAvailableLocalizationsCommand { get; }
        
        public ReactiveCommand<Unit, Unit> DisplaySnapOnWrenchDiagnosticsCommand { get; }
        
        /// <summary>
        /// Shared by activation, save and discard; its HasChanges and IsPropertyModified answers
        /// drive all three.
        /// </summary>
        private readonly ChangeMonitor changeMonitor = new();

        public SettingsViewModel(
            IViewModelNavigator navigator,
            IHasUserSession hasUserSession,
            IAnalyticsManager analyticsManager,
            IDataActionExecutor dataActionExecutor,
            ISupportedLanguageTranslations supportedLanguageTranslations,
            IEventBus eventBus)
            : base(navigator)
        {
            this.hasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));
            this.analyticsManager = analyticsManager ?? throw new ArgumentNullException(nameof(analyticsManager));
            this.dataActionExecutor = dataActionExecutor ?? throw new ArgumentNullException(nameof(dataActionExecutor));

            SupportedLanguageTranslations = supportedLanguageTranslations ?? throw new ArgumentNullException(nameof(supportedLanguageTranslations));
            this.eventBus = eventBus ?? throw new ArgumentNullException(nameof(eventBus));

            // Only the save command is wrapped by FuncDecorator.SynchronizedTaskNoWait; the other
            // commands call their methods directly.
            SaveSettingsCommand = ReactiveCommand.CreateFromTask(
                FuncDecorator.SynchronizedTaskNoWait(DoSaveSettingsAsync));
            DiscardCommand = ReactiveCommand.CreateFromTask(DoDiscardAsync);
            RunGarbageCollectorCommand = ReactiveCommand.CreateFromTask(DoRunGarbageCollectorAsync);
            DisplayAvailableLocalizationsCommand = ReactiveCommand.CreateFromTask(DoDisplayAvailableLocalizationsAsync);
            DisplaySnapOnWrenchDiagnosticsCommand = ReactiveCommand.CreateFromTask(DoDisplaySnapOnWrenchDiagnosticsAsync);
        }
        
        public override async Task Initialize(CancellationToken ct = default)
        {
            await DoSetupSettings(ct);
        }

        /// <summary>
        /// Each TrackProperty subscription is disposed with the activation's disposables, so
        /// tracking lasts only while the view is active. BeginTransaction and EndTransaction
        /// bracket the registrations as one group.
        /// </summary>
        protected override void OnActivated(CompositeDisposable disposables)
        {
            base.OnActivated(disposables);
            
            changeMonitor.BeginTransaction();
            changeMonitor.TrackProperty(this, m => m.IsBackdatingEnabled)
                .DisposeWith(disposables);
            changeMonitor.TrackProperty(this, m => m.IsUsePmSchedulingWindowEnabled)
                .DisposeWith(disposables);
            changeMonitor.TrackProperty(this, m => m.ShouldPromptToDisconnectBteDevice)
                .DisposeWith(disposables);
            changeMonitor.TrackProperty(this, m => m.IsSuggestCasesFromRecentEnabled)
                .DisposeWith(disposables);
            changeMonitor.TrackProperty(this, m => m.IsSuggestCaseNotifyEnabled)
                .DisposeWith(disposables);
            changeMonitor.TrackProperty(this, m => m.IsShouldDownloadAllDevicesEnabled)
                .DisposeWith(disposables);
            changeMonitor.TrackProperty(this, m => m.IsShouldDownloadPreviousPmResultsEnabled)
                .DisposeWith(disposables);
            changeMonitor.TrackProperty(this, m => m.IsDeviceStatusLastCompletedTaskEnabled)
                .DisposeWith(disposables);
            // The int setting is passed an explicit comparer rather than relying on the default
            // one.
            changeMonitor.TrackProperty(
                    this,
                    m => m.ProductionCellNumberOfDaysToPullCompletedTasks,
                    EqualityComparers.IntEqualityComparer)
                .DisposeWith(disposables);
            // The locale code is compared with EqualityComparers.StringNotSetEqualsNotSelected
            // rather than plain string equality.
            changeMonitor.TrackProperty(
                    this,
                    m => m.CurrentApplicationLocalization,
                    EqualityComparers.StringNotSetEqualsNotSelected)
                .DisposeWith(disposables);
            changeMonitor.EndTransaction();
        }

        /// <summary>
        /// When no current user is found, this returns at once. All properties keep their defaults
        /// (false, 0, null), and both ShouldDisplay flags stay false.
        /// </summary>
        private async Task DoSetupSettings(CancellationToken ct)
        {
            var currentUser = await dataActionExecutor.Run(
                (dc, ct) => UserQueries.GetUserAsync(dc, hasUserSession, ct),
                ct);
            
            if (currentUser == null)
            {
                return;
            }
            
            var dataLoaderType = hasUserSession.UserSession.DataLoaderType;

            // Example: with loader type ByAssignment and a user for whom
            // MobileSustainmentHasAllSystemElements is true, both optional settings are shown.
            // With ByAssignment alone, only previous PM results is shown, and any other loader
            // type shows neither.
            ShouldDisplayDownloadAllDevicesSetting = dataLoaderType == DataLoaderType.ByAssignment &&
                                                     UserPermissionMobileExtensions.MobileSustainmentHasAllSystemElements(
                                                         currentUser);
            ShouldDisplayDownloadPreviousPmResultsSetting = dataLoaderType == DataLoaderType.ByAssignment;

            IsBackdatingEnabled = hasUserSession.IsBackdatingEnabled();
            IsUsePmSchedulingWindowEnabled = hasUserSession.UsePmSchedulingWindowEnabled();
            ShouldPromptToDisconnectBteDevice = hasUserSession.GetShouldPromptToDisconnectBteDevice();

            // For ByAssignment sessions that have never stored this choice, the suggest-cases
            // setting is turned on and written to the session right away. That write stays in
            // place even if the user later discards.
            if (dataLoaderType == DataLoaderType.ByAssignment &&
                !hasUserSession.GetHasSetSuggestCasesFromRecentEnabled())
            {
                hasUserSession.SetSuggestCasesFromRecentEnabled(true);
            }
            
            IsSuggestCasesFromRecentEnabled = hasUserSession.GetSuggestCasesFromRecentEnabled();
            IsSuggestCaseNotifyEnabled = hasUserSession.GetSuggestCaseNotifyEnabled();

            // A hidden setting is not read, so its property stays false.
            if (ShouldDisplayDownloadAllDevicesSetting)
            {
                IsShouldDownloadAllDevicesEnabled = hasUserSession.GetShouldDownloadAllDevicesEnabled();
            }

            if (ShouldDisplayDownloadPreviousPmResultsSetting)
            {
                IsShouldDownloadPreviousPmResultsEnabled = hasUserSession.GetShouldDownloadPreviousPmResultsEnabled();
            }

            AreDeveloperSettingsEnabled = BranchBehaviors.AreDeveloperSettingsEnabled;

            IsDeviceStatusLastCompletedTaskEnabled = hasUserSession.IsDeviceStatusLastCompletedTaskEnabled();
            // The day count is loaded for every loader type, even though its option is only shown
            // for ProductionCell.
            ProductionCellNumberOfDaysToPullCompletedTasks = hasUserSession.GetProductionCellNumberOfDaysToPullCompletedTasks();

            IsProductionCellShouldDisplayNumberOfDaysToPullCompletedTasksEnabled =
                hasUserSession.UserSession.DataLoaderType == DataLoaderType.ProductionCell;

            // The same session value fills both properties: Current follows the user's edits,
            // while Initial stays as the baseline for the post-save message.
            CurrentApplicationLocalization = hasUserSession.GetCurrentApplicationLocalization();
            InitialApplicationLocalization = hasUserSession.GetCurrentApplicationLocalization();
            CurrentApplicationLocalizationDisplayName =
                SupportedLanguageTranslations.GetLocaleDisplayName(CurrentApplicationLocalization);
        }

        private void LogSettingsBeingSaved()
        {
            // Uses a structured logging template with one placeholder per argument in matching
            // order. Hidden settings are logged with their current (possibly default) values.
            Logger.LogInformation("Saving settings: " +
                                  "IsBackdatingEnabled={IsBackdatingEnabled}, " +
                                  "IsUsePmSchedulingWindowEnabled={IsUsePmSchedulingWindowEnabled}, " +
                                  "ShouldPromptToDisconnectBteDevice={ShouldPromptToDisconnectBteDevice}, " +
                                  "IsSuggestCasesFromRecentEnabled={IsSuggestCasesFromRecentEnabled}, " +
                                  "IsSuggestCaseNotifyEnabled={IsSuggestCaseNotifyEnabled}, " +
                                  "IsShouldDownloadAllDevicesEnabled={IsShouldDownloadAllDevicesEnabled}, " +
                                  "IsShouldDownloadPreviousPmResultsEnabled={IsShouldDownloadPreviousPmResultsEnabled}, " +
                                  "IsDeviceStatusLastCompletedTaskEnabled={IsDeviceStatusLastCompletedTaskEnabled}, " +
                                  "ProductionCellNumberOfDaysToPullCompletedTasks={ProductionCellNumberOfDaysToPullCompletedTasks}, " +
                                  "CurrentApplicationLocalization={CurrentApplicationLocalization}",
                IsBackdatingEnabled,
                IsUsePmSchedulingWindowEnabled,
                ShouldPromptToDisconnectBteDevice,
                IsSuggestCasesFromRecentEnabled,
                IsSuggestCaseNotifyEnabled,
                IsShouldDownloadAllDevicesEnabled,
                IsShouldDownloadPreviousPmResultsEnabled,
                IsDeviceStatusLastCompletedTaskEnabled,
                ProductionCellNumberOfDaysToPullCompletedTasks,
                CurrentApplicationLocalization);
        }

        /// <summary>
        /// Returns true when the caller may close. If the navigator returns no message view model,
        /// this closes the view itself and returns true.
        /// </summary>
        private async Task<bool> ConfirmDiscardChangesAsync(CancellationToken ct = default)
        {
            var messageParameter = new MessageViewModel.Parameter
            {
                MessageTitle = AppResources.DiscardChanges,
                MessageText = AppResources.YouHaveUnsavedChanges,

                HasConfirmButton = true,
                ConfirmationButtonText = AppResources.Discard,
                DismissButtonText = AppResources.Cancel,
            };

            var confirmIfNecessaryMessageViewModel = await
                Navigator.NavigateMessage(messageParameter, ct: ct);

            if (confirmIfNecessaryMessageViewModel == null)
            {
                await DoCloseAsync(ct);
                return true;
            }
            
            // The message's result decides the outcome; false leaves the user on the settings page
            // with their edits.
            return await confirmIfNecessaryMessageViewModel.Result;
        }

        private async Task DoSaveSettingsAsync(CancellationToken ct = default)
        {
            // Analytics is recorded before the change check, so even a save with nothing changed
            // is counted.
            await analyticsManager.Add(GetType(), "SaveSettings");
        
            // With no tracked changes, the view closes without writing to the session or posting
            // an event.
            if (!changeMonitor.HasChanges)
            {
                Logger.LogInformation("Save settings requested, but no changes detected.");
                await DoCloseAsync(ct);
                return;
            }
            
            LogSettingsBeingSaved();

            // Every visible setting is written, changed or not; only the hidden download settings
            // are skipped.
            hasUserSession.SetBackdatingEnabled(IsBackdatingEnabled);
            hasUserSession.SetUsePmSchedulingWindowEnabled(IsUsePmSchedulingWindowEnabled);
            hasUserSession.SetShouldPromptToDisconnectBteDevice(ShouldPromptToDisconnectBteDevice);
            hasUserSession.SetSuggestCasesFromRecentEnabled(IsSuggestCasesFromRecentEnabled);
            hasUserSession.SetSuggestCaseNotifyEnabled(IsSuggestCaseNotifyEnabled);

            if (ShouldDisplayDownloadAllDevicesSetting)
            {
                hasUserSession.SetShouldDownloadAllDevicesEnabled(IsShouldDownloadAllDevicesEnabled);
            }

            if (ShouldDisplayDownloadPreviousPmResultsSetting)
            {
                hasUserSession.SetShouldDownloadPreviousPmResultsEnabled(IsShouldDownloadPreviousPmResultsEnabled);
            }

            hasUserSession.SetDeviceStatusLastCompletedTaskEnabled(IsDeviceStatusLastCompletedTaskEnabled);
            hasUserSession.SetProductionCellNumberOfDaysToPullCompletedTasks(ProductionCellNumberOfDaysToPullCompletedTasks);

            // The locale is both stored in the session and applied immediately, before the event
            // is posted or the message is shown.
            hasUserSession.SetCurrentApplicationLocalization(CurrentApplicationLocalization);
            SupportedLanguageTranslations.SetApplicationLocalization(CurrentApplicationLocalization);
            
            // Only properties the monitor reports as modified are named in the event, so
            // subscribers can ignore unrelated changes.
            var modifiedPropertiesBuilder = ImmutableHashSet.CreateBuilder<string>();

            if (changeMonitor.IsPropertyModified(this, m => m.IsBackdatingEnabled))
            {
                modifiedPropertiesBuilder.Add(nameof(IsBackdatingEnabled));
            }

            if (changeMonitor.IsPropertyModified(this, m => m.IsUsePmSchedulingWindowEnabled))
            {
                modifiedPropertiesBuilder.Add(nameof(IsUsePmSchedulingWindowEnabled));
            }

            if (changeMonitor.IsPropertyModified(this, m => m.ShouldPromptToDisconnectBteDevice))
            {
                modifiedPropertiesBuilder.Add(nameof(ShouldPromptToDisconnectBteDevice));
            }

            if (changeMonitor.IsPropertyModified(this, m => m.IsSuggestCasesFromRecentEnabled))
            {
                modifiedPropertiesBuilder.Add(nameof(IsSuggestCasesFromRecentEnabled));
            }

            if (changeMonitor.IsPropertyModified(this, m => m.IsSuggestCaseNotifyEnabled))
            {
                modifiedPropertiesBuilder.Add(nameof(IsSuggestCaseNotifyEnabled));
            }

            // These two entries use string literals without the leading "Is", unlike the other
            // entries built with nameof. Subscribers must match these exact strings.
            if (ShouldDisplayDownloadAllDevicesSetting && changeMonitor.IsPropertyModified(this, m => m.IsShouldDownloadAllDevicesEnabled))
            {
                modifiedPropertiesBuilder.Add("ShouldDownloadAllDevicesEnabled");
            }

            if (ShouldDisplayDownloadPreviousPmResultsSetting && changeMonitor.IsPropertyModified(this, m => m.IsShouldDownloadPreviousPmResultsEnabled))
            {
                modifiedPropertiesBuilder.Add("ShouldDownloadPreviousPmResultsEnabled");
            }

            if (changeMonitor.IsPropertyModified(this, m => m.IsDeviceStatusLastCompletedTaskEnabled))
            {
                modifiedPropertiesBuilder.Add(nameof(IsDeviceStatusLastCompletedTaskEnabled));
            }

            if (changeMonitor.IsPropertyModified(this, m => m.ProductionCellNumberOfDaysToPullCompletedTasks))
            {
                modifiedPropertiesBuilder.Add(nameof(ProductionCellNumberOfDaysToPullCompletedTasks));
            }

            if (changeMonitor.IsPropertyModified(this, m => m.CurrentApplicationLocalization))
            {
              modifiedPropertiesBuilder.Add(nameof(CurrentApplicationLocalization));
            }
            
            // Posted after all session writes, so handlers reading the session see the new values.
            await eventBus.Post(new SettingsChangedEvent(modifiedPropertiesBuilder.ToImmutable()));

            // Uses plain string inequality against the setup-time value, not the monitor's
            // comparer.
            if (InitialApplicationLocalization != CurrentApplicationLocalization)
            {
                Logger.LogDebug(
                    "Application localization changed from {InitialLocalization} to {CurrentLocalization}",
                    InitialApplicationLocalization,
                    CurrentApplicationLocalization);

                // The close waits until the user dismisses the message; if no message view model
                // comes back, it closes at once.
                var vm = await Navigator.NavigateMessage(AppResources.ApplicationLocalizationHasChanged, ct: ct);
                if (vm != null)
                {
                    await vm.Result;
                }
            }

            await DoCloseAsync(ct);
        }

        /// <summary>
        /// Discarding reverts nothing in the view model or session; it only leaves the page.
        /// Confirmation is asked only when tracked properties changed.
        /// </summary>
        private async Task DoDiscardAsync(CancellationToken ct = default)
        {
            await analyticsManager.Add(GetType(), "DiscardSettingsChanges");
        
            if (changeMonitor.HasChanges)
            {
                if (!await ConfirmDiscardChangesAsync(ct))
                {
                    return;
                }
            }
            
            await DoCloseAsync(ct);
        }

        /// <summary>
        /// On Android phones with a back stack, the back command is used; everywhere else the
        /// navigator closes this view model directly.
        /// </summary>
        private async Task DoCloseAsync(CancellationToken ct)
        {
            if (AppDeviceIdiom.IsAndroidPhone && CanGoBack)
            {
                GoBackCommand.InvokeCommand();
            }
            else
            {
                await Navigator.Close(this, ct: ct);
            }
        }

        /// <summary>
        /// Invalidates the session memory caches, then runs ExecuteDeleteWithBackoffAsync over the
        /// whole DrawingAssembly set with no filter. It then forces a full collection and waits for
        /// finalizers before closing. No analytics event is recorded here.
        /// </summary>
        private async Task DoRunGarbageCollectorAsync(CancellationToken ct = default)
        {
            SessionMemoryCache.InvalidateCaches();
            
            await dataActionExecutor.Run(async (dc, ct) =>
            {
                await dc.Set<DrawingAssembly>().ExecuteDeleteWithBackoffAsync(ct);
            }, ct);
        
            // Collect all generations of memory.
            GC.Collect();
        
            // Wait for finalizers to run
            GC.WaitForPendingFinalizers();

            await Navigator.Close(this, ct: ct);
        }

        private async Task DoDisplayAvailableLocalizationsAsync(CancellationToken ct = default)
        {
            // The analytics name is the class name joined with "DisplayAvailableLocalizations".
            await analyticsManager.Add(GetType(), nameof(SettingsViewModel) + "DisplayAvailableLocalizations");

            // Picker ids start at 1 and rise in the order the locales are listed. For example,
            // three supported locales get ids 1, 2 and 3, with the display name as Name and the
            // locale code as Description.
            long pickerId = 1;
            var localeList = SupportedLanguageTranslations.GetSupportedLocalizationsWithDisplayName()
                .Select(localeKeyValuePair =>
                    new ItemPickerListViewModel.PickerItem(
                        pickerId++,
                        localeKeyValuePair.Value,
                        localeKeyValuePair.Key))
                .ToList();
            
            // When the default locale's display name is not among the items, it is added at the
            // top with id 0. Because generated ids start at 1, this id cannot clash with them.
            if (localeList.FirstOrDefault(item => item.Name == SupportedLanguageTranslations.GetLocaleDisplayName(AppConstants.DefaultApplicationLocalization)) == null)
            {
                localeList.Insert(0, new ItemPickerListViewModel.PickerItem(0, SupportedLanguageTranslations.GetLocaleDisplayName(AppConstants.DefaultApplicationLocalization), AppConstants.DefaultApplicationLocalization));
            }

            ISet<long>? localeIdSelected;
            IsNavigatingToChildView = true;
            
            // The current choice is matched by locale code. With no match, the picker opens with
            // an empty selection.
            var currentlySelectedLocale = localeList
                .FirstOrDefault(item => item.Description == CurrentApplicationLocalization);
            
            var viewModel = await Navigator.Navigate<ItemPickerViewModel, ItemPickerListViewModel.Parameter>(
                new ItemPickerListViewModel.Parameter
                {
                    Title = AppResources.SelectLocale,
                    SelectedIds = currentlySelectedLocale == null
                        ? new HashSet<long>()
                        : new HashSet<long>(new[] { currentlySelectedLocale.Id }),
                    IsSingleValue = true,
                    CanClearValue = false,
                    Items = localeList,
                },
                ViewPresenterOptionsProvider.GetOptions("NavigationProxy"),
                ct);

            // When the picker cannot be opened, an error message is shown without waiting for it,
            // the failure is logged, and the setting is left unchanged.
            if (viewModel == null)
            {
                Utilities.TaskExtensions.RunAndForget(Navigator.NavigateMessage(AppResources.UnknownErrorOccurredPleaseTryAgain, ct: ct));
                Logger.LogError("{ViewModel} == null", nameof(viewModel));
                return;
            }

            // A cancelled picker is handled the same way as an empty selection.
            try
            {
                localeIdSelected = await viewModel.Result;
            }
            catch (OperationCanceledException)
            {
                localeIdSelected = null;
            }

            // With nothing chosen, the current locale and its display name stay as they were.
            if (localeIdSelected == null || localeIdSelected.Count == 0)
            {
                return;
            }

            // Only the first selected id is used, since the picker is single-value. Example:
            // choosing id 0 selects the inserted default locale.
            var selectedLocale = localeList
                .FirstOrDefault(item => item.Id == localeIdSelected?.First());

            // If the id matches no item, both properties fall back to AppResources.Unknown. The
            // change is only tracked here; it reaches the session when the user saves.
            CurrentApplicationLocalization = selectedLocale?.Description ?? AppResources.Unknown;
            CurrentApplicationLocalizationDisplayName = selectedLocale?.Name ?? AppResources.Unknown;
        }

        /// <summary>
        /// Returns the navigation task directly instead of awaiting it; the child-view flag is set
        /// before navigating, as in the locale picker.
        /// </summary>
        private Task DoDisplaySnapOnWrenchDiagnosticsAsync(CancellationToken ct = default)
        {
            IsNavigatingToChildView = true;
            return Navigator.Navigate<SnapOnWrenchDiagnosticsViewModel>(ct: ct);
        }
    }
}
