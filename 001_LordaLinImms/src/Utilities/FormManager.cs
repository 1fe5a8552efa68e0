/*
 * Opens task forms and work form images for the user. Each Show...Form method posts a
 * LogMemoryEvent and gets a model from the form-download methods of this class. It narrows the
 * requested display type by the entity's current rights and passes the model to ShowFormAsync.
 * ShowFormAsync restores or discards auto-saved input, fetches missing PDF files, navigates to the
 * native or PDF view and returns the task status the view produces. The injected services are
 * shared by every partial part of FormManager, and a null result means the form was not shown.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using LordaLin.Imms.Actions;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Views;

namespace LordaLin.Imms.Utilities;

public sealed partial class FormManager : IFormManager
{
    private readonly IDataActionExecutor dataActionExecutor;
    private readonly IViewModelNavigator navigator;
    private readonly IHasUserSession hasUserSession;
    private readonly IFileManager fileManager;
    private readonly INetworkActionExecutor networkActionExecutor;
    private readonly INetworkActionMonitor networkActionMonitor;
    private readonly INetworkStatusMonitor networkStatusMonitor;
    private readonly IEventBus eventBus;
    private readonly IFormAutoSaveManager formAutoSaveManager;
    private readonly IMessagePresenter messagePresenter;
    /// <summary>
    /// Obtained from the app's logging helper, not injected.
    /// </summary>
    private readonly ILogger logger = Diagnostics.Logging.GetLogger<FormManager>();

    /// <summary>
    /// Every dependency is required; a null argument throws ArgumentNullException naming it.
    /// </summary>
    public FormManager(IDataActionExecutor dataActionExecutor, IViewModelNavigator navigator, IHasUserSession hasUserSession,
        IFileManager fileManager, INetworkActionExecutor networkActionExecutor, INetworkActionMonitor networkActionMonitor,
        INetworkStatusMonitor networkStatusMonitor, IEventBus eventBus, IFormAutoSaveManager formAutoSaveManager,
        IMessagePresenter messagePresenter)
    {
        this.dataActionExecutor = dataActionExecutor ?? throw new ArgumentNullException(nameof(dataActionExecutor));
        this.navigator = navigator ?? throw new ArgumentNullException(nameof(navigator));
        this.hasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));
        this.fileManager = fileManager ?? throw new ArgumentNullException(nameof(fileManager));
        this.networkActionExecutor = networkActionExecutor ?? throw new ArgumentNullException(nameof(networkActionExecutor));
        this.networkActionMonitor = networkActionMonitor ?? throw new ArgumentNullException(nameof(networkActionMonitor));
        this.networkStatusMonitor = networkStatusMonitor ?? throw new ArgumentNullException(nameof(networkStatusMonitor));
        this.eventBus = eventBus ?? throw new ArgumentNullException(nameof(eventBus));
        this.formAutoSaveManager = formAutoSaveManager ?? throw new ArgumentNullException(nameof(formAutoSaveManager));
        this.messagePresenter = messagePresenter ?? throw new ArgumentNullException(nameof(messagePresenter));
    }

    /// <summary>
    /// Returns null when no model could be built or the form could not be shown, and otherwise the
    /// status returned by the form view. The other Show...Form methods follow the same steps for
    /// their task kinds.
    /// </summary>
    public async Task<TaskStatus?> ShowPmTaskForm(DataContext dc, long id, TransitionDetailsModel? transitionDetails = null,
        FormDisplayType formDisplayType = FormDisplayType.Editable, bool forcePreload = false, bool isBulk = false, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);
        ct.ThrowIfCancellationRequested();

        await eventBus.Post(new LogMemoryEvent());

        var model = await GetPmTaskFormModelAsync(dc, id, transitionDetails, forcePreload, isBulk, ct);
        if (model is null)
        {
            logger.LogInformation("Model with {Id} is not found", id);
            return null;
        }

        var displayType = await GetDisplayTypeAsync(dc, model, formDisplayType, ct);
        return await ShowFormAsync(dc, model, displayType, ct);
    }

    public async Task<TaskStatus?> ShowDeviceTaskForm(DataContext dc, long id, TransitionDetailsModel? transitionDetails = null,
        FormDisplayType formDisplayType = FormDisplayType.Editable, bool forcePreload = false, bool isBulk = false, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);
        ct.ThrowIfCancellationRequested();

        await eventBus.Post(new LogMemoryEvent());

        var model = await GetDeviceTaskFormModelAsync(dc, id, transitionDetails, forcePreload, isBulk, ct);
        if (model is null)
        {
            logger.LogInformation("Model with {Id} is not found", id);
            return null;
        }

        var displayType = await GetDisplayTypeAsync(dc, model, formDisplayType, ct);
        return await ShowFormAsync(dc, model, displayType, ct);
    }

    public async Task<TaskStatus?> ShowCaseFormTaskForm(DataContext dc, long id,
        FormDisplayType formDisplayType = FormDisplayType.Editable, bool forcePreload = false, bool isBulk = false, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);
        ct.ThrowIfCancellationRequested();

        await eventBus.Post(new LogMemoryEvent());

        var model = await GetCaseFormTaskFormModelAsync(dc, id, forcePreload, isBulk, ct);
        if (model is null)
        {
            logger.LogInformation("Model with {Id} is not found", id);
            return null;
        }

        var displayType = await GetDisplayTypeAsync(dc, model, formDisplayType, ct);
        return await ShowFormAsync(dc, model, displayType, ct);
    }

    public async Task<TaskStatus?> ShowWorkTicketFormTaskForm(DataContext dc, long id,
        FormDisplayType formDisplayType = FormDisplayType.Editable, bool forcePreload = false, bool isBulk = false, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);
        ct.ThrowIfCancellationRequested();

        await eventBus.Post(new LogMemoryEvent());

        var model = await GetWorkTicketFormTaskFormModelAsync(dc, id, forcePreload, isBulk, ct);
        if (model is null)
        {
            logger.LogInformation("Model with {Id} is not found", id);
            return null;
        }

        var displayType = await GetDisplayTypeAsync(dc, model, formDisplayType, ct);
        return await ShowFormAsync(dc, model, displayType, ct);
    }

    /// <summary>
    /// Shows a work form image in the PDF display view. Only models whose WorkFormImageType equals
    /// the enum default are accepted; any other value throws InvalidOperationException. A null
    /// digest or a failed download shows a message and returns.
    /// </summary>
    public async Task ShowWorkFormImageAsync(DataContext dc, WorkFormImageDisplayModel model, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);
        ArgumentNullException.ThrowIfNull(model);

        if (model.WorkFormImageType != default)
        {
            throw new InvalidOperationException(nameof(model.WorkFormImageType));
        }

        ct.ThrowIfCancellationRequested();

        await eventBus.Post(new LogMemoryEvent());

        if (model.Digest is null)
        {
            logger.LogInformation("Work form image digest is null");
            await ShowMessageAsync(AppResources.WorkFormImageFailedToDownload, ct);
            return;
        }

        // The && short-circuits: the download runs only when no file with this digest exists in
        // the File store, and its failure counts only then.
        if (fileManager.Exists(FileManagerType.File, model.Digest) is false && await DownloadWorkFormImageAsync(model, ct) is false)
        {
            await ShowMessageAsync(AppResources.WorkFormImageFailedToDownload, ct);
            return;
        }

        var parameter = new PdfDisplayViewModel.Parameter
        {
            Digest = model.Digest,
            Name = model.FileName,
            BackStack = navigator.GetBackStack(false, () => ImmutableStack<ViewModelBackStackEntry>.Empty),
        };

        await navigator.Navigate<PdfDisplayViewModel, PdfDisplayViewModel.Parameter>(parameter,
            ViewPresenterOptionsProvider.GetOptions(null, null, DuplicateViewModelPolicy.Allow), ct);
    }

    /// <summary>
    /// Matches the exact, case-sensitive texts Pass and Fail; anything else, including pass or
    /// null, yields NotSet.
    /// </summary>
    public static FormResult GetFormResult(string text)
    {
        return text switch
        {
            "Pass" => FormResult.Pass,
            "Fail" => FormResult.Fail,
            _ => FormResult.NotSet,
        };
    }

    /// <summary>
    /// Narrows the requested type by the entity's rights. Without the action right the result is
    /// ReadOnlyNoActions, whatever was asked. Otherwise Editable and ReadOnlyCanBeEditable fall
    /// back to ReadOnly without the update right, ReadOnly stays, and any other request becomes
    /// ReadOnlyNoActions. Example: Editable with update false and actions true yields ReadOnly. A
    /// model without an entity keeps the requested type.
    /// </summary>
    private static async Task<FormDisplayType> GetDisplayTypeAsync(DbContext dc, EntityBaseFormModel model, FormDisplayType formDisplayType,
        CancellationToken ct)
    {
        if (model.BaseEntity is null)
        {
            return formDisplayType;
        }

        var canUpdate = await model.BaseEntity.CanUpdateFormAsync(dc, ct);
        if (await model.BaseEntity.CanExecuteFormActionAsync(dc, ct) is false)
        {
            return FormDisplayType.ReadOnlyNoActions;
        }

        return formDisplayType switch
        {
            FormDisplayType.Editable => canUpdate ? FormDisplayType.Editable : FormDisplayType.ReadOnly,
            FormDisplayType.ReadOnly => FormDisplayType.ReadOnly,
            FormDisplayType.ReadOnlyCanBeEditable => canUpdate ? FormDisplayType.ReadOnlyCanBeEditable : FormDisplayType.ReadOnly,
            _ => FormDisplayType.ReadOnlyNoActions,
        };
    }

    /// <summary>
    /// Shows the model and awaits the view's result. It refuses a model without an entity, or one
    /// whose revision is missing or lacks full record data. Auto-save is offered only for Editable
    /// display. For PDF forms the template and, where needed, the XFDF data are downloaded first,
    /// and the PDF view opens only when the current platform's flag allows it.
    /// </summary>
    private async Task<TaskStatus?> ShowFormAsync(DbContext dc, EntityBaseFormModel model, FormDisplayType displayType, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        if (model.BaseEntity is null)
        {
            logger.LogInformation("Model.BaseEntity is null");
            await ShowMessageAsync(AppResources.EntityCouldNotBeResolvedForTheForm, ct);
            return null;
        }

        var formRevision = await model.BaseEntity.GetFormRevisionAsync(dc, ct);
        if (formRevision is null || formRevision.HasFullRecordData() is false)
        {
            logger.LogInformation("Model.BaseEntity Form Revision is null");
            await ShowMessageAsync(AppResources.FormRevisionIsNotDownloaded, ct);
            return null;
        }

        // Only editable forms consult the auto-save store; declining the restore clears the saved
        // input.
        if (displayType == FormDisplayType.Editable && await formAutoSaveManager.HasAutoSaveAsync(model, ct))
        {
            if (await RestoreFromAutoSaveConfirmAsync(formAutoSaveManager.GetSaveDate(model), ct))
            {
                await formAutoSaveManager.Restore(model, ct);
            }
            else
            {
                formAutoSaveManager.Clear(model);
            }
        }

        var formType = GetFormType(model);
        try
        {
            switch (formType)
            {
                case FormType.Native:
                    var nativeFormViewModel = await navigator.Navigate<NativeFormViewModel, TaskFormViewModel.Parameter>(new TaskFormViewModel.Parameter
                    {
                        Model = (EntityNativeFormModel)model,
                        DisplayType = displayType,
                        FormManager = this,
                        BackStack = navigator.GetBackStack(false, () => ImmutableStack<ViewModelBackStackEntry>.Empty),
                    }, ViewPresenterOptionsProvider.GetOptions(null, null, DuplicateViewModelPolicy.Allow), ct);

                    if (nativeFormViewModel is null)
                    {
                        return null;
                    }

                    return await nativeFormViewModel.Result;
                case FormType.Pdf:
                    var isDownloaded = false;
                    var pdfFormModel = (EntityPdfFormModel)model;

                    // Each download needs a ready connection and sets its flag only after it
                    // succeeds, so a failed attempt leaves the flag false on the model.
                    if (pdfFormModel.IsPdfDownloaded is false)
                    {
                        if (networkStatusMonitor.IsServerConnectionReady() is false)
                        {
                            await ShowMessageAsync(AppResources.OfflineCheckConnection, ct);
                            return null;
                        }

                        if (await DownloadPdfAsync(dc, pdfFormModel, ct) is false)
                        {
                            await ShowMessageAsync(AppResources.PdfFormFailedToDownload, ct);
                            return null;
                        }

                        pdfFormModel.IsPdfDownloaded = true;
                        isDownloaded = true;
                    }

                    // Field data is fetched only when the model has an XFDF path, it has not been
                    // downloaded yet, and the model was not restored from auto-save.
                    if (pdfFormModel.XfdfPath is not null && pdfFormModel.IsXfdfDownloaded is false && pdfFormModel.RestoredFromAutoSave is false)
                    {
                        if (networkStatusMonitor.IsServerConnectionReady() is false)
                        {
                            await ShowMessageAsync(AppResources.OfflineCheckConnection, ct);
                            return null;
                        }

                        if (await DownloadXfdfAsync(dc, pdfFormModel, ct) is false)
                        {
                            await ShowMessageAsync(AppResources.PdfFormDataFailedToDownload, ct);
                            return null;
                        }

                        pdfFormModel.IsXfdfDownloaded = true;
                        isDownloaded = true;
                    }

                    // One PdfFormDownloadEvent is posted if either file was downloaded in this
                    // call.
                    if (isDownloaded)
                    {
                        await eventBus.Post(new PdfFormDownloadEvent(pdfFormModel));
                    }

                    // && binds tighter than ||, so each platform is paired with its own flag; a
                    // platform whose flag is off falls through to the not-supported message.
                    if (AppDeviceIdiom.IsAndroid && BranchBehaviors.IsPsPdfKitEnabledForAndroid ||
                        AppDeviceIdiom.IsApple && BranchBehaviors.IsPsPdfKitEnabledForIos ||
                        AppDeviceIdiom.IsWindows && BranchBehaviors.IsPsPdfKitEnabledForWindows)
                    {
                        var pdfFormViewModel = await navigator.Navigate<PdfFormViewModel, TaskFormViewModel.Parameter>(new TaskFormViewModel.Parameter
                        {
                            Model = pdfFormModel,
                            DisplayType = displayType,
                            FormManager = this,
                            BackStack = navigator.GetBackStack(false, () => ImmutableStack<ViewModelBackStackEntry>.Empty),
                        }, ViewPresenterOptionsProvider.GetOptions(null, null, DuplicateViewModelPolicy.Allow), ct);

                        if (pdfFormViewModel is null)
                        {
                            return null;
                        }

                        return await pdfFormViewModel.Result;
                    }

                    await ShowMessageAsync(AppResources.PdfFormsAreNotSupported, ct);
                    return null;
                default:
                    throw new ArgumentOutOfRangeException(nameof(formType), formType, null);
            }
        }
        catch (NullReferenceException ex)
        {
            // A null reference thrown during navigation or view setup is logged, tracked with the
            // form type, and shown as a display failure rather than propagated.
            logger.LogError(ex, "{Method}: {Message}", nameof(ShowFormAsync), ex.Message);
            CrashHelper.TrackError(ex, new Dictionary<string, string>
            {
                { AppResources.FormType, formType.ToString() },
            }, null, true);
            await ShowMessageAsync(AppResources.FormFailedToDisplay, ct);
            return null;
        }
    }

    /// <summary>
    /// Asks whether to restore auto-saved input, showing the save date and time when known. Restore
    /// is chosen when the presented message's awaited Result is false, with No and Yes passed in
    /// that order; a null message means no restore.
    /// </summary>
    private async Task<bool> RestoreFromAutoSaveConfirmAsync(DateTime? lastAutoSaveUpdate, CancellationToken ct = default)
    {
        var saveDate = lastAutoSaveUpdate is { } date
            ? $"{date.ToShortDateString()} {AppResources.AtLowercase} {date.ToShortTimeString()}"
            : string.Empty;

        var message = await messagePresenter.Present(string.Format(AppResources.RestoreFromAutoSave, saveDate), true,
            AppResources.No, AppResources.Yes, null, ct);

        return message is not null && await message.Result is false;
    }

    /// <summary>
    /// The three task queries include Form.Current and FormData.Revision and read without tracking
    /// but with identity resolution. As a result dc does not track the returned task, and related
    /// entities shared within the query appear as one instance.
    /// </summary>
    private static Task<ImmsTask?> GetImmsTaskAsync(DbContext dc, long id, CancellationToken ct)
    {
        return dc.Set<ImmsTask>()
                 .Include(it => it.Form!.Current)
                 .Include(it => it.FormData!.Revision)
                 .AsNoTrackingWithIdentityResolution()
                 .FirstOrDefaultAsync(it => it.Id == id, ct);
    }

    private static Task<SRFormTask?> GetCaseFormTaskAsync(DbContext dc, long id, CancellationToken ct)
    {
        return dc.Set<SRFormTask>()
                 .Include(it => it.Form!.Current)
                 .Include(it => it.FormData!.Revision)
                 .AsNoTrackingWithIdentityResolution()
                 .FirstOrDefaultAsync(it => it.Id == id, ct);
    }

    private static Task<WTFormTask?> GetWorkTicketFormTaskAsync(DbContext dc, long id, CancellationToken ct)
    {
        return dc.Set<WTFormTask>()
                 .Include(it => it.Form!.Current)
                 .Include(it => it.FormData!.Revision)
                 .AsNoTrackingWithIdentityResolution()
                 .FirstOrDefaultAsync(it => it.Id == id, ct);
    }

    /// <summary>
    /// Maps the model class to the view kind; any other model class throws.
    /// </summary>
    private static FormType GetFormType(EntityBaseFormModel model)
    {
        return model switch
        {
            EntityNativeFormModel => FormType.Native,
            EntityPdfFormModel => FormType.Pdf,
            _ => throw new ArgumentOutOfRangeException(),
        };
    }
}
