/*
 * Edits a case filter made of one status choice and a set of issue types, and saves it when the
 * screen is disposed. Initialize loads the filter model with the status kept in the user session,
 * restores saved selections and sets the section switches from them. It then starts loading
 * additional details without waiting. Choosing a status reloads the whole model with that status,
 * while toggling an issue type changes the selected set in place. On Dispose the model names
 * itself, saves to the session and is posted as a CaseFilterDisplayEvent.
 */
using System;
using System.Linq;
using System.Reactive;
using ReactiveUI.SourceGenerators;
using LordaLin.Imms.Actions;
using LordaLin.Imms.Data;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Splat;

namespace LordaLin.Imms.ViewModels;

public sealed partial class CaseFilterListViewModel : BaseFilterListViewModel
{
    [Reactive] private CaseFilterListModel model;
    [Reactive] private string caseStatusText;
    [Reactive] private string issueTypeText;

    [Reactive] private bool caseStatusSectionEnabled;
    [Reactive] private bool issueTypeSectionEnabled;

    protected override bool IncludeDrawingDevices => false;

    public ReactiveCommand<bool, Unit> CaseStatusSwitchChanged { get; }
    public ReactiveCommand<bool, Unit> CaseTypeSwitchChanged { get; }
    public ReactiveCommand<long, Unit> CaseStatusSelectedCommand { get; }
    public ReactiveCommand<long, Unit> CaseTypeSelectedCommand { get; }

    public ReactiveCommand<Unit, Unit> CloseWindowCommand { get; }

    public CaseFilterListViewModel(IDataActionExecutor dataActionExecutor,
        IEventBus eventBus,
        IHasUserSession hasUserSession,
        IViewModelNavigator navigator,
        IDrawingManager drawingManager) : base(dataActionExecutor, eventBus, hasUserSession, navigator, drawingManager)
    {
        CaseStatusSwitchChanged = ReactiveCommand.Create<bool>(HandleCaseStatusSwitchChanged);
        CaseTypeSwitchChanged = ReactiveCommand.Create<bool>(HandleCaseTypeSwitchChanged);
        CaseStatusSelectedCommand = ReactiveCommand.Create<long>(HandleCaseStatusSelected);
        CaseTypeSelectedCommand = ReactiveCommand.Create<long>(HandleCaseTypeSelected);
        CloseWindowCommand = ReactiveCommand.CreateFromTask(FuncDecorator.SynchronizedTaskNoWait(DoCloseWindowAsync));
    }

    /// <summary>
    /// Model is used without a null check, so Initialize must have assigned it before Dispose runs.
    /// Saving happens synchronously before the event post, which is not awaited.
    /// </summary>
    public override void Dispose()
    {
        base.Dispose();

        Model.SetFilterName();
        Model.Save(HasUserSession);

        EventBus.Post(new CaseFilterDisplayEvent(Model)).RunAndForget(false);
    }

    public override async Task Initialize(CancellationToken ct = default)
    {
        // Base initialization finishes before the model is loaded, because loading reads
        // DrawingModel.
        await base.Initialize(ct);
        await InitializeModelAsync(ct);
    }

    private async Task ReloadModel(CancellationToken ct = default)
    {
        // Replaces Model with a freshly loaded one for the current SelectedStatusId, or 0 when no
        // model exists yet. Unlike Initialize, the additional-details action is awaited on the new
        // statuses and symptoms before the model is returned.
        Model = await DataActionExecutor.Run(async (dc, ct) =>
        {
            var filterModel = await new GetCaseFilterListModelAction()
            {
                DrawingModel = DrawingModel,
                SelectedStatusId = Model?.SelectedStatusId ?? default
            }.Execute(dc, ct);

            var getAdditionalDetailsModelAction = new GetCaseFilterAdditionalDetailsModelAction()
            {
                DrawingModel = DrawingModel,
                CaseStatuses = filterModel.CaseStatuses,
                CaseSymptoms = filterModel.CaseSymptoms,
            };

            await getAdditionalDetailsModelAction.Execute(dc, ct);

            return filterModel;
        }, ct);
    }

    private async Task InitializeModelAsync(CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        Title = AppResources.CaseFilter;
        CaseStatusText = AppResources.FilterByCaseStatus;
        IssueTypeText = AppResources.FilterByIssueType;

        Model = await DataActionExecutor.Run(new GetCaseFilterListModelAction()
        {
            DrawingModel = DrawingModel,
            SelectedStatusId = HasUserSession.UserSession.Store.Get<long>("SelectedCaseFilterStateId")
        }, ct);

        // Restore runs on the model the action returned, before the switch states are derived from
        // its selections.
        Model.Restore(HasUserSession);

        // Each switch starts on only when its part of the filter is in use: a nonzero status, or
        // at least one selected issue type.
        CaseStatusSectionEnabled = Model.SelectedStatusId != 0;
        IssueTypeSectionEnabled = Model.SelectedSymptomIds.Any();

        // Not awaited, and run with DisposeToken instead of ct, so it can outlast the Initialize
        // call.
        DataActionExecutor.Run(new GetCaseFilterAdditionalDetailsModelAction()
        {
             DrawingModel = DrawingModel,
             CaseStatuses = Model.CaseStatuses,
             CaseSymptoms = Model.CaseSymptoms,
        }, DisposeToken).RunAndForget(false);
    }

    private void HandleCaseStatusSwitchChanged(bool isOn)
    {
        // Turning status filtering off clears both the status and every issue type; turning it on
        // changes no selection.
        if (!isOn)
        {
            Model.SelectedStatusId = 0;
            Model.SelectedSymptomIds.Clear();
        }

        CaseStatusSectionEnabled = isOn;

        EventBus.PostAnalyticsEvent(GetType(), "CaseFilterListCaseStatusSwitchToggle", nameof(HandleCaseStatusSwitchChanged)).RunAndForget(false);
    }

    private void HandleCaseTypeSwitchChanged(bool isOn)
    {
        // Turning issue-type filtering off clears only the symptom ids and keeps the chosen
        // status.
        if (!isOn)
        {
            Model.SelectedSymptomIds.Clear();
        }

        IssueTypeSectionEnabled = isOn;

        EventBus.PostAnalyticsEvent(GetType(), "CaseFilterListIssueTypeSwitchToggle", nameof(HandleCaseTypeSwitchChanged)).RunAndForget(false);
    }

    private void HandleCaseStatusSelected(long statusId)
    {
        // Choosing the already-selected status clears it. With status 7 selected, choosing 7 gives
        // 0 and choosing 9 gives 9. The reload that follows is not awaited.
        Model.SelectedStatusId = Model.SelectedStatusId == statusId ? 0 : statusId;

        ReloadModel().RunAndForget(false);
    }

    private void HandleCaseTypeSelected(long symptomId)
    {
        // Add returns false when the id is already present, so a second selection of the same id
        // removes it.
        if (!Model.SelectedSymptomIds.Add(symptomId))
        {
            Model.SelectedSymptomIds.Remove(symptomId);
        }

        // Flipped on every toggle, so a property change is raised even though the set itself is
        // changed in place.
        Model.ToggleSelectedSymptomsChanged = !Model.ToggleSelectedSymptomsChanged;
    }

    private Task DoCloseWindowAsync(CancellationToken ct = default)
    {
        return Navigator.Close(this, ct: ct);
    }
}
