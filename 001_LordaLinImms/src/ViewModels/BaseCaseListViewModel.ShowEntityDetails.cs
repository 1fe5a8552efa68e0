/*
 * Shows the details of one case in the right frame, and lets a newer click take over from an older
 * one. Each call starts a request from caseDetailsRequestLifecycle and does all its work under
 * that request's token. The nested navigation method checks the token between steps. It sets the
 * selection, opens the sidebar, records a diagnostics activity, and then either reuses a details
 * view that already shows the same case or navigates to a new one. Afterwards it closes details
 * views that are out of date, and it notifies only while the request is still current.
 */
using System.Collections.Immutable;
using System.Reactive;
using System.Reactive.Linq;
using DynamicData;
using FluentValidation;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;
using Microsoft.EntityFrameworkCore;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using Splat;

namespace LordaLin.Imms.ViewModels;

public abstract partial class BaseCaseListViewModel<TParameter> : ScreenViewModelWithContractFilter<TParameter>, IViewModelWithEntityDetails, IInfiniteScrollLoader, IExportableListViewModel where TParameter : BaseCaseListParameter, new()
{
    /// <summary>
    /// Shows the case details for the case list item with the supplied <paramref name="entityId"/>.
    /// </summary>
    /// <param name="entityId">The id of the case to show in the details.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>The task.</returns>
    public virtual async Task ShowEntityDetails(long entityId, CancellationToken ct = default)
    {
        // Every step below checks request.Token, not ct, so the request's own cancellation stops
        // the navigation too.
        var request = caseDetailsRequestLifecycle.Begin(ct, DisposeToken);
        var linkedCt = request.Token;

        // A cancellation is swallowed only when the caller's ct was not cancelled; if the caller
        // cancelled, the exception reaches the caller.
        try
        {
            await PerformCaseDetailsNavigationAsync();
        }
        catch (OperationCanceledException) when (!ct.IsCancellationRequested)
        {
            // Superseded by a newer click or app disposal.
        }
        finally
        {
            // Complete runs whether navigation finished, was cancelled or threw.
            request.Complete();
        }

        async Task PerformCaseDetailsNavigationAsync()
        {
            // This check comes before any state changes, so a request that is already cancelled
            // leaves SelectedEntityId and the sidebar as they were.
            linkedCt.ThrowIfCancellationRequested();

            SelectedEntityId = entityId;
            await EventBus.Post(new DisplaySideBarEvent(true));

            AppRunDiagnosticsRecorder.RecordActivity(
                "CaseDetails",
                $"{nameof(BaseCaseListViewModel<>)}.{nameof(ShowEntityDetails)}",
                new Dictionary<string, string>()
                    .WithId(entityId, "CaseId")
                    .WithProperty("ViewModel", GetType().Name)
                    .WithProperty("IsSecondaryView", IsSecondaryView.ToString()),
                AppRunActivityPersistence.Immediate);

            // The post and the diagnostics call above can take time, so the token is checked again
            // before search and navigation are touched.
            linkedCt.ThrowIfCancellationRequested();

            if (this is IRightFrameLocallySearchableListViewModel search)
                search.DeactivateSearch(Navigator);

            // Navigation is skipped when the last RightFrame entry already shows this case. For
            // example, a second click on case 42 while case 42 is shown only calls
            // OnCurrentEntityDetailsShown, unless the request replaced another request or the view
            // model is not initialized.
            var caseDetailsBackStack = Navigator.ViewPresenter.FindBackStackByTag("RightFrame");
            if (Initialized &&
                !request.ReplacedRequest &&
                caseDetailsBackStack.Any() &&
                caseDetailsBackStack.Last().Request.Parameter is CaseDetailsTabContainerViewModel.Parameter p && p.EntityId == entityId)
            {
                if (request.IsCurrent)
                    OnCurrentEntityDetailsShown(entityId);
                return;
            }

            // Phones get ToBackStack(). A secondary view passes its own BackStack and a primary
            // view passes an empty one. Only a primary view shares its refresh coordinator. Zoom
            // is offered only on a non-phone secondary view whose drawing has a pin for this case.
            var parameter = new CaseDetailsTabContainerViewModel.Parameter
            {
                EntityId = entityId,
                BackStack = AppDeviceIdiom.IsPhone
                    ? ToBackStack()
                    : IsSecondaryView ? BackStack : ImmutableStack<ViewModelBackStackEntry>.Empty,
                SourceCaseListBackStack = GetSourceCaseListBackStackForDetails(),
                InitialRefreshCoordinator = !IsSecondaryView ? caseDetailsInitialRefreshCoordinator : null,
                OnZoomHere = AppDeviceIdiom.IsNotPhone && IsSecondaryView && DrawingModel != null && DrawingModel.IsPinInDrawing(DrawingObjectType.Case, entityId)
                    ? DrawingModel.ZoomToPin
                    : null
            };
            // Duplicates are allowed here, and the next step closes the details views that are
            // left over.
            await Navigator.Navigate<CaseDetailsTabContainerViewModel, CaseDetailsTabContainerViewModel.Parameter>(parameter, ViewPresenterOptionsProvider.GetOptions(null, null, DuplicateViewModelPolicy.Allow), linkedCt);

            // IsCurrent is read once so that both arguments agree. A superseded request closes
            // views around SelectedEntityId, which the newer request has already set, and passes
            // no parameter.
            var isCurrent = request.IsCurrent;
            await CloseStaleCaseDetailsViewModelsAsync(isCurrent ? entityId : SelectedEntityId, isCurrent ? parameter : null, isCurrent);

            // IsCurrent is checked again because the request may have been superseded while the
            // stale views were closing.
            if (request.IsCurrent)
                OnCurrentEntityDetailsShown(entityId);
        }
    }
}
