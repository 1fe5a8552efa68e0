/*
 * Runs device, device-task and asset jobs against the started, logged-in program the way a user
 * would: commands are executed on view models, new screens are awaited on the presenter, and
 * results are then polled in both the local database (through IDataActionExecutor) and the server
 * state. Every test shares one running program, so each closes the screens it opened, and the
 * screen helpers count Presenter.Shown before a command runs so that only screens opened
 * afterwards match. A command that opens a picker or form is started first, and its task is
 * awaited only once the opened screen has been answered.
 */
using System.Reactive.Threading.Tasks;
using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Utilities.AppRouter;
using LordaLin.Imms.ViewModels;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Task = System.Threading.Tasks.Task;

namespace LordaLin.Imms.Tests;

/// <summary>
/// Device, device-task and asset jobs as the user runs them after logging in: from the device, task and asset lists
/// the navigation screen opens, and from a device's details.
/// </summary>
[Collection("Program")]
public class DeviceJobTests
{
    /// <summary>The screen's newest view model of the type (a picker or wizard opened by the last command).</summary>
    private static Task<T> ShownAsync<T>(Func<T, bool> where = null) where T : class =>
        StartedProgram.UntilAsync(() => StartedProgram.Presenter.Shown.OfType<T>().LastOrDefault(v =>
            StartedProgram.Presenter.ViewModelStore.Contains((IViewModel)v) && (where == null || where(v))));

    /// <summary>
    /// Opens the device list from the navigation screen and returns it once a known device has
    /// loaded, so callers can filter a filled list.
    /// </summary>
    private static async Task<DeviceListViewModel> DeviceListAsync()
    {
        var navigation = await StartedProgram.LoggedInAsync();
        await navigation.DisplayDevicesCommand.Execute().ToTask();
        var list = await ShownAsync<DeviceListViewModel>();
        // Waiting for a known device ensures the first load has finished before the caller asserts
        // on or filters the list.
        await StartedProgram.UntilAsync(() => list.Devices.Items.FirstOrDefault(d => d.Name == "Seal S-23"));
        return list;
    }

    /// <summary>Picks the named items in the picker the command opens, as the user ticks them and confirms.</summary>
    private static async Task PickAsync(ReactiveUI.ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> show, params string[] names)
    {
        // Screens opened earlier stay in Shown, so only those after this count can be the picker
        // this command opens.
        var before = StartedProgram.Presenter.Shown.Count();
        // The command's task completes only after the picker is confirmed, so it is started here
        // and awaited last.
        var picking = show.Execute().ToTask();
        var picker = await StartedProgram.UntilAsync(() => StartedProgram.Presenter.Shown.Skip(before).OfType<ItemPickerListViewModel>().FirstOrDefault());
        // Items load after the picker shows, and Single below would throw on an empty list.
        await StartedProgram.UntilAsync(() => picker.Items.Count > 0 ? picker : null);
        foreach (var name in names)
        {
            // Single throws if a name is missing or appears twice, so each name must identify
            // exactly one item.
            await picker.ToggleSelectionCommand.Execute(picker.Items.Items.Single(i => i.Name == name).Id).ToTask();
        }

        await picker.ConfirmSelectionCommand.Execute().ToTask();
        await picking;
    }

    [Fact]
    public async Task DV1_TheDeviceListsStatusAndTypePickers_NarrowTheListToTheChosenDevices()
    {
        var list = await DeviceListAsync();
        Assert.Contains(list.Devices.Items, d => d.Name == "Pump P-1");

        await PickAsync(list.ShowStatePickerCommand, "Out of service");
        // Out of service leaves exactly the two seal devices. UntilAsync keeps polling while the
        // lambda returns null.
        Assert.NotNull(await StartedProgram.UntilAsync(() => list.StateButtonTitle == "Out of service" && list.Devices.Count == 2 && list.Devices.Items.All(d => d.Name.StartsWith("Seal S-")) ? list : null));

        await PickAsync(list.ShowTypePickerCommand, "Pump system");
        // The type filter combines with the state filter, and no pump system is out of service, so
        // the list empties.
        Assert.NotNull(await StartedProgram.UntilAsync(() => list.TypeButtonTitle == "Pump system" && list.Devices.Count == 0 ? list : null));

        await list.ResetFiltersToDefaultCommand.Execute().ToTask();
        // Reset must clear both filters, bringing back the pump that the state filter removed.
        Assert.NotNull(await StartedProgram.UntilAsync(() => list.Devices.Items.Any(d => d.Name == "Pump P-1") ? list : null));
    }

    /// <summary>The stand-in's entity of the kind and id with every part it holds (what reached the server).</summary>
    private static List<EntityWithId_DTO> Sent(ImmsServer.ServerState state, string kind, long id)
    {
        var parts = new List<EntityWithId_DTO>();
        // A null filter pair and a one-id set query just that entity. Walk then flattens it and
        // its nested parts, so attribute values are found too.
        foreach (var entity in state.Query(kind, null, null, new HashSet<long> { id }).Data)
        {
            ImmsServer.EntityGraph.Walk(entity, parts.Add);
        }

        return parts;
    }

    /// <summary>The device's details, opened from its link as the user opens them.</summary>
    internal static async Task<DeviceDetailsContainerViewModel> DeviceDetailsAsync(long syncId)
    {
        // Logs in first, so the details below open inside the navigation screen.
        await StartedProgram.LoggedInAsync();
        // Drawings earlier tests opened stay alive here (WPF's presenter releases a centre screen another replaces), and
        // a drawing reopens its own device's details as other details show, racing the link's: closed first.
        foreach (var drawing in StartedProgram.Presenter.ViewModelStore.OfType<DrawingViewModel>().ToList())
        {
            await CloseAsync(drawing);
        }

        // The link names the server's id, while the details view model keys on the local id, which
        // is looked up next.
        App.Services.GetRequiredService<IAppUriHandler>().Add(new Uri($"zenvivan://device?id={syncId}"));
        var id = await App.Services.GetRequiredService<IDataActionExecutor>().Run((dc, ct) => dc.Set<Device>().Where(d => d.SyncId == syncId).Select(d => d.Id).SingleAsync(ct));
        // Also waits for the status, so callers see the details fully loaded.
        var container = await ShownAsync<DeviceDetailsContainerViewModel>(d => d.DeviceDetailsViewModel.DeviceId == id && d.DeviceDetailsViewModel.Model?.Status != null);
        Assert.NotNull(container);
        return container;
    }

    /// <summary>Closes the details as the user closes their window, so later tests find only the details they open.</summary>
    internal static Task CloseAsync(IViewModel viewModel) => App.Services.GetRequiredService<IViewModelNavigator>().Close(viewModel);

    [Fact]
    public async Task DV9_InstallingASpareAssetInADevice_QueuesAndSendsSetAsset()
    {
        // Device 23011 starts without an installed asset in this scenario.
        var container = await DeviceDetailsAsync(23011);

        await container.DeviceDetailsAssetViewModel.SelectAssetCommand.Execute().ToTask();
        var form = await ShownAsync<DeviceSelectAssetFormViewModel>();
        Assert.NotNull(form);
        var before = StartedProgram.Presenter.Shown.Count();
        var picking = form.DisplayAssetsCommand.Execute().ToTask();
        // As in PickAsync, Skip(before) keeps out pickers that are still shown from earlier steps.
        var picker = await StartedProgram.UntilAsync(() => StartedProgram.Presenter.Shown.Skip(before).OfType<ItemPickerListViewModel>().FirstOrDefault());
        await StartedProgram.UntilAsync(() => picker.Items.Count > 0 ? picker : null);
        await picker.ToggleSelectionCommand.Execute(picker.Items.Items.Single(i => i.Name == "Cartridge C-23").Id).ToTask();
        // No confirm step follows here: ticking the one item is enough for the asset command to
        // finish.
        await picking;
        // The install time is set directly on the model before saving, as the form's field would
        // set it.
        form.Model.InstallTime = DateTime.Now;
        await form.SaveCommand.Execute().ToTask();

        // First the local database must show the cartridge installed on device 23011.
        Assert.NotNull(await StartedProgram.UntilAsync(() => App.Services.GetRequiredService<IDataActionExecutor>().Run((dc, ct) =>
            dc.Set<Device>().AsNoTracking().FirstOrDefaultAsync(d => d.SyncId == 23011 && d.Asset.Name == "Cartridge C-23", ct)).Result));
        var state = await StartedProgram.ServerStateAsync();
        // Then the server's copy of the device must carry asset 23040.
        Assert.NotNull(await StartedProgram.UntilAsync(() => state.Query("Device", null, null, new HashSet<long> { 23011 }).Data.OfType<DeviceBase_DTO>()
            .FirstOrDefault(d => d.Asset?.Id == 23040)));
        await CloseAsync(container);
    }

    /// <summary>Opens the single-value picker the command opens and taps an item in it as the user does.</summary>
    private static async Task PickOneAsync<TPicker>(ReactiveUI.ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> show, Func<TPicker, Task> tap) where TPicker : class
    {
        // Same before-count and late await as PickAsync, but the caller decides how an item is
        // tapped, since the picker types differ.
        var before = StartedProgram.Presenter.Shown.Count();
        var picking = show.Execute().ToTask();
        var picker = await StartedProgram.UntilAsync(() => StartedProgram.Presenter.Shown.Skip(before).OfType<TPicker>().FirstOrDefault());
        await tap(picker);
        await picking;
    }

    [Fact]
    public async Task DV9_RemovingTheInstalledAssetToAWarehouse_StoresAndSendsRemoveAsset()
    {
        var container = await DeviceDetailsAsync(23300);
        var asset = container.DeviceDetailsAssetViewModel;
        // The remove transition and the installed asset's name load asynchronously, so both are
        // awaited before the command runs.
        Assert.NotNull(await StartedProgram.UntilAsync(() => asset.Model?.ShouldDisplayRemoveAssetTransition == true && asset.Model.AssetDetailsModel?.Name == "Cartridge C-25" ? asset : null));

        await asset.RemoveAssetCommand.Execute().ToTask();
        var form = await ShownAsync<DeviceRemoveAssetFormViewModel>();
        Assert.NotNull(form);
        await PickOneAsync<LocationPickerListViewModel>(form.DisplayWarehousesCommand, async picker =>
        {
            // Warehouses load after the picker shows, so the named one is awaited before it is
            // selected.
            await StartedProgram.UntilAsync(() => picker.Items.Items.Any(i => i.Name == "Store W-23") ? picker : null);
            await picker.SelectItemCommand.Execute(picker.Items.Items.First(i => i.Name == "Store W-23")).ToTask();
        });
        // Builds a tap for a multi-item picker: it waits until the named item appears, then
        // toggles its Id.
        Func<ItemPickerListViewModel, Task> Tap(string name) => async picker =>
            await picker.ToggleSelectionCommand.Execute((await StartedProgram.UntilAsync(() => picker.Items.Items.FirstOrDefault(i => i.Name == name))).Id).ToTask();
        await PickOneAsync(form.DisplayTransitionsCommand, Tap("Spare (Remove)"));
        await PickOneAsync(form.DisplayConditionCodesCommand, Tap("Worn (Worn, reusable)"));
        await form.SaveCommand.Execute().ToTask();

        // Locally the asset must now be in the warehouse, Spare and Worn, and no device may still
        // reference it.
        Assert.NotNull(await StartedProgram.UntilAsync(() => App.Services.GetRequiredService<IDataActionExecutor>().Run((dc, ct) =>
            dc.Set<Asset>().AsNoTracking().FirstOrDefaultAsync(a => a.SyncId == 23310 && a.Location.Name == "Store W-23" && a.State.Name == "Spare" && a.ConditionCode.Name == "Worn"
                && !dc.Set<Device>().Any(d => d.AssetId == a.Id), ct)).Result));
        var state = await StartedProgram.ServerStateAsync();
        // On the server the device must have lost its asset.
        Assert.NotNull(await StartedProgram.UntilAsync(() => state.Query("Device", null, null, new HashSet<long> { 23300 }).Data.OfType<DeviceBase_DTO>().FirstOrDefault(d => d.Asset == null)));
        var removed = Assert.IsAssignableFrom<AssetBase_DTO>(state.Query("Asset", null, null, new HashSet<long> { 23310 }).Data.Single());
        // Compares the server asset's state, location and condition ids in one tuple. The
        // condition may be null, hence the nullable access.
        Assert.Equal((26001L, 23330L, 23320L), (removed.State.Id, removed.Location.Id, removed.ConditionCode?.Id));
        await CloseAsync(container);
    }

    [Fact]
    public async Task DV5_ACustomFieldLinkedToTheUsersContract_IsShownAndItsTypedValueIsStoredAndSent()
    {
        var container = await DeviceDetailsAsync(23010);
        var details = container.DeviceDetailsViewModel;
        // The custom fields load with the details, so the test waits until the device reports it
        // has some.
        Assert.NotNull(await StartedProgram.UntilAsync(() => details.Model.HasCustomFields ? details : null));

        // This task ends when the custom fields screen closes after saving, so it is awaited after
        // SaveCommand.
        var editing = details.ShowCustomFieldsCommand.Execute().ToTask();
        var fields = await ShownAsync<DeviceCustomFieldsViewModel>(f => f.Model?.CustomFieldsModel != null);
        Assert.NotNull(fields);
        var torque = fields.Model.CustomFieldsModel.GetAllCustomFields().Single(f => f.AttributeName == "Torque class");
        // Edits the first visible value, as typing into the field would.
        torque.VisibleValues.First().Value = "T-23";
        await fields.SaveCommand.Execute().ToTask();
        await editing;

        var stored = await StartedProgram.UntilAsync(() => App.Services.GetRequiredService<IDataActionExecutor>().Run((dc, ct) =>
            dc.Set<DeviceAttributeString>().AsNoTracking().FirstOrDefaultAsync(v => v.Device.SyncId == 23010 && v.Attribute.Name == "Torque class", ct)).Result);
        Assert.Equal("T-23", stored.Value);
        var state = await StartedProgram.ServerStateAsync();
        // The typed value must reach the server as a nested attribute part of the device.
        Assert.NotNull(await StartedProgram.UntilAsync(() => Sent(state, "Device", 23010).OfType<DeviceAttributeString_DTO>().FirstOrDefault(v => v.Value == "T-23")));
        // The device the update carries was loaded without its contracts: the server's keeps its contract (DV3 imports it so).
        Assert.Contains(state.Query("Device", null, null, new HashSet<long> { 23010 }).Data.OfType<Device_DTO>().Single().Contracts, c => c.Contract?.Id == 100);
        await CloseAsync(container);
    }

    /// <summary>North plant's children: Valve V-24's closed breakdown is a related issue, Valve V-23's work package is not.</summary>
    [Fact]
    public async Task ADevicesRelatedIssues_HoldOnlyItsChildrensProblemCases()
    {
        // Device 210 is the parent whose children's cases are counted.
        var container = await DeviceDetailsAsync(210);

        // Waits until a closed related case is counted. Cases is then expected to list none, so
        // the other child's work package appears nowhere.
        var model = await StartedProgram.UntilAsync(() => container.DeviceCaseListViewModel.Model is { RelatedIssueCases.ClosedCasesCount: > 0 } m ? m : null);

        Assert.Empty(model.RelatedIssueCases.Cases);
        await CloseAsync(container);
    }

    [Fact]
    public async Task DV8_ABulkUpdateOfTwoSelectedDevices_StoresAndSendsTheFieldOfEach()
    {
        var list = await DeviceListAsync();
        await PickAsync(list.ShowTypePickerCommand, "Seal");
        // The Seal type filter must narrow the list to the two seals before select-all, or the
        // bulk update would cover other devices.
        await StartedProgram.UntilAsync(() => list.Devices.Count == 2 && list.Devices.Items.All(d => d.Name.StartsWith("Seal S-")) ? list : null);
        await list.ToggleSelectAllCommand.Execute().ToTask();
        await list.ShowBulkUpdateCommand.Execute().ToTask();

        var actions = await ShownAsync<DeviceBulkActionListViewModel>();
        // This task ends only after the field values are saved, so it is awaited at the end.
        var updating = actions.PerformUpdateCommand.Execute().ToTask();
        var selection = await ShownAsync<BulkActionCustomFieldSelectionViewModel>();
        var material = selection.Model.CustomFieldsModel.GetAllCustomFields().Single(f => f.AttributeName == "Seal material");
        // Selection is by the attribute's id, not by its name.
        selection.ToggleSelection(material.TypeAttributeModel.Attribute.Id);
        await selection.ContinueCommand.Execute().ToTask();
        // A second tap while the selection is still shown keeps the first choice.
        await selection.ContinueCommand.Execute().ToTask();
        var fields = await ShownAsync<BulkActionCustomFieldsViewModel>();
        fields.Model.CustomFieldsModel.GetAllCustomFields().Single(f => f.AttributeName == "Seal material").VisibleValues.First().Value = "PTFE";
        await fields.SaveCommand.Execute().ToTask();
        await updating;

        var stored = await StartedProgram.UntilAsync(() => App.Services.GetRequiredService<IDataActionExecutor>().Run((dc, ct) =>
            dc.Set<DeviceAttributeString>().AsNoTracking().Where(v => v.Attribute.Name == "Seal material" && v.Value == "PTFE").Select(v => v.Device.Name).ToListAsync(ct)).Result is { Count: 2 } names ? names : null);
        Assert.Equal(["Seal S-23", "Seal S-24"], stored.Order());
        var state = await StartedProgram.ServerStateAsync();
        // 23010 and 23011 are the server ids of the two seals, and each must be sent with the new
        // value.
        foreach (var id in new long[] { 23010, 23011 })
        {
            Assert.NotNull(await StartedProgram.UntilAsync(() => Sent(state, "Device", id).OfType<DeviceAttributeString_DTO>().FirstOrDefault(v => v.Value == "PTFE")));
        }
    }

    [Fact]
    public async Task DV7_AFeedersEndsNamedDashAAndDashZ_AreShownAndTheFromEndsTransitionIsStoredAndSent()
    {
        var container = await DeviceDetailsAsync(23130);
        var feeder = container.DeviceDetailsFeederViewModel;
        Assert.NotNull(await StartedProgram.UntilAsync(() => feeder.Model?.FromTermination?.Name == "F-1-A" && feeder.Model.ToTermination?.Name == "F-1-Z" ? feeder : null));
        // The from-end's next transition is Land, and running it must leave that end Landed.
        Assert.Equal("Land", feeder.Model.FromTerminationNextTransitionName);

        await feeder.PerformFromTerminationTransitionCommand.Execute().ToTask();

        Assert.NotNull(await StartedProgram.UntilAsync(() => App.Services.GetRequiredService<IDataActionExecutor>().Run((dc, ct) =>
            dc.Set<Device>().AsNoTracking().FirstOrDefaultAsync(d => d.SyncId == 23131 && d.State.Name == "Landed", ct)).Result));
        var state = await StartedProgram.ServerStateAsync();
        Assert.NotNull(await StartedProgram.UntilAsync(() => state.Query("Device", null, null, new HashSet<long> { 23131 }).Data.OfType<DeviceBase_DTO>()
            .FirstOrDefault(d => d.State?.Id == 23101)));
        await CloseAsync(container);
    }

    [Fact]
    public async Task ADevicesSections_CannotBeTappedWhileItsAddToFavoritesDialogIsOpen()
    {
        var container = await DeviceDetailsAsync(23130);
        var feeder = container.DeviceDetailsFeederViewModel;
        // The sections' models load asynchronously, so the test waits for the feeder before
        // reading the buttons.
        Assert.NotNull(await StartedProgram.UntilAsync(() => feeder.Model?.FromTermination != null ? feeder : null));
        // Each button as it shows: enabled, or not.
        var buttons = new Dictionary<string, IObservable<bool>>
        {
            ["favorite"] = container.ToggleFavoriteCommand.CanExecute,
            ["details"] = container.DeviceDetailsViewModel.ShowChildTasksCommand.CanExecute,
            ["cases"] = container.DeviceCaseListViewModel.CaseClickedCommand.CanExecute,
            ["connections"] = container.DeviceDetailsConnectionsViewModel.ShowConnectedDeviceDetailsCommand.CanExecute,
            ["asset"] = container.DeviceDetailsAssetViewModel.SelectAssetCommand.CanExecute,
            ["feeder"] = feeder.ShowFromTerminationDetailsCommand.CanExecute,
            ["comments"] = container.DeviceDetailsCommentsViewModel.CreateNewCommentCommand.CanExecute,
            ["next due task"] = container.DeviceDetailsNextDueMaintenanceTaskViewModel.ShowTaskListCommand.CanExecute,
            ["production cell tasks"] = container.DeviceDetailsProductionCellTasksViewModel.ShowTaskCommand.CanExecute,
        };
        // A concurrent dictionary, because CanExecute values may be published from other threads.
        var enabled = new System.Collections.Concurrent.ConcurrentDictionary<string, bool>();
        // Each CanExecute stream reports its latest value under the button's key. Disposing the
        // composite ends every subscription.
        using var watching = new System.Reactive.Disposables.CompositeDisposable(buttons.Select(b => b.Value.Subscribe(value => enabled[b.Key] = value)));
        // Starting locked means the wait below only passes once the lock provider has actually
        // reported unlocked.
        var appLocked = true;
        using var watchingLock = App.Services.GetRequiredService<Utilities.IReactiveCommandLockProvider>().Locked.Subscribe(value => appLocked = value);
        // Every button must have reported and be enabled first, so any disabled value later comes
        // from the dialog.
        Assert.NotNull(await StartedProgram.UntilAsync(() => enabled.Count == buttons.Count && enabled.Values.All(it => it) ? enabled : null));

        var adding = container.ToggleFavoriteCommand.Execute().ToTask();
        var dialog = await ShownAsync<SaveToFavoritesViewModel>();
        // Waits until the dialog is active and the app-wide command lock is released, so the check
        // below measures the dialog's own lock.
        Assert.NotNull(await StartedProgram.UntilAsync(() => ((IViewModel)dialog).Metadata.Activated && !appLocked ? dialog : null));
        // While the dialog asks for the favorite's name, the details' sections are locked as the details' own buttons are.
        Assert.Empty(enabled.Where(b => b.Value).Select(b => b.Key));

        await dialog.CloseCommand.Execute().ToTask();
        await adding;
        // Closing the dialog must enable every section again.
        Assert.NotNull(await StartedProgram.UntilAsync(() => enabled.Values.All(it => it) ? enabled : null));
        await CloseAsync(container);
    }

    [Fact]
    public async Task TK3_PendingWorksOptionalTasks_ListTheRulesOptionalTaskWhichIsCreatedStoredAndSent()
    {
        var container = await DeviceDetailsAsync(23132);
        var pending = container.DeviceDetailsPendingWorkViewModel;
        // The optional task is listed in pending work before the optional tasks screen opens.
        Assert.NotNull(await StartedProgram.UntilAsync(() => pending.Model?.OptionalTasks.Any(t => t.Name == "Check end seal") == true ? pending : null));

        // The command takes a parameter, and default passes none.
        var showing = pending.ShowOptionalTasksCommand.Execute(default).ToTask();
        var optional = await ShownAsync<DeviceOptionalTasksViewModel>();
        Assert.Contains(optional.OptionalTasks.Items, t => t.Name == "Check end seal");
        // Creation may be disabled until the screen has loaded, so the test waits before tapping
        // create.
        await StartedProgram.UntilAsync(() => optional.IsTaskCreationEnabled ? optional : null);
        await optional.CreateTaskCommand.Execute().ToTask();
        await showing;

        var state = await StartedProgram.ServerStateAsync();
        // A null id set queries every device task. The new task is found by its device and
        // template.
        var sent = await StartedProgram.UntilAsync(() => state.Query("DeviceTask", null, null, null).Data.OfType<DeviceTask_DTO>()
            .FirstOrDefault(t => t.Device?.Id == 23132 && t.TaskTemplate?.Id == 23200));
        Assert.NotNull(sent);
        // The local task takes the server's id once the upload is answered.
        Assert.NotNull(await StartedProgram.UntilAsync(() => App.Services.GetRequiredService<IDataActionExecutor>().Run((dc, ct) =>
            dc.Set<DeviceTask>().AsNoTracking().FirstOrDefaultAsync(t => t.Device.SyncId == 23132 && t.TaskTemplate.SyncId == 23200 && t.SyncId == sent.Id, ct)).Result));
        await CloseAsync(container);
    }

    [Fact]
    public async Task TK2_ACompletedTaskWithoutAForm_IsResetFromItsDetailsLocallyAndOnTheServer()
    {
        var container = await DeviceDetailsAsync(23131);
        await container.DeviceDetailsPendingWorkViewModel.ShowWorkflowCommand.Execute().ToTask();
        var tabs = await ShownAsync<DeviceWorkflowTabContainerViewModel>();
        var workflow = tabs.DeviceWorkflowViewModel;
        // A task of no template on the device is listed among its other tasks.
        var task = await StartedProgram.UntilAsync(() => workflow.WorkflowModels.Items.SelectMany(m => m.Tasks).FirstOrDefault(t => t.Name == "Flush the strainer"));
        // The task click takes a tuple whose second part is left at default.
        await workflow.TaskClickedCommand.Execute((task, default)).ToTask();
        var details = await ShownAsync<DeviceTaskDetailsListViewModel>(d => d.Model?.IsResetButtonVisible == true);
        Assert.NotNull(details);

        // Counted before the reset, so the confirmation found is the one this reset opens.
        var shown = StartedProgram.Presenter.Shown.Count();
        var resetting = details.ResetCommand.Execute().ToTask();
        var confirmation = await StartedProgram.UntilAsync(() => StartedProgram.Presenter.Shown.Skip(shown).OfType<MessageViewModel>().FirstOrDefault());
        // The confirmation must show the reset-to-in-progress text before it is confirmed.
        Assert.Equal(AppResources.ResetDeviceTaskToInProgress, confirmation.MessageText);
        await confirmation.ConfirmCommand.Execute().ToTask();
        await resetting;

        // A completed task is reset to paused (back in progress).
        Assert.NotNull(await StartedProgram.UntilAsync(() => App.Services.GetRequiredService<IDataActionExecutor>().Run((dc, ct) =>
            dc.Set<DeviceTask>().AsNoTracking().FirstOrDefaultAsync(t => t.SyncId == 33030 && t.Status == Client.TaskStatus.Paused, ct)).Result));
        var state = await StartedProgram.ServerStateAsync();
        Assert.NotNull(await StartedProgram.UntilAsync(() => state.Query("DeviceTask", null, null, new HashSet<long> { 33030 }).Data.OfType<DeviceTask_DTO>()
            .FirstOrDefault(t => t.Status == Client.TaskStatus.Paused)));
        // Closes the screens in the reverse of the order they were opened.
        foreach (var screen in new IViewModel[] { details, tabs, container })
        {
            await CloseAsync(screen);
        }
    }

    /// <summary>The workflow of the details' device, opened from its pending work as the user opens it.</summary>
    private static async Task<DeviceWorkflowTabContainerViewModel> WorkflowAsync(DeviceDetailsContainerViewModel container)
    {
        // Opens the workflow from pending work and waits for its tab container.
        await container.DeviceDetailsPendingWorkViewModel.ShowWorkflowCommand.Execute().ToTask();
        return await ShownAsync<DeviceWorkflowTabContainerViewModel>();
    }

    [Fact]
    public async Task DV6_ADeviceTransitionedAndThenRefreshed_StaysInTheDeviceListWithItsContract()
    {
        var container = await DeviceDetailsAsync(34005);
        var tab = await WorkflowAsync(container);
        // A workflow model may have no transition, hence t?.Name.
        var calibrate = await StartedProgram.UntilAsync(() => tab.DeviceWorkflowViewModel.WorkflowModels.Items.Select(m => m.Transition).FirstOrDefault(t => t?.Name == "Calibrate"));
        await tab.DeviceWorkflowViewModel.CreateTransitionCommand.Execute(calibrate).ToTask();
        var state = await StartedProgram.ServerStateAsync();
        Assert.NotNull(await StartedProgram.UntilAsync(() => state.Query("Device", null, null, new HashSet<long> { 34005 }).Data.OfType<DeviceBase_DTO>()
            .FirstOrDefault(d => d.State?.Id == 34001)));
        await CloseAsync(tab);

        // DV3, once the upload is done (the refresh of a device with pending updates is refused): the details' refresh
        // imports the device as the server now gives it.
        var queue = App.Services.GetRequiredService<IServerUpdateQueueService>();
        // Waits until no update for the device is queued, since refreshing a device with pending
        // updates is refused.
        await StartedProgram.UntilAsync(() => queue.HasUpdatePendingFor(typeof(Device), container.DeviceDetailsViewModel.DeviceId) ? null : queue);
        var shown = StartedProgram.Presenter.Shown.Count();
        await container.RefreshCommand.Execute().ToTask();
        // A refusal or error would show a message, so none may appear after this count.
        Assert.Empty(StartedProgram.Presenter.Shown.Skip(shown).OfType<MessageViewModel>());
        // Checked once without polling: the refresh command has already finished. The state and
        // contract 100 must both be present locally.
        Assert.NotNull(await App.Services.GetRequiredService<IDataActionExecutor>().Run((dc, ct) =>
            dc.Set<Device>().AsNoTracking().FirstOrDefaultAsync(d => d.SyncId == 34005 && d.State.Name == "Calibrating" && d.Contracts.Any(c => c.Contract.SyncId == 100), ct)));
        await CloseAsync(container);
        var list = await DeviceListAsync();
        // The refreshed device must still be found in the device list.
        Assert.NotNull(await StartedProgram.UntilAsync(() => list.Devices.Items.FirstOrDefault(d => d.Name == "Meter M-34")));
    }

    /// <summary>Synchronize from the sync menu, as the user runs it.</summary>
    private static async Task SynchronizeAsync()
    {
        await (await StartedProgram.LoggedInAsync()).ShowSynchronizationMenuCommand.Execute().ToTask();
        // The menu is taken from the view model store rather than Shown.
        var menu = await StartedProgram.UntilAsync(() => StartedProgram.Presenter.ViewModelStore.OfType<SynchronizationMenuViewModel>().FirstOrDefault());
        await menu.SynchronizeDataCommand.Execute().ToTask();
    }

    /// <summary>The Vibration value of a completed task's native form, viewed from the task's details as the user views it (the form closed again).</summary>
    private static async Task<object> ViewedVibrationAsync(DeviceWorkflowTabContainerViewModel tab, string taskName)
    {
        var task = await StartedProgram.UntilAsync(() => tab.DeviceWorkflowViewModel.WorkflowModels.Items.SelectMany(m => m.Tasks).FirstOrDefault(t => t.Name == taskName));
        await tab.DeviceWorkflowViewModel.TaskClickedCommand.Execute((task, default)).ToTask();
        // Only task details that offer a form match.
        var details = await ShownAsync<DeviceTaskDetailsListViewModel>(d => d.Model?.ShowForm == true);
        // The message names the task whose details lack a form.
        Assert.True(details != null, $"{taskName}: its details offer no form");

        // The command's run ends when the form closes.
        var shown = StartedProgram.Presenter.Shown.Count();
        var viewing = details.ViewFormCommand.Execute().ToTask();
        // The form must be activated, not only shown, before its model is read.
        var form = await StartedProgram.UntilAsync(() => StartedProgram.Presenter.Shown.Skip(shown).OfType<NativeFormViewModel>().FirstOrDefault(f => ((IViewModel)f).Metadata.Activated));
        // If no form opens, the failure lists the texts of any messages shown instead.
        Assert.True(form != null, string.Join(" | ", StartedProgram.Presenter.Shown.Skip(shown).OfType<MessageViewModel>().Select(m => m.MessageText)));
        // Searches every field group of the form model for the Vibration field.
        var field = await StartedProgram.UntilAsync(() => (form.Model as Models.EntityNativeFormModel)?.GroupTypeMap?.Values.SelectMany(f => f).FirstOrDefault(f => f.AttributeName == "Vibration (mm/s)"));
        await form.CloseCommand.Execute().ToTask();
        // Fails with a timeout if closing the form does not end the command within 30 seconds.
        await viewing.WaitAsync(TimeSpan.FromSeconds(30));
        await CloseAsync(details);
        // The field is expected to hold exactly one value.
        return field.Values.Single().Value;
    }

    [Fact]
    public async Task TK5_ACompletedTasksNativeForm_OpensFromItsDetailsWithItsValues_AlsoAfterASynchronize()
    {
        // A synchronize's clean-up removes only the form data that no task refers to.
        await SynchronizeAsync();
        var container = await DeviceDetailsAsync(34005);
        var tab = await WorkflowAsync(container);
        // The meter reading's form data must survive the synchronize's clean-up.
        Assert.Equal("3.1", await ViewedVibrationAsync(tab, "Meter reading"));
        foreach (IViewModel screen in new IViewModel[] { tab, container })
        {
            await CloseAsync(screen);
        }
    }

    [Fact]
    public async Task TK5_ADeviceTaskCompletedThroughItsNativeForm_OpensReadOnly_AlsoAfterASynchronize_AsDoesAnotherTaskOnTheForm()
    {
        // The stand-in answers and serves the uploaded form data as the server does: its revision and task as references,
        // so importing it keeps the form's native revision that every task on the form shares.
        var container = await DeviceDetailsAsync(34005);
        var tab = await WorkflowAsync(container);
        var task = await StartedProgram.UntilAsync(() => tab.DeviceWorkflowViewModel.WorkflowModels.Items.SelectMany(m => m.Tasks).FirstOrDefault(t => t.Name == "Bearing reading"));
        // Completes the task's native form, starting from the task click it is given.
        await CaseJobTests.CompleteNativeFormAsync(() => tab.DeviceWorkflowViewModel.TaskClickedCommand.Execute((task, default)).ToTask());
        var queue = App.Services.GetRequiredService<IServerUpdateQueueService>();
        // Waits for the task's upload to finish, so the view and the synchronize below work on the
        // server's answer.
        await StartedProgram.UntilAsync(() => queue.HasUpdatePendingFor(typeof(DeviceTask), task.Id) ? null : queue);
        Assert.Equal("4.2", await ViewedVibrationAsync(tab, "Bearing reading"));

        await SynchronizeAsync();
        // After the synchronize the completed task's value must still open read-only.
        Assert.Equal("4.2", await ViewedVibrationAsync(tab, "Bearing reading"));
        // Another task on the same form must keep its own value too.
        Assert.Equal("3.1", await ViewedVibrationAsync(tab, "Meter reading"));
        foreach (IViewModel screen in new IViewModel[] { tab, container })
        {
            await CloseAsync(screen);
        }
    }

    [Fact]
    public async Task TK5_ACompletedTasksPdfForm_GetsItsFilledDataFromTheServer()
    {
        var container = await DeviceDetailsAsync(34005);
        var tab = await WorkflowAsync(container);
        var task = await StartedProgram.UntilAsync(() => tab.DeviceWorkflowViewModel.WorkflowModels.Items.SelectMany(m => m.Tasks).FirstOrDefault(t => t.Name == "Pressure reading"));
        await tab.DeviceWorkflowViewModel.TaskClickedCommand.Execute((task, default)).ToTask();
        var details = await ShownAsync<DeviceTaskDetailsListViewModel>(d => d.Model?.ShowForm == true);

        // The form and its filled data (WorkFormData/batchpdf) are downloaded before the viewer opens: WPF's Chromium page,
        // which this platform (not Windows) replaces with its message.
        var shown = StartedProgram.Presenter.Shown.Count();
        // The command ends only after the message is dismissed.
        var viewing = details.ViewFormCommand.Execute().ToTask();
        var message = await StartedProgram.UntilAsync(() => StartedProgram.Presenter.Shown.Skip(shown).OfType<MessageViewModel>().FirstOrDefault());
        // The filled data must already be downloaded by the time the not-supported message shows.
        Assert.Equal(AppResources.PdfFormsAreNotSupported, message.MessageText);
        await message.DismissCommand.Execute().ToTask();
        await viewing.WaitAsync(TimeSpan.FromSeconds(30));
        // Finds the digest of the downloaded file for form data 40206.
        var digest = await App.Services.GetRequiredService<IDataActionExecutor>().Run((dc, ct) =>
            dc.Set<WorkFormPDFData>().Where(d => d.SyncId == 40206).Select(d => d.File.Digest).SingleAsync(ct));
        // The file at the digest's path must hold the filled value.
        Assert.Contains("<value>4.2</value>", File.ReadAllText(App.Services.GetRequiredService<Utilities.IFileManager>().GetPath(Utilities.FileManagerType.File, digest)));
        foreach (IViewModel screen in new IViewModel[] { details, tab, container })
        {
            await CloseAsync(screen);
        }
    }

    [Fact]
    public async Task AS5_AnAssetsConfirmationReset_IsClearedOnTheServer()
    {
        var navigation = await StartedProgram.LoggedInAsync();
        // Opens the asset list from the navigation screen.
        await navigation.DisplayAssetsCommand.Execute().ToTask();
        var list = await ShownAsync<AssetListViewModel>();
        var item = await StartedProgram.UntilAsync(() => list.Assets.Items.FirstOrDefault(a => a.Name == "Meter head H-34"));
        await list.ShowAssetDetailsCommand.Execute(item.Id).ToTask();
        // Waits for the asset's details to allow confirmation.
        var details = await ShownAsync<AssetDetailsViewModel>(d => d.AssetId == item.Id && d.Model?.CanConfirmAsset == true);
        await details.SetConfirmationCommand.Execute().ToTask();
        var state = await StartedProgram.ServerStateAsync();
        // Reads the server's asset 34020, returning null until it matches, so UntilAsync can poll
        // it.
        AssetBase_DTO ServerAsset(Func<AssetBase_DTO, bool> where) =>
            state.Query("Asset", null, null, new HashSet<long> { 34020 }).Data.OfType<AssetBase_DTO>().FirstOrDefault(where);
        // The confirmation must reach the server with both its time and who confirmed it.
        Assert.NotNull(await StartedProgram.UntilAsync(() => ServerAsset(a => a.Confirmed != null && a.ConfirmBy != null)));

        // The local details must show the asset confirmed before the confirmation details offer a
        // reset.
        await StartedProgram.UntilAsync(() => details.Model.AssetDetailsModel.IsConfirmed ? details : null);
        await details.ShowConfirmationDetailsCommand.Execute().ToTask();
        // Only confirmation details that allow a reset match.
        var confirmation = await ShownAsync<AssetConfirmationDetailsListViewModel>(c => c.CanResetAssetConfirmation);
        var shown = StartedProgram.Presenter.Shown.Count();
        var resetting = confirmation.ResetConfirmationCommand.Execute().ToTask();
        var question = await StartedProgram.UntilAsync(() => StartedProgram.Presenter.Shown.Skip(shown).OfType<MessageViewModel>().FirstOrDefault());
        await question.ConfirmCommand.Execute().ToTask();
        await resetting;

        // Resetting must clear both the confirmation time and who confirmed it on the server.
        Assert.NotNull(await StartedProgram.UntilAsync(() => ServerAsset(a => a.Confirmed == null && a.ConfirmBy == null)));
        await CloseAsync(details);
    }
}
