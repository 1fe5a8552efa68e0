/*
 * Holds the editable state of one activity, either built from an Activity entity or created empty
 * with the current user as its only assignee. The constructor copies entity fields and derives
 * display and permission flags. DeepClone rebuilds a copy through the same create path and then
 * overwrites its fields. StartChangeMonitoring adds assignee tracking on top of the base trackers
 * and keeps the two CanAdd flags current. ValidateModelAsync runs a validator that also sees
 * OtherActivities, and Update ties the model to a saved entity update by matching Uuid.
 */
using System.Linq.Expressions;
using System.Reactive.Disposables;
using DynamicData;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions.Permissions;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Models.Extensions;
using LordaLin.Imms.Models.Validators;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using ReactiveUI.SourceGenerators;

namespace LordaLin.Imms.Models;

public sealed partial class ActivityUpdateModel : BaseActivityActionModel
{
    #region Data

    /// <summary>
    /// Guards StartChangeMonitoring against registering its trackers and subscription twice; it
    /// goes back to false when Disposables is disposed.
    /// </summary>
    private bool isChangeMonitoring;

    /// <summary>
    /// Both flags are recomputed by the assignee subscription in StartChangeMonitoring and keep
    /// their default false until monitoring starts.
    /// </summary>
    [Reactive] private bool canAddAssignee;
    [Reactive] private bool canAddCurrentUser;

    #endregion

    #region Static Properties

    /// <summary>
    /// GetValueOrDefault turns a missing length limit (null) into 0.
    /// </summary>
    public static int DescriptionMaxLength
    {
        get
        {
            return DataConstraints
                .GetMaxLength<Activity>(it => it.Description)
                .GetValueOrDefault();
        }
    }

    #endregion

    #region Properties

    /// <summary>
    /// GetRelatedObjectId reads the Id of whichever of these three matches RelatedObjectType, so
    /// that one must be set.
    /// </summary>
    public CaseListModel CaseListModel { get; set; }
    public WorkTicketListModel WorkTicketListModel { get; set; }
    public EntityTaskListModel.Model TaskModel { get; set; }

    /// <summary>
    /// The user passed to the constructor; DeepClone passes it on, and CanAddCurrentUser is
    /// computed for it.
    /// </summary>
    public User User { get; }

    /// <summary>
    /// Comes from the entity's Update in the constructor, or from Update(...) once a saved update
    /// contains this activity's Uuid.
    /// </summary>
    public ImmsEntityUpdate RelatedUpdate { get; private set; }

    /// <summary>
    /// Passed to the validator alongside this model; DeepClone clones each entry.
    /// </summary>
    public List<ActivityUpdateModel> OtherActivities { get; set; }

    /// <summary>
    /// Init-only so DeepClone can carry the value over; the constructor computes it only for an
    /// existing activity.
    /// </summary>
    public bool CanBeDeleted { get; init; }

    #endregion

    #region Constructors

    /// <summary>
    /// A null activity means create mode: the current user becomes the only assignee and every
    /// other field keeps its default.
    /// </summary>
    public ActivityUpdateModel(Activity activity, User currentUser)
    {
        User = currentUser;
        // Set before the null check so both create and edit paths have it.
        IsActivityInLocalTimeZone = true;

        if (activity == null)
        {
            IsCreate = true;
            SetAssignees([currentUser]);
            return;
        }

        Id = activity.Id;
        Uuid = activity.Uuid;
        Disabled = activity.Disabled;

        Description = activity.Description;
        SetAssignees([activity.Assignee]);
        // The entity's billable labor is attached to its single assignee.
        SetBillableLaborForUser(activity.Assignee, new BillableLaborModel(activity.BillableLabor));

        // True only when the activity hangs off no update, service request or work ticket, meaning
        // it was recorded against the contract directly.
        IsContractActivity =
            activity.UpdateId == null &&
            activity.SrId == null &&
            activity.WtId == null;

        Category = activity.Category;
        Contract = activity.Contract;
        // The entity stores whole minutes, so 90 becomes 1 h 30 min, and null becomes zero.
        Duration = activity.Duration != null
            ? TimeSpan.FromMinutes(activity.Duration.Value)
            : TimeSpan.Zero;
        EndDate = activity.EndDate;
        Mileage = activity.Mileage;
        StartDate = activity.StartDate;

        RelatedUpdate = activity.Update;
        ShowActivityContract = activity.Update == null;

        RelatedObjectType = GetRelatedObjectType(activity);
        ShouldShowBillableLabor = CalculateShouldShowBillableLabor(Contract, IsContractActivity);

        // The && short-circuits, so a null user or one without permissions gives false without
        // calling CanEdit.
        CanBeDeleted = currentUser?.Permissions != null && activity.CanEdit(currentUser);
    }

    #endregion

    #region Methods

    /// <summary>
    /// The null-activity constructor first gives the clone the current user as assignee, and
    /// SetAssignees below then supplies this model's assignees. The list models and RelatedUpdate
    /// are shared references rather than copies.
    /// </summary>
    public ActivityUpdateModel DeepClone()
    {
        var clone = new ActivityUpdateModel(null, User)
        {
            IsCreate = IsCreate,

            // DomainProperties
            Id = Id,
            Uuid = Uuid,
            Disabled = Disabled,

            // Properties
            Description = Description,
            Category = Category,
            Contract = Contract,
            Duration = Duration,
            EndDate = EndDate,
            StartDate = StartDate,
            Mileage = Mileage,
            RelatedObjectType = RelatedObjectType,
            IsActivityInLocalTimeZone = IsActivityInLocalTimeZone,
            IsBillable = IsBillable,
            IsContractActivity = IsContractActivity,
            EntityUpdateDescription = EntityUpdateDescription,
            ShowActivityContract = ShowActivityContract,
            IsBillableLaborDisabled = IsBillableLaborDisabled,
            AreBillableActionsAllowed = AreBillableActionsAllowed,
            ShouldShowBillableLabor = ShouldShowBillableLabor,
            CanBeDeleted = CanBeDeleted,

            CaseListModel = CaseListModel,
            WorkTicketListModel = WorkTicketListModel,
            TaskModel = TaskModel
        };

        clone.RelatedUpdate = RelatedUpdate;
        // A new dictionary with the same entries, or an empty one when there is no cache.
        clone.CachedLaborCategories = CachedLaborCategories?.ToDictionary(kvp => kvp.Key, kvp => kvp.Value) ?? [];
        clone.SetAssignees(Assignees.Items.ToArray());
        foreach (var model in UserBillableLaborModels.Items)
        {
            // Entries lacking a user or a labor model are skipped rather than copied.
            if (model?.User == null || model.Model == null)
            {
                continue;
            }
            // The labor model is cloned so edits on the clone don't reach this model's entry.
            clone.SetBillableLaborForUser(model.User, model.Model.Clone());
        }
        if (OtherActivities is { Count: > 0 })
        {
            // Each other activity is cloned recursively and null entries are dropped; a null or
            // empty list leaves the clone's list null.
            clone.OtherActivities = OtherActivities.Select(it => it?.DeepClone()).Where(it => it != null).ToList();
        }
        return clone;
    }

    /// <summary>
    /// Matches on user id, so a second call for the same user replaces that entry's model instead
    /// of adding another. The user must not be null because its Id is read.
    /// </summary>
    public void SetBillableLaborForUser(User user, BillableLaborModel billableLaborModel)
    {
        var userLaborModel = UserBillableLaborModels.Snapshot().FirstOrDefault(it => it.UserId == user.Id);
        if (userLaborModel == null)
        {
            UserBillableLaborsSource.Add(new UserBillableLaborModel(user, billableLaborModel));
        }
        else
        {
            userLaborModel.Model = billableLaborModel;
        }
    }

    /// <summary>
    /// PmTask and DeviceTask both read TaskModel, Unknown gives null, and any other value throws.
    /// </summary>
    public override long? GetRelatedObjectId()
    {
        switch (RelatedObjectType)
        {
            case ActivityRelatedObjectType.ServiceRequest:
                return CaseListModel.Id;
            case ActivityRelatedObjectType.WorkTicket:
                return WorkTicketListModel.Id;
            case ActivityRelatedObjectType.PmTask:
                return TaskModel.Id;
            case ActivityRelatedObjectType.DeviceTask:
                return TaskModel.Id;
            case ActivityRelatedObjectType.Unknown:
                return null;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    public override List<long> GetAssigneeIdsList()
    {
        return Assignees.Items.GetIds().ToList();
    }

    /// <summary>
    /// Without a case or a reported date there is no minimum; inTimeZone converts the reported time
    /// to local time.
    /// </summary>
    protected override DateTime? GetMinimumDate(bool inTimeZone = false)
    {
        var date = CaseListModel?.ReportedOn;
        return date == null ? null : (inTimeZone ? date.Value.ToLocalTime() : date.Value);
    }

    /// <summary>
    /// Each entity is queried only when its list model is set, and the queries run one after
    /// another on the same context.
    /// </summary>
    public async Task<RelatedObjects> GetRelatedObjectsAsync(DbContext dc, CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(dc);

        var wt = WorkTicketListModel != null
            ? await dc.Set<WT>().Include(it => it.Sr).FirstOrDefaultAsync(it => it.Id == WorkTicketListModel.Id, ct)
            : null;

        var task = TaskModel != null
            ? await dc.Set<ImmsTask>().Include(it => it.Sr).FirstOrDefaultAsync(it => it.Id == TaskModel.Id, ct)
            : null;

        var @case = CaseListModel != null
            ? await dc.Set<SR>().FirstOrDefaultAsync(it => it.Id == CaseListModel.Id, ct)
            : null;

        // Case prefers the work ticket's service request, then the task's, then the directly
        // loaded case. With a work ticket whose Sr is set, CaseListModel's case is ignored.
        return new RelatedObjects
        {
            Case = wt?.Sr ?? task?.Sr ?? @case,
            WorkTicket = wt,
            Task = task
        };
    }

    /// <summary>
    /// When the update holds no activity with this Uuid, nothing changes, RelatedUpdate included.
    /// </summary>
    public void Update(ImmsEntityUpdate update)
    {
        var id = update.Activities.FirstOrDefault(it => it.Uuid == Uuid)?.Id;
        if (id == null)
        {
            return;
        }
        Id = id.Value;
        RelatedUpdate = update;
    }

    /// <summary>
    /// Overwrites any typed description and asks the UI to redraw so the new text shows.
    /// </summary>
    public void CopyDescriptionFromEntityUpdate()
    {
        Description = EntityUpdateDescription;
        SetNeedsUiRefresh();
    }

    /// <summary>
    /// Results of GetRelatedObjectsAsync; each property is null when its entity was not linked or
    /// not found.
    /// </summary>
    public sealed class RelatedObjects
    {
        #region Properties

        public SR Case { get; init; }
        public WT WorkTicket { get; init; }
        public ImmsTask Task { get; init; }

        #endregion
    }

    public override void StartChangeMonitoring()
    {
        if (isChangeMonitoring)
        {
            return;
        }

        base.StartChangeMonitoring();

        // Assignee tracking is added in a transaction that keeps the trackers the base has just
        // registered (no reset), so registering it is recorded as one more step.
        ChangeMonitor.BeginTransaction(false);
        // Assignees are compared by id, so replacing a user with an equal-id instance is not a
        // change.
        ChangeMonitor
            .TrackCollection(Assignees, EqualityComparers.IdComparer, true)
            .DisposeWith(Disposables);
        ChangeMonitor.EndTransaction();

        Assignees
            .Connect()
            .Subscribe(_ =>
            {
                // Adding is allowed in create mode, or in edit mode only while there is no
                // assignee.
                CanAddAssignee = !Assignees.Items.Any() || IsCreate;
                // The current user can be added only with loaded permissions, a chosen contract,
                // assignment rights on that contract, and not already being an assignee.
                CanAddCurrentUser = User?.Permissions != null && Contract != null && User.CanBeAssignedToActivity(Contract.Id) &&
                                    !Assignees.Items.GetIds().Contains(User.Id);
            })
            .DisposeWith(Disposables);

        isChangeMonitoring = true;
        // Disposing Disposables resets the flag, so monitoring can be started again afterwards.
        Disposable.Create(() => { isChangeMonitoring = false; }).DisposeWith(Disposables);
    }

    /// <summary>
    /// Resolves the current user from the session and throws InvalidOperationException when none is
    /// found.
    /// </summary>
    public async Task<IList<string>> ValidateModelAsync(
        DbContext dc,
        IHasUserSession hasUserSession,
        CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);
        ArgumentNullException.ThrowIfNull(hasUserSession);
        var currentUser = await dc.GetUserAsync(hasUserSession, ct) ?? throw new InvalidOperationException("currentUser");
        return await ValidateModelAsync(dc, currentUser, ct);
    }

    public async Task<IList<string>> ValidateModelAsync(
        DbContext dc,
        User currentUser,
        CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);
        ArgumentNullException.ThrowIfNull(currentUser);

        var validator = new ActivityUpdateModelValidator(dc, currentUser, OtherActivities);
        var validationResult = await validator.ValidateAsync(this, ct);
        validationResult.SetErrors(this);

        // A valid result gives an empty array, so callers can test ErrorMessages.Any().
        ErrorMessages = validationResult.IsValid ? [] : validationResult.GetValidationErrors().ToArray();

        if (ErrorMessages.Any())
        {
            // A UI refresh is requested only when there are errors to show.
            SetNeedsUiRefresh(true);
        }

        return ErrorMessages;
    }

    #endregion
}
