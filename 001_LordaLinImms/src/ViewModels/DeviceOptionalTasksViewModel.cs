/*
 * Adapts the optional-task screen to a device. It enables task creation only when the current user
 * may create a task on the device with id EntityId. After a model is selected, it closes this
 * screen and passes the model's id, its set template id and the device id to the device task
 * action manager.
 */
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Extensions.Permissions;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Models;
using static LordaLin.Imms.Models.WorkflowListModel;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.ViewModels;

public sealed class DeviceOptionalTasksViewModel : BaseOptionalTasksViewModel
{
    #region Construction

    public DeviceOptionalTasksViewModel(
        IHasUserSession hasUserSession,
        IDataActionExecutor dataActionExecutor,
        IViewModelNavigator navigator,
        IDeviceTaskActionManager deviceTaskActionManager,
        IAnalyticsManager analyticsManager
    )
        : base(hasUserSession, dataActionExecutor, navigator, analyticsManager)
    {
        this.deviceTaskActionManager =
            deviceTaskActionManager ?? throw new ArgumentNullException(nameof(deviceTaskActionManager));
    }

    #endregion

    #region Base overrides

    protected override async Task SetIsTaskCreation(DbContext dc, CancellationToken ct = default)
    {
        var device = await dc.GetDeviceAsync(EntityId, ct);

        if (device == null)
        {
            // An unknown device leaves IsTaskCreationEnabled as it was.
            return;
        }

        // A missing user throws, unlike a missing device.
        var user = await dc.GetUserAsync(HasUserSession, ct) ?? throw new InvalidOperationException("user");

        IsTaskCreationEnabled = user.CanCreateDeviceTask(device);
    }

    protected override async Task DoCreateTaskAsync(CancellationToken ct = default)
    {
        var model = await GetSelectedModelAsync(ct);

        if (model is null)
        {
            // With no selection, nothing closes or gets created.
            return;
        }

        // This screen closes before the task is created, so creation starts only after it is gone.
        await Navigator.Close(this, ct: ct);

        await deviceTaskActionManager.CreateTask(
            model.Id,
            model.SetTemplateId,
            EntityId,
            ct
        );
    }

    #endregion

    #region Fields

    private readonly IDeviceTaskActionManager deviceTaskActionManager;

    #endregion
}
