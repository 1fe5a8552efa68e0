/*
 * Shows the 3D model for one device by turning its stored viewer URL into an absolute Uri and
 * exposing it as ModelUri. OpenAsync resolves the URL before navigating. When nothing resolves it
 * presents a message and does not navigate; otherwise it passes the absolute form in the
 * parameter. SetParameter resolves that string again and keeps it, and Initialize queries the
 * device row only when no preloaded Uri exists. Relative URLs are resolved against the current
 * user session's Uri.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using LordaLin.Imms.Data;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;

using Microsoft.EntityFrameworkCore;

using ReactiveUI;
using ReactiveUI.SourceGenerators;

using Unit = System.Reactive.Unit;

namespace LordaLin.Imms.ViewModels;

/// <summary>
///     Displays the 3D model of an Autodesk Construction Cloud asset for a device.
/// </summary>
public sealed partial class AccModelViewModel : ViewModelWithBackStack<AccModelViewModel.Parameter>
{
    private readonly IDataActionExecutor dataActionExecutor;
    private readonly IHasUserSession hasUserSession;

    /// <summary>
    /// Kept from SetParameter so Initialize can query the device when the parameter carried no
    /// usable URL.
    /// </summary>
    private long deviceId;
    private Uri? preloadedModelUri;
    /// <summary>
    /// Source-generated into a ModelUri property that raises change notifications; stays null when
    /// neither the parameter nor the database yields a URL.
    /// </summary>
    [Reactive] private Uri? modelUri;

    public AccModelViewModel(IViewModelNavigator navigator, IDataActionExecutor dataActionExecutor,
        IHasUserSession hasUserSession) : base(navigator)
    {
        this.dataActionExecutor = dataActionExecutor ?? throw new ArgumentNullException(nameof(dataActionExecutor));
        this.hasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));
        CloseCommand =
            ReactiveCommand.CreateFromTask(FuncDecorator.SynchronizedTaskNoWait(DoCloseAsync)!);
    }

    public ReactiveCommand<Unit, Unit> CloseCommand { get; }

    public override void SetParameter(Parameter parameter)
    {
        base.SetParameter(parameter);

        deviceId = parameter.DeviceId;
        // An absolute string, as OpenAsync passes, resolves to itself; a null or blank value
        // leaves this null and defers to the database lookup in Initialize.
        preloadedModelUri = ResolveAccModelUri(hasUserSession, parameter.AccModelViewerUrl);
    }

    public override async Task Initialize(CancellationToken ct = default)
    {
        var resolvedModelUri = preloadedModelUri
                               ?? await ResolveAccModelUriAsync(dataActionExecutor, hasUserSession, deviceId, ct);
        // With no URL or an invalid one, ModelUri keeps its previous value and no message is shown
        // here, unlike OpenAsync.
        if (resolvedModelUri == null)
        {
            return;
        }

        ModelUri = resolvedModelUri;
    }

    public static async Task OpenAsync(IViewModelNavigator navigator, IDataActionExecutor dataActionExecutor,
        IHasUserSession hasUserSession, IMessagePresenter messagePresenter,
        long deviceId, IImmutableStack<ViewModelBackStackEntry> backStack,
        CancellationToken ct = default, string? accModelViewerUrl = null)
    {
        var modelUri = ResolveAccModelUri(hasUserSession, accModelViewerUrl)
                       ?? await ResolveAccModelUriAsync(dataActionExecutor, hasUserSession, deviceId, ct);
        if (modelUri is not { } resolvedModelUri)
        {
            await messagePresenter.Present(AppResources.UnableToLoad3DViewUrlUnavailable, false, ct: ct);
            return;
        }

        var parameter = new Parameter
        {
            DeviceId = deviceId,
            BackStack = backStack,
            AccModelViewerUrl = resolvedModelUri.AbsoluteUri
        };
        await navigator.Navigate<AccModelViewModel, Parameter>(parameter, ct: ct);
    }

    private Task DoCloseAsync(CancellationToken ct = default)
    {
        return Navigator.Close(this, ct: ct);
    }

    private static async Task<Uri?> ResolveAccModelUriAsync(IDataActionExecutor dataActionExecutor,
        IHasUserSession hasUserSession,
        long deviceId,
        CancellationToken ct)
    {
        // Projects only the URL column; FirstOrDefaultAsync yields null when no device has this
        // id, which the resolver turns into a null Uri.
        var accModelViewerUrl = await dataActionExecutor.Run((dc, ct2) =>
                dc.Set<Data.Entities.Device>()
                    .Where(device => device.Id == deviceId)
                    .Select(device => device.AccModelViewerUrl)
                    .FirstOrDefaultAsync(ct2),
            ct);

        return ResolveAccModelUri(hasUserSession, accModelViewerUrl);
    }

    internal static Uri? ResolveAccModelUri(IHasUserSession hasUserSession, string? accModelViewerUrl)
    {
        if (string.IsNullOrWhiteSpace(accModelViewerUrl))
        {
            return null;
        }

        if (Uri.TryCreate(new Uri(hasUserSession.UserSession.Uri.AbsoluteUri), accModelViewerUrl, out var uri))
        {
            return uri;
        }

        // Malformed input is reported but not thrown, so callers only see null.
        ExceptionHandler.OnIgnoredException(new UriFormatException($"Invalid ACC model URL: {accModelViewerUrl}"));

        return null;
    }

    public sealed class Parameter : ViewModelBackStackParameter
    {
        public long DeviceId { get; init; }

        public string? AccModelViewerUrl { get; init; }
    }
}
