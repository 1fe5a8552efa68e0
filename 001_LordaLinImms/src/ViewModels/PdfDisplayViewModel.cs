using Microsoft.Maui.ApplicationModel.DataTransfer;

namespace LordaLin.Imms.ViewModels;

/// <summary>
/// Este es el ViewModel de la página <see cref="PdfDisplayView"/>. Es usado en <see cref="FormsCommon.FillCommon"/>.
/// </summary>
public sealed partial class PdfDisplayViewModel : ViewModelWithBackStack<PdfDisplayViewModel.Parameter>
{
    /// <summary>
    /// Parámetro de la página. Manda valores a <see cref="PdfDisplayViewModel"/>.
    /// </summary>
    public sealed class Parameter : ViewModelBackStackParameter
    {
        /// <summary>
        /// Hashing del archivo. (Archivos de almacenamiento local)
        /// </summary>
        public byte[]? Digest { get; set; }
        /// <summary>
        /// Ruta del archivo. (Archivos recibidos del almacenamiento externo)
        /// </summary>
        public string? InputFilePath { get; set; }
        /// <summary>
        /// Nombre del formulario.
        /// </summary>
        public required string Name { get; set; }
        /// <summary>
        /// Puede guardar archivo a almacenamiento local. (El archivo recibido es de almacenamiento local)
        /// </summary>
        public bool ShouldAllowLocalSave { get; set; }
        /// <summary>
        /// Puede guardar archivo a almacenamiento externo. (El archivo recibido es de almacenamiento externo)
        /// </summary>
        public bool ShouldAllowExternalSave { get; set; }
        /// <summary>
        /// Regresa a pagina anterior cuando la aplicacion se minimiza.
        /// </summary>
        public bool CloseOnAppBackground { get; set; }
    }
    /// <summary>
    /// Nombre del archivo temporal.
    /// </summary>
    private const string FileName = "pdf_temporal";
    /// <summary>
    /// <inheritdoc/>
    /// </summary>
    private readonly IFileManager fileManager;
    /// <summary>
    /// <inheritdoc/>
    /// </summary>
    private readonly IFilePresenter filePresenter;
    /// <summary>
    /// <inheritdoc/>
    /// </summary>
    private readonly IAnalyticsManager analyticsManager;
    /// <summary>
    /// <inheritdoc/>
    /// </summary>
    public readonly IHasUserSession HasUserSession;
    /// <summary>
    /// <inheritdoc/>
    /// </summary>
    private readonly IDataActionExecutor dataActionExecutor;
    /// <summary>
    /// <inheritdoc/>
    /// </summary>
    private readonly IAnnotationsProvider annotationsProvider;
    /// <summary>
    /// <inheritdoc/>
    /// </summary>
    private readonly IMessagePresenter messagePresenter;
    /// <summary>
    /// La hashing del archivo.
    /// </summary>
    private byte[]? digest;
    /// <summary>
    /// El hashing del archivo modificado.
    /// </summary>
    private byte[]? newDigest;
    /// <summary>
    /// La ruta del archivo.
    /// </summary>
    private string? inputFilePath;
    /// <summary>
    /// Releaser para callback. (Exactamente una sola vez)
    /// </summary>
    private bool hasCleanedUpDisplayedFile;
    /// <summary>
    /// Una callback asíncrona intencionalmente.
    /// conexión para devolver la hashing del archivo.
    /// </summary>
    private readonly TaskCompletionSource<byte[]?> result = new(TaskCreationOptions.RunContinuationsAsynchronously);

    /// <summary>
    /// Resultado para devolver la hashing del archivo.
    /// </summary>
    public Task<byte[]?> Result => result.Task;
    /// <summary>
    /// Nombre del formulario.
    /// </summary>
    public new string Name { get; private set; }
    /// <summary>
    /// Puede compartir o mandar al
    /// almacenamiento local o externo.
    /// </summary>
    public bool ShouldAllowSharing { get; private set; }
    /// <summary>
    /// Regresa a pagina anterior cuando se minimiza.
    /// </summary>
    public bool CloseOnAppBackground { get; private set; }
    /// <summary>
    /// Accion para llamar antes de guardar.
    /// </summary>
    public Func<Task>? SavePreAction { get; set; }
    /// <summary>
    /// Comando para manejar dispositivos no soportados.
    /// </summary>
    public ReactiveCommand<Unit, Unit> NotSupportedDeviceCommand { get; }
    /// <summary>
    /// Comando para compartir.
    /// </summary>
    public ReactiveCommand<Unit, Unit> ShareCommand { get; }
    /// <summary>
    /// Comando para guardar en almacenamiento local
    /// o externo.
    /// </summary>
    public ReactiveCommand<Unit, Unit> SaveCommand { get; }
    /// <summary>
    /// Comando para cerrar la página.
    /// </summary>
    public ReactiveCommand<Unit, Unit> CloseCommand { get; }
    /// <summary>
    /// Despliega mensaje de dar errores al cargar.
    /// </summary>
    public ReactiveCommand<Unit, Unit> DisplayLoadErrorMessageCommand { get; }
    /// <summary>
    /// <inheritdoc/>
    /// </summary>
    [Reactive]
    private string? filePath;
    /// <summary>
    /// Puede guardar en almacenamiento local
    /// </summary>
    [Reactive]
    private bool shouldAllowLocalSave;
    /// <summary>
    /// Puede guardar en almacenamiento externo
    /// </summary>
    [Reactive]
    private bool shouldAllowExternalSave;

    /// <summary>
    /// Constructor para inicializar los parámetros.
    /// </summary>
    /// <param name="navigator"><inheritdoc/></param>
    /// <param name="fileManager"><inheritdoc/></param>
    /// <param name="filePresenter"><inheritdoc/></param>
    /// <param name="hasUserSession"><inheritdoc/></param>
    /// <param name="analyticsManager"><inheritdoc/></param>
    /// <param name="dataActionExecutor"><inheritdoc/></param>
    /// <param name="annotationsProvider"><inheritdoc/></param>
    /// <param name="messagePresenter"><inheritdoc/></param>
    /// <exception cref="ArgumentNullException">Cuando se recibe nulo en el parámetro.</exception>
    public PdfDisplayViewModel(
        IViewModelNavigator navigator,
        IFileManager fileManager,
        IFilePresenter filePresenter,
        IHasUserSession hasUserSession,
        IAnalyticsManager analyticsManager,
        IDataActionExecutor dataActionExecutor,
        IAnnotationsProvider annotationsProvider,
        IMessagePresenter messagePresenter)
        : base(navigator)
    {
        this.fileManager = fileManager ?? throw new ArgumentNullException(nameof(fileManager));
        this.filePresenter = filePresenter ?? throw new ArgumentNullException(nameof(filePresenter));
        HasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));
        this.analyticsManager = analyticsManager ?? throw new ArgumentNullException(nameof(analyticsManager));
        this.dataActionExecutor = dataActionExecutor ?? throw new ArgumentNullException(nameof(dataActionExecutor));
        this.annotationsProvider = annotationsProvider ?? throw new ArgumentNullException(nameof(annotationsProvider));
        this.messagePresenter = messagePresenter ?? throw new ArgumentNullException(nameof(messagePresenter));

        NotSupportedDeviceCommand = ReactiveCommand.CreateFromTask(NotSupportedDeviceAsync);
        ShareCommand = ReactiveCommand.CreateFromTask(DoSharePdfAsync);
        // Save can run only while ShouldAllowLocalSave is true. DoSaveAsync changes that flag, so
        // changes are observed on the main thread before they reach the command.
        SaveCommand = LockableReactiveCommand.CreateFromTask(
            FuncDecorator.SynchronizedTaskNoWait(DoSaveAsync),
            this
                .WhenAnyValue(vm => vm.ShouldAllowLocalSave)
                .ObserveOn(RxApp.MainThreadScheduler));
        CloseCommand = ReactiveCommand.Create(DoClose);
        DisplayLoadErrorMessageCommand = ReactiveCommand.CreateFromTask(DoDisplayLoadErrorMessageAsync);
    }

    /// <summary>
    /// <inheritdoc/>
    /// </summary>
    /// <remarks>Carga la hashing de otro archivo a local</remarks>
    public override async Task Initialize(CancellationToken ct = default)
    {
        // The stored file named by the digest wins over the input path. It is shown through a copy
        // made under the temporary file name, and that copy is what CleanupDisplayedFile later
        // deletes. With neither source present, FilePath stays null.
        FilePath = digest != null && fileManager.Exists(FileManagerType.File, digest)
            ? filePresenter.GetFileCopy(digest, FileName)
            : !string.IsNullOrWhiteSpace(inputFilePath) && File.Exists(inputFilePath)
                // Example: Device finishes processing an image - the image is displayed in a MAUI webview - a queued up APP event navigates to the relevant page.
                ? inputFilePath
                : null;

        // A null FilePath also lands here, because File.Exists returns false for null.
        if (!File.Exists(FilePath))
        {
            // The page closes and shows the not-found message before the throw. The
            // OperationCanceledException then stops the rest of initialization, so the user lookup
            // never runs.
            await FileNotFoundAsync(ct);
            throw new OperationCanceledException($"File '{Name}' not found");
        }

        // A missing user is treated as an error, not as "no permissions".
        var user = await dataActionExecutor.Run(
            (dc, ct) => UserQueries.GetUserAsync(dc, HasUserSession, ct), ct)
            ?? throw new InvalidOperationException("user");

        // Sharing is granted per user here, separately from the save flags that come from the
        // parameter.
        ShouldAllowSharing = UserPermissionExportExtensions.CanExportEntityDetails(user);
    }

    /// <summary>
    /// Limpia recursos y finaliza procesos.
    /// </summary>
    public override void Dispose()
    {
        // Result completes with the new digest only if a save succeeded, and with null otherwise.
        // TrySetResult keeps a second Dispose from throwing. Because continuations run
        // asynchronously, code awaiting Result does not run inline inside Dispose.
        result.TrySetResult(newDigest);
        base.Dispose();
    }

    /// <summary>
    /// Elimina archivos que se necesita limpiar.
    /// </summary>
    public void CleanupDisplayedFile()
    {
        // NOTE: Multiple calls may occur when the view is destroyed, e.g. on navigation AND application exit.
        if (hasCleanedUpDisplayedFile)
            return;

        // The flag is set before the delete, so a failed delete is never retried on a later call.
        hasCleanedUpDisplayedFile = true;

        try
        {
            if (FilePath != null && File.Exists(FilePath))
                File.Delete(FilePath);
        }
        catch (Exception ex)
        {
            // A failed delete is swallowed so that the image annotations below are still cleared.
            ExceptionHandler.OnIgnoredException(ex);
        }

        // This runs on the first call even when there was no file to delete.
        annotationsProvider.ClearAll(AnnotationType.Image);
    }

    /// <summary>
    /// <inheritdoc/>
    /// </summary>
    /// <param name="parameter"><inheritdoc/></param>
    public override void SetParameter(Parameter parameter)
    {
        // Base parameters are applied first. The fields below are read later by Initialize, so
        // this must run before it.
        base.SetParameter(parameter);

        digest = parameter.Digest;
        inputFilePath = parameter.InputFilePath;
        Name = parameter.Name;
        // This flag also gates SaveCommand, so it decides whether saving is enabled from the
        // start.
        ShouldAllowLocalSave = parameter.ShouldAllowLocalSave;
        ShouldAllowExternalSave = parameter.ShouldAllowExternalSave;
        CloseOnAppBackground = parameter.CloseOnAppBackground;
    }

    /// <summary>
    /// Obtiene los archivos de imagen por tipo.
    /// </summary>
    /// <param name="type">Tipo de archivo.</param>
    /// <returns>Lista de archivos.</returns>
    public IEnumerable<FileInfo> GetAnnotationFiles(AnnotationType type)
        => annotationsProvider.GetAll(type).OrderBy(it => it.LastWriteTime);

    /// <summary>
    /// Regresa a la página anterior y presenta página de que el dispositivo no esta soportado.
    /// </summary>
    /// <param name="ct">Token de cancelación.</param>
    /// <returns>Tarea para esperar.</returns>
    private async Task NotSupportedDeviceAsync(CancellationToken ct)
    {
        // The page closes before the message is shown, so the message does not appear on top of
        // the PDF page.
        await analyticsManager.Add(GetType(), "PdfDisplayViewNotSupported");
        await Navigator.Close(this, ct: ct);
        await Navigator.NavigateMessage(AppResources.ThisDeviceDoesNotSupportPdfForms, ct: ct);
    }
    /// <summary>
    /// Regresa a la página anterior y presenta página de que el archivo no existe.
    /// </summary>
    /// <param name="ct">Token de cancelación.</param>
    /// <returns>Tarea para esperar.</returns>
    private async Task FileNotFoundAsync(CancellationToken ct)
    {
        // Same order as the unsupported-device path: record, close, then inform the user.
        await analyticsManager.Add(GetType(), "PdfDisplayViewFileNotFound");
        await Navigator.Close(this, ct: ct);
        await Navigator.NavigateMessage($"{AppResources.FileNotFound}: {Name}", ct: ct);
    }
    /// <summary>
    /// Comparte el archivo.
    /// </summary>
    private async Task DoSharePdfAsync()
        => await App.Essentials.Get<IShare>().RequestAsync(new ShareFileRequest
        {
            Title = AppResources.Share,
            File = new ShareFile(FilePath)
        });

    /// <summary>
    /// Guarda el archivo.
    /// </summary>
    /// <param name="ct">Token de cancelación.</param>
    /// <remarks>Se cierra hasta que se guarde el archivo.</remarks>
    private async Task DoSaveAsync(CancellationToken ct = default)
    {
        // Saving is disabled first so a second tap cannot start another save. This method never
        // sets the flag back to true, on failure paths included.
        ShouldAllowLocalSave = false;
        if (SavePreAction != null)
        {
            try
            {
                // If the pre-action throws, the save stops before any hashing or writing, and the
                // page stays open.
                await SavePreAction();
            }
            catch (Exception pre)
            {
                ExceptionHandler.OnIgnoredException(pre);
                await Navigator.NavigateMessage(AppResources.FailedToSave, ct: ct);
                return;
            }
        }
        await analyticsManager.Add(GetType(), "PdfDisplayViewSave");

        // A missing file ends the save without a message and without closing the page.
        if (FilePath == null || !File.Exists(FilePath))
            return;

        FileStream? stream = null;
        try
        {
            stream = new FileStream(FilePath, FileMode.Open);
            // Hashing reads the stream to its end. The position must go back to the start before
            // Save, or an empty remainder would be stored under this hash.
            var fileHash = fileManager.GetFileHash(stream);
            if (fileHash == null)
            {
                await Navigator.NavigateMessage(AppResources.FailedToSave, ct: ct);
                return;
            }
            if (stream.CanSeek)
            {
                stream.Seek(0, SeekOrigin.Begin);
            }
            else
            {
                // When the stream cannot seek, it is reopened to read the file again from the
                // beginning.
                await stream.DisposeAsync();
                stream = new FileStream(FilePath, FileMode.Open);
            }
            // The file is stored under its new content hash.
            await fileManager.Save(FileManagerType.File, stream, fileHash, ct);
            // This is set only after Save finishes, so Result never carries a hash whose file was
            // not written.
            newDigest = fileHash;
        }
        catch (IOException ex)
        {
            // Only IOException is turned into a failed-save message. Other exceptions pass on to
            // the command.
            ExceptionHandler.OnIgnoredException(ex);
            await Navigator.NavigateMessage(AppResources.FailedToSave, ct: ct);
            return;
        }
        finally
        {
            // This disposes whichever stream is current, including one reopened above.
            if (stream != null)
                await stream.DisposeAsync();
        }

        // The page closes only after a successful save. Every failure path returns before this
        // line and leaves the page open.
        await Navigator.Close(this, ct: ct);
    }

    /// <summary>
    /// Cierra la página.
    /// </summary>
    private void DoClose()
    {
        // The analytics call is not awaited, so closing the page does not wait on it.
        analyticsManager.Add(GetType(), "PdfDisplayViewClose").RunAndForget();
        // The close task is discarded, so the command returns at once.
        _ = Navigator.Close(this);
    }

    /// <summary>
    /// Despliega un mensaje de error.
    /// </summary>
    /// <param name="ct">Token de cancelación.</param>
    /// <returns>Tarea para esperar.</returns>
    private async Task DoDisplayLoadErrorMessageAsync(CancellationToken ct)
    {
        try
        {
            var result = await messagePresenter.Present(
                messageTitle: AppResources.OpenPdf,
                messageText: AppResources.PdfFileFailedToLoad,
                dismissText: AppResources.Close,
                options: ViewPresenterOptionsProvider.GetOptions(),
                ct: ct);
            // This waits for the user to dismiss the message before the page closes, when the
            // presenter returns something to wait on.
            if (result != null)
                await result.Result;
        }
        finally
        {
            // The page closes even when presenting the message throws or is cancelled.
            CloseCommand.InvokeCommand();
        }
    }

    /// <summary>
    /// Ha especificado entrada de archivo.
    /// </summary>
    public bool HasSpecifiedFileInput => !string.IsNullOrWhiteSpace(inputFilePath);
}
