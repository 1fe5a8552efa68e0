/*
 * Supplies the case editor's resolution picker and the database reads it uses to load a case for
 * editing. The picker offers only enabled resolutions, preselects the current one and writes the
 * single choice back to a device entry or to the case itself. Devices, transitions and recent
 * cases are read without change tracking and kept in the session memory cache, under keys built
 * from their arguments. Cases and tasks are read on every call. Loading for edit needs an entity
 * id and fetches the case before building the update model from it.
 */
using System.ComponentModel;
using System.Drawing;
using DynamicData;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;
using Microsoft.EntityFrameworkCore;
using ReactiveUI;

namespace LordaLin.Imms.ViewModels;

public sealed partial class CaseUpdateViewModel : BaseUpdateViewModel, IViewModelMarkInitialization
{
    public override async Task ShowResolutionSelectionAsync(DbContext dc, BaseUpdateModel model, long? deviceModelId, Point buttonLocation = new(),
        CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);
        ArgumentNullException.ThrowIfNull(model);
        ct.ThrowIfCancellationRequested();
        // A device id that is not among the visible devices leaves deviceModel null, so the
        // case-level branch below is used.
        var deviceModel = deviceModelId is not null ? model.VisibleDevices.FirstOrDefault(it => it.Id == deviceModelId.Value) : null;
        var currentlySelectedIds = new HashSet<long>();

        // A device's own resolution wins. The case resolution is preselected only when no device
        // is involved, and the set stays empty if neither has one.
        if (deviceModel?.Resolution is not null)
        {
            currentlySelectedIds = [deviceModel.Resolution.Id];
        }
        else if (deviceModel is null && model is CaseUpdateModel { Resolution: not null } caseUpdateModel)
        {
            currentlySelectedIds = [caseUpdateModel.Resolution.Id];
        }

        // Disabled resolutions are left out, so a selection pointing at one is shown with nothing
        // ticked.
        var resolutions = await dc.Set<Resolution>()
            .Where(it => !it.Disabled)
            .OrderBy(it => it.Name).ToListAsync(ct);

        var navigationParameter = new ItemPickerListViewModel.Parameter
        {
            Title = AppResources.Resolutions,
            SelectedIds = currentlySelectedIds,
            Items = resolutions.Select(it => new ItemPickerListViewModel.PickerItem(it.Id, it.Name)).ToList(),
            IsSingleValue = true,
            PickerButtonLocation = buttonLocation
        };

        var pickerViewModel = await Navigator.Navigate<ItemPickerViewModel, ItemPickerListViewModel.Parameter>(navigationParameter,
            GetViewPresenterOptions(), ct: ct);

        // A null view model means no picker was shown, so nothing is changed.
        if (pickerViewModel is null)
        {
            return;
        }

        ISet<long>? selectedIds = null;

        // Cancelling the picker is treated like closing it without a result. Both leave the
        // current resolution untouched.
        try
        {
            selectedIds = await pickerViewModel.Result;
        }
        catch (OperationCanceledException)
        {
        }

        if (selectedIds is null)
        {
            return;
        }

        Resolution? resolution = null;

        // An empty but non-null selection clears the resolution. An id missing from the loaded
        // list also ends as null.
        if (selectedIds.Any())
        {
            resolution = resolutions.FirstOrDefault(it => it.Id == selectedIds.First());
        }

        if (deviceModel is not null)
        {
            deviceModel.Resolution = resolution;
            // After the device entry is changed, the model's current device items are passed back
            // through UpdateDeviceModels.
            model.UpdateDeviceModels(model.DeviceModels.Items);
        }
        else
        {
            ((CaseUpdateModel)model).Resolution = resolution;
        }
    }

    private Task ShowNoCategoriesMessageAsync(Contract contract, CancellationToken ct)
    {
        return Navigator.NavigateMessage(AppResources.NoAvailableCaseCategoriesFoundForContract + " " + contract.Name, ct: ct);
    }

    private Task<List<Device>> GetDevicesAsync(DbContext dc, ICollection<long> caseDeviceIds, CancellationToken ct)
    {
        // Sorting the ids makes the key independent of their order. For example, {9, 2, 5} and {5,
        // 9, 2} both join to "2:5:9" and share one cached list.
        return SessionMemoryCache.Default.GetOrCreateAsync(
            CacheKey.For(typeof(CaseUpdateViewModel), nameof(GetDevicesAsync), string.Join(':', caseDeviceIds.OrderBy(it => it))), entry =>
        {
            entry.WithProlongedExpiration();
            return dc.Set<Device>()
                .Include(it => it.Contracts).ThenInclude(it => it.Contract!.DefaultCategory)
                .Include(it => it.Contracts).ThenInclude(it => it.Contract!.Calendar)
                .Include(it => it.Type)
                .Include(it => it.Location).ThenInclude(it => it!.Contracts)
                .Include(it => it.State)
                .Include(it => it.Contracts).ThenInclude(it => it.Contract!.ContractServiceTerms.EstimatedCost)
                .Where(it => caseDeviceIds.Contains(it.Id))
                .AsNoTrackingWithIdentityResolution().ToListAsync(ct);
        });
    }

    private static Task<SR?> GetCaseAsync(DbContext dc, long id, CancellationToken ct)
    {
        // Tracked and not cached, so each call reads the current state of the case along with its
        // holiday calendar.
        return dc.Set<SR>().GetDetails()
            .Include(it => it.Contract!.Calendar!.Holidays)
            .FirstOrDefaultAsync(it => it.Id == id, ct);
    }

    private Task<SRMachineTransition?> GetTransitionAsync(DbContext dc, long id, CancellationToken ct)
    {
        // Cached per transition id, so later calls get the first loaded instance with its target
        // reasons and logicals.
        return SessionMemoryCache.Default.GetOrCreateAsync(CacheKey.For(typeof(CaseUpdateViewModel), nameof(GetTransitionAsync), id), entry =>
        {
            entry.WithProlongedExpiration();
            return dc.Set<SRMachineTransition>()
                .Include(it => it.Target!.Reasons)
                .Include(it => it.Target!.Logicals)
                .AsNoTrackingWithIdentityResolution()
                .FirstOrDefaultAsync(it => it.Id == id, ct);
        });
    }

    private static Task<ImmsTask?> GetTaskAsync(DbContext dc, long taskId, CancellationToken ct)
    {
        // Returns null when no task has this id.
        return dc.Set<ImmsTask>()
            .Include(it => it.TaskTemplate).Include(it => it.Form)
            .FirstOrDefaultAsync(it => it.Id == taskId, ct);
    }

    private static Task<InstanceSetting> GetInstanceSettingAsync(DbContext dc, CancellationToken ct)
    {
        return InstanceSettingQueries.GetInstanceSettingAsync(dc, ct);
    }

    private Task<List<SR>> GetRecentCasesAsync(DbContext dc, long contractId, long categoryId, long userId, CancellationToken ct)
    {
        return SessionMemoryCache.Default.GetOrCreateAsync(
            CacheKey.For(typeof(CaseUpdateViewModel), nameof(GetRecentCasesAsync), contractId, categoryId, userId), entry =>
        {
            entry.WithProlongedExpiration();
            return dc.Set<SR>()
                .Include(it => it.State).ThenInclude(it => it!.Logicals)
                .Include(it => it.Priority)
                .Include(it => it.Location)
                .Include(it => it.Category!.DefaultBehaviors)
                .Include(it => it.Symptoms).ThenInclude(it => it.Symptom)
                .Include(it => it.Devices).ThenInclude(it => it.Device)
                .Include(it => it.CreatedFromTask!.TaskTemplate)
                .Where(it => it.ContractId == contractId && it.CategoryId == categoryId && it.CreatedById == userId && it.Created > DateTime.Now.Date.AddDays(-14))
                .OrderByDescending(it => it.Created).AsNoTrackingWithIdentityResolution().ToListAsync(ct);
        });
    }

    /// <summary>
    /// Callers must set EntityId first. Otherwise this throws before any database work.
    /// </summary>
    private async Task InitializeForEditAsync(CancellationToken ct)
    {
        if (EntityId is null)
        {
            throw new InvalidOperationException(nameof(EntityId));
        }

        ct.ThrowIfCancellationRequested();

        // A missing case yields a null model, which also leaves Title null. A progress message is
        // shown while the load runs.
        caseUpdateModel = await DataActionExecutor.Run(async (dc, ct) =>
        {
            var @case = await GetCaseAsync(dc, EntityId.Value, ct);

            if (@case is null)
            {
                return null;
            }

            return await GetCaseUpdateModelForEditAsync(dc, @case, HasUserSession, ct);
        }, ct).WithProgressMessage(Navigator, AppResources.LoadingForm, ct: ct);
        Title = caseUpdateModel?.Title;
    }
}
