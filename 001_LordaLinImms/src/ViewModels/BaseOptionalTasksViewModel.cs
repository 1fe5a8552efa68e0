/*
 * Base view model for choosing one of several optional task templates and creating a task from it.
 * SetParameter loads the entity id and the template list. Initialize then picks a singular or
 * plural title from the list size and runs the subclass's SetIsTaskCreation through the data
 * action executor, which decides whether CreateTaskCommand can execute via IsTaskCreationEnabled.
 * GetSelectedModelAsync gives subclasses the user's choice. It falls back to the only template
 * when there is one, and shows a prompt and returns null when nothing is chosen among several.
 */
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Text.Json;
using DynamicData;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.ViewModels;

public abstract partial class BaseOptionalTasksViewModel : ViewModelWithBackStack<BaseOptionalTasksViewModel.Parameter>
{
    public sealed class Parameter : ViewModelBackStackParameter
    {
        public long EntityId { get; set; }

        public IReadOnlyCollection<WorkflowListModel.OptionalTaskTemplateModel> OptionalTasks { get; set; }

        public Point FormButtonLocation { get; set; }
    }

    /// <summary>
    /// Replaced as a whole by Set in SetParameter and exposed to views read-only through
    /// OptionalTasks.
    /// </summary>
    private readonly SourceList<WorkflowListModel.OptionalTaskTemplateModel> optionalTasks = new();

    protected readonly IHasUserSession HasUserSession;
    private readonly IDataActionExecutor dataActionExecutor;
    private readonly IAnalyticsManager analyticsManager;

    protected long EntityId;

    /// <summary>
    /// Only written when more than one template exists, so with a single template it stays null and
    /// GetSelectedModelAsync falls back to that template.
    /// </summary>
    private WorkflowListModel.OptionalTaskTemplateModel selectedModel;

    [Reactive]
    private string title;

    [Reactive]
    private bool isTaskCreationEnabled;

    protected abstract Task SetIsTaskCreation(DbContext dc, CancellationToken ct = default);

    protected abstract Task DoCreateTaskAsync(CancellationToken ct = default);

    public IObservableList<WorkflowListModel.OptionalTaskTemplateModel> OptionalTasks => optionalTasks;

    public ReactiveCommand<Unit, Unit> CloseCommand { get; }

    public ReactiveCommand<Unit, Unit> CreateTaskCommand { get; }

    public Point FormButtonLocation { get; private set; }

    protected BaseOptionalTasksViewModel(
        IHasUserSession hasUserSession,
        IDataActionExecutor dataActionExecutor,
        IViewModelNavigator navigator,
        IAnalyticsManager analyticsManager)
        : base(navigator)
    {
        HasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));
        this.dataActionExecutor = dataActionExecutor ?? throw new ArgumentNullException(nameof(dataActionExecutor));
        this.analyticsManager = analyticsManager ?? throw new ArgumentNullException(nameof(analyticsManager));

        CloseCommand = ReactiveCommand.CreateFromTask(((Func<CancellationToken, Task>)DoCloseAsync).SynchronizedTaskNoWait());

        // The command can execute only while IsTaskCreationEnabled is true; observing on the main
        // thread scheduler keeps its can-execute changes on the UI thread.
        CreateTaskCommand = ReactiveCommand.CreateFromTask(((Func<CancellationToken, Task>)DoCreateTaskAsync).SynchronizedTaskNoWait(), this.WhenAnyValue(vm => vm.IsTaskCreationEnabled).ObserveOn(RxApp.MainThreadScheduler));
    }

    public override async Task Initialize(CancellationToken ct = default)
    {
        // Depends on SetParameter having filled the list first: 1 template gives OptionalTask,
        // while 0 or 3 give OptionalTasks.
        Title = optionalTasks.Count == 1 ? AppResources.OptionalTask : AppResources.OptionalTasks;

        await dataActionExecutor.Run(SetIsTaskCreation, ct: ct);
    }

    public override void SetParameter(Parameter parameter)
    {
        base.SetParameter(parameter);

        EntityId = parameter.EntityId;
        optionalTasks.Set(parameter.OptionalTasks);
        FormButtonLocation = parameter.FormButtonLocation;
    }

    public void SelectOptionalTask(WorkflowListModel.OptionalTaskTemplateModel model)
    {
        ArgumentNullException.ThrowIfNull(model);

        if (optionalTasks.Count > 1)
        {
            selectedModel = model;
        }
    }

    public bool IsOptionalTaskSelected(WorkflowListModel.OptionalTaskTemplateModel model)
    {
        if (model == null) throw new ArgumentNullException(nameof(model));

        // When no choice has been stored, as with a single template, this returns false.
        return model == selectedModel;
    }

    protected async Task<WorkflowListModel.OptionalTaskTemplateModel> GetSelectedModelAsync(CancellationToken ct = default)
    {
        var model = selectedModel;
        // Example: one template and no choice returns that template; three templates and no choice
        // leave model null.
        if (model == null && optionalTasks.Count == 1)
        {
            model = optionalTasks.Items.FirstOrDefault();
        }

        // Logged before the null check, so attempts without a selection are recorded with a null
        // Name.
        await analyticsManager.Add(GetType(), "BaseOptionalTasksViewSelect", nameof(GetSelectedModelAsync), AnalyticsEventProperties.WithProperty("Name", model?.Name));

        if (model is not null)
        {
            return model;
        }

        // Callers receive null here and must not go on to create a task.
        await ShowSelectOptionalTaskAsync(ct);

        return null;
    }

    private async Task DoCloseAsync(CancellationToken ct = default)
    {
        await analyticsManager.Add(GetType(), "BaseOptionalTasksViewClose", nameof(DoCloseAsync));

        await Navigator.Close(this, ct: ct);
    }

    private Task ShowSelectOptionalTaskAsync(CancellationToken ct = default)
    {
        return Navigator.NavigateMessage(AppResources.SelectOptionalTask, ct: ct);
    }
}
