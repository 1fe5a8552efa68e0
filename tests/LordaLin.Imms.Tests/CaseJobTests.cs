/*
 * End-to-end tests drive the running program's view models as a user would, then check each change
 * in the local database and in the server state. Each step follows the same pattern: copy the
 * presenter's ViewModelStore into a list, execute a command, then use StartedProgram.UntilAsync
 * (through NewShownAsync or ItemAsync) to wait for a view model or item that was not in the copy.
 * Results are read locally through IDataActionExecutor via Local, and remotely by polling queries
 * on StartedProgram.ServerStateAsync until the upload shows up. Tests in the "Program" collection
 * share one started program. Because of that, DisposeAsync closes leftover case details, and
 * several tests close what they opened or restore settings and login in finally blocks.
 */
using System.Reactive.Threading.Tasks;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models;
using LordaLin.Imms.Renderers.RenderObjects;
using SkiaSharp;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Views;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Task = System.Threading.Tasks.Task;

namespace LordaLin.Imms.Tests;

/// <summary>
/// Cases and work tickets as the user works on them after logging in: created from the case list, updated, edited
/// and transitioned from a case's details, each change checked in the local database and on the stand-in.
/// </summary>
[Collection("Program")]
public class CaseJobTests : IAsyncLifetime
{
    /// <summary>
    /// Nothing is prepared here; each test logs in and navigates on its own, through
    /// StartedProgram.LoggedInAsync or OpenCaseAsync.
    /// </summary>
    public Task InitializeAsync() => Task.CompletedTask;

    /// <summary>The case details a test opened are closed as the user closes them, so the next test starts from the lists.</summary>
    public async Task DisposeAsync()
    {
        // The store is copied with ToList before the loop, so closing a view model cannot change
        // the sequence being enumerated. Only case detail containers are closed here, so tests
        // that open work ticket details or other screens close those themselves.
        foreach (var details in Store.OfType<CaseDetailsTabContainerViewModel>().ToList())
        {
            await App.Services.GetRequiredService<IViewModelNavigator>().Close(details);
        }
    }

    /// <summary>
    /// The store is read fresh on every access. Tests keep a ToList copy as their "before"
    /// snapshot, so later views can be told apart from views already shown.
    /// </summary>
    private static IEnumerable<IViewModel> Store => StartedProgram.Presenter.ViewModelStore;

    /// <summary>
    /// Runs a query or write against the local DataContext through the program's own executor, with
    /// no cancellation. SetPerCategoryCaseScreensAsync uses it to save a setting as well.
    /// </summary>
    private static Task<T> Local<T>(Func<DataContext, CancellationToken, Task<T>> query) =>
        App.Services.GetRequiredService<IDataActionExecutor>().Run(query, CancellationToken.None);

    /// <summary>A view model of type T the program shows that it did not show before (given), once it shows one.</summary>
    private static Task<T> NewShownAsync<T>(ICollection<IViewModel> before, Func<T, bool> where = null) where T : class =>
        StartedProgram.UntilAsync(() => Store.OfType<T>().FirstOrDefault(v => !before.Contains((IViewModel)v) && (where?.Invoke(v) ?? true)));

    /// <summary>The first item of a picker's list that matches, once the list holds one.</summary>
    private static async Task<TItem> ItemAsync<TItem>(Func<IEnumerable<TItem>> items, Func<TItem, bool> where)
    {
        // The lambda returns the items delegate itself as a non-null value once some item matches,
        // and null until then, so UntilAsync keeps polling. The match is then taken from a fresh
        // enumeration.
        await StartedProgram.UntilAsync(() => items().Any(where) ? items : null);
        return items().First(where);
    }

    /// <summary>A single-value item picker's item, tapped once it shows (its top items and the others).</summary>
    private static async Task PickAsync(ItemPickerListViewModel picker, string name)
    {
        // Null lists count as empty, so a picker whose lists are not loaded yet just gives no
        // match and the wait continues. For example, "High" is found whether it sits among the top
        // items or the rest.
        var item = await ItemAsync(() => (picker.TopItems?.Items ?? []).Concat(picker.Items?.Items ?? []), i => i.Name == name);
        // The item is tapped by its Id, not by the item object; the symptom pickers below use
        // SelectItemCommand with the item itself instead.
        await picker.ToggleSelectionCommand.Execute(item.Id).ToTask();
    }

    /// <summary>The case of that name on the stand-in, once the upload queue has sent it.</summary>
    private static async Task<Client.SR_DTO> ServerCaseAsync(string name, Func<Client.SR_DTO, bool> where = null)
    {
        // The server state is fetched once, and the same state object is queried again on every
        // poll below.
        var state = await StartedProgram.ServerStateAsync();
        // Queries every "SR" record without filters on each poll, until one has the given name and
        // passes the optional predicate. A null predicate accepts any case with that name.
        return await StartedProgram.UntilAsync(() => state.Query("SR", null, null).Data.OfType<Client.SR_DTO>()
            .FirstOrDefault(c => c.Name == name && (where?.Invoke(c) ?? true)));
    }

    /// <summary>The case's details, opened from the case list as the user opens them.</summary>
    private static async Task<CaseDetailsTabContainerViewModel> OpenCaseAsync(string name)
    {
        // Logs in, or reuses the session, then opens the case list the way the navigation menu
        // does.
        var navigation = await StartedProgram.LoggedInAsync();
        await navigation.DisplayCasesCommand.Execute().ToTask();
        var list = await StartedProgram.UntilAsync(() => Store.OfType<CaseListViewModel>().FirstOrDefault());
        // Waits until the list has loaded an item with that name; its Id identifies the details
        // container opened next.
        var item = await StartedProgram.UntilAsync(() => list.Cases.Items.FirstOrDefault(c => c.Name == name));
        await list.ShowEntityDetailsCommand.Execute(item.Id).ToTask();
        // The container must belong to that case and have a details model with a Status, so
        // callers can use its tabs and commands right away.
        return await StartedProgram.UntilAsync(() => Store.OfType<CaseDetailsTabContainerViewModel>()
            .FirstOrDefault(c => c.CaseId == item.Id && c.CaseDetailsContainerViewModel.CaseDetailsViewModel.Model?.Status != null));
    }

    [Fact]
    public async Task CS5_ACaseCreatedInAProblemCategory_SavesOnceItsMissingSummaryIsTyped()
    {
        var navigation = await StartedProgram.LoggedInAsync();
        await navigation.DisplayCasesCommand.Execute().ToTask();
        var list = await StartedProgram.UntilAsync(() => Store.OfType<CaseListViewModel>().FirstOrDefault());
        // The snapshot is taken before the creation command, so the recent-cases screen, the
        // symptom picker and the form all count as new.
        var before = Store.ToList();

        await list.ShowCaseCreationFormCommand.Execute().ToTask();
        // A case the user created in the category lately (another test's) is offered first: "create a new case".
        if (await StartedProgram.UntilAsync(() => Store.FirstOrDefault(v => !before.Contains(v) && v is CaseUpdateRecentCasesViewModel or CaseUpdateSymptomPickerListViewModel)) is CaseUpdateRecentCasesViewModel recent)
        {
            // Either the recent-cases screen or the symptom picker appears first. Only the first
            // one needs this extra tap to go on to a new case.
            await recent.CreateCaseCommand.Execute().ToTask();
        }

        // The one contract and its one manual category are taken as they are; the problem category's symptom is
        // offered (the picker's query collects the symptoms' parents).
        var symptoms = await NewShownAsync<CaseUpdateSymptomPickerListViewModel>(before);
        // SelectItemCommand takes the item itself; ConfirmSelectionCommand then ends the picker
        // with the selection made.
        await symptoms.SelectItemCommand.Execute(await ItemAsync(() => symptoms.Items.Items, i => i.Name == "Noise")).ToTask();
        await symptoms.ConfirmSelectionCommand.Execute().ToTask();

        var form = await NewShownAsync<CaseUpdateFormViewModel>(before);
        // The first save must fail, because the summary (Model.Name) is still empty.
        Assert.False(await form.SaveFormCommand.Execute().ToTask());

        // The summary the first save asked for, typed: the same form now saves.
        form.Model.Name = "Grinding noise on P-1";
        // The same form instance is saved again once the name is set; no new form is opened.
        Assert.True(await form.SaveFormCommand.Execute().ToTask());

        // Priority and symptoms are loaded with the case so both can be compared in one tuple.
        var saved = await Local(async (dc, ct) => await dc.Set<SR>().Include(it => it.Priority).Include(it => it.Symptoms).ThenInclude(it => it.Symptom)
            .FirstOrDefaultAsync(it => it.Name == "Grinding noise on P-1", ct));
        // The priority was never picked in the form, yet it must be "High", and exactly one
        // symptom, "Noise", must be stored.
        Assert.Equal(("High", "Noise"), (saved.Priority.Name, saved.Symptoms.Single().Symptom.Name));
        var server = await ServerCaseAsync("Grinding noise on P-1");
        // The server copy is compared by the ids of its priority and category, not by their names.
        Assert.Equal((20L, 22030L), (server.Priority.Id, server.Category.Id));
    }

    [Fact]
    public async Task CS6_AnUpdateSavedWithAnEmptyComment_SavesOnceTheCommentIsTyped()
    {
        var details = await OpenCaseAsync("Worn bearing on P-1");
        var before = Store.ToList();
        // The pending-work tab's command is executed with a null parameter, which opens a form for
        // a new update.
        await details.CaseDetailsContainerViewModel.CaseDetailsPendingWorkViewModel.ShowCreateUpdateFormCommand.Execute(null).ToTask();
        var form = await NewShownAsync<CaseUpdateFormViewModel>(before);
        // Saving with no comment typed must be refused.
        Assert.False(await form.SaveFormCommand.Execute().ToTask());

        form.Model.Description = "Bearing greased, noise gone";
        Assert.True(await form.SaveFormCommand.Execute().ToTask());

        // The update is found through its case's SyncId, so the check holds whatever local Id the
        // update got.
        Assert.True(await Local((dc, ct) => dc.Set<SRUpdate>().AnyAsync(it => it.Sr.SyncId == 22300 && it.Description == "Bearing greased, noise gone", ct)));
        var state = await StartedProgram.ServerStateAsync();
        // Polls the update list for case 22300 until the uploaded comment appears on the server.
        Assert.NotNull(await StartedProgram.UntilAsync(() => state.Updates("SR", null, null, [22300L]).OfType<Client.SRUpdate_DTO>()
            .FirstOrDefault(u => u.Description == "Bearing greased, noise gone")));
    }

    [Fact]
    public async Task CS7_ACaseEditedTwiceFromItsDetails_OpensAFreshFormEachTimeAndSavesBoth()
    {
        var details = await OpenCaseAsync("Worn bearing on P-1");
        // The second name restores the first, so "Worn bearing on P-1" still exists for the other
        // tests that open the case by that name.
        foreach (var name in new[] { "Worn bearing on pump P-1", "Worn bearing on P-1" })
        {
            // A new snapshot on each pass means the second edit must show a new form instance; a
            // form reused from the first pass would never be found.
            var before = Store.ToList();
            await details.EditCommand.Execute().ToTask();
            var form = await NewShownAsync<CaseUpdateFormViewModel>(before);
            Assert.NotNull(form);
            form.Model.Name = name;
            Assert.True(await form.SaveFormCommand.Execute().ToTask());
            // The local name must change right after each save, before the server is checked.
            Assert.Equal(name, await Local(async (dc, ct) => (await dc.Set<SR>().FirstAsync(it => it.SyncId == 22300, ct)).Name));
            Assert.NotNull(await ServerCaseAsync(name, c => c.Id == 22300));
        }
    }

    [Fact]
    public async Task CS1_TheCaseListsIssueFilter_OffersTheStoredIssueAndFiltersByIt()
    {
        var navigation = await StartedProgram.LoggedInAsync();
        await navigation.DisplayCasesCommand.Execute().ToTask();
        // The list is awaited until it holds the case, so its absence after filtering is
        // meaningful.
        var list = await StartedProgram.UntilAsync(() => Store.OfType<CaseListViewModel>().FirstOrDefault(l => l.Cases.Items.Any(c => c.Name == "Worn bearing on P-1")));
        var before = Store.ToList();

        // The filter gives no category: every stored issue is offered, also one linked to a category only.
        var picking = list.ShowSymptomPickerCommand.Execute().ToTask();
        // The picker is taken only once its items have loaded, which avoids a First on an empty
        // list below.
        var symptoms = await NewShownAsync<SymptomPickerListViewModel>(before, p => p.Items.Items.Any());
        Assert.NotNull(symptoms);
        await symptoms.SelectItemCommand.Execute(symptoms.Items.Items.First(i => i.Name == "Noise")).ToTask();
        await symptoms.ConfirmSelectionCommand.Execute().ToTask();
        await picking;
        // Filtering by "Noise" must show Noise in the button title and remove the case from the
        // list.
        Assert.NotNull(await StartedProgram.UntilAsync(() => list.SymptomButtonTitle.Contains("Noise") && list.Cases.Items.All(c => c.Name != "Worn bearing on P-1") ? list : null));

        // Resetting the filters must bring the case back into the list.
        await list.ResetFiltersToDefaultCommand.Execute().ToTask();
        Assert.NotNull(await StartedProgram.UntilAsync(() => list.Cases.Items.Any(c => c.Name == "Worn bearing on P-1") ? list : null));
    }

    [Fact]
    public async Task CS1_TheCaseListsIssueFilter_ListsTheIssuesOfTheLevelItIsOpenAt()
    {
        var navigation = await StartedProgram.LoggedInAsync();
        await navigation.DisplayCasesCommand.Execute().ToTask();
        var list = await StartedProgram.UntilAsync(() => Store.OfType<CaseListViewModel>().FirstOrDefault());
        var before = Store.ToList();

        // Leak holds Seal leak, which holds Drip: the top level offers Leak, and Leak opened offers Seal leak alone.
        var picking = list.ShowSymptomPickerCommand.Execute().ToTask();
        // Waits for a picker whose top level lists "Leak"; the child symptoms must not be listed
        // at that level.
        var symptoms = await NewShownAsync<SymptomPickerListViewModel>(before, p => p.Items.Items.Any(i => i.Name == "Leak"));
        Assert.DoesNotContain(symptoms.Items.Items, i => i.Name is "Seal leak" or "Drip");
        await symptoms.ExpandItemCommand.Execute(symptoms.Items.Items.First(i => i.Name == "Leak")).ToTask();
        // Once "Noise", a top-level item, is gone, the list has been replaced by Leak's children.
        await StartedProgram.UntilAsync(() => symptoms.Items.Items.All(i => i.Name != "Noise") ? symptoms : null);
        // The children of Leak must be exactly one item, "Seal leak"; the grandchild "Drip" must
        // not appear.
        Assert.Equal(["Seal leak"], symptoms.Items.Items.Select(i => i.Name));
        // Confirming with nothing selected closes the picker, so the held picking task can finish.
        await symptoms.ConfirmSelectionCommand.Execute().ToTask();
        await picking;
    }

    [Fact]
    public async Task CS8_CS9_ACaseWithADeviceClosedThroughItsWorkflowWithTheDevicesIssuePickedAndTheCloseUndone_ChangeStateLocallyAndOnTheServer()
    {
        var details = await OpenCaseAsync("Needle sticks on G-33");
        var before = Store.ToList();
        await details.CaseDetailsContainerViewModel.CaseDetailsPendingWorkViewModel.ShowWorkflowCommand.Execute().ToTask();
        var workflow = await NewShownAsync<CaseWorkflowViewModel>(before);
        // Waits for the workflow item whose transition is named "Close"; that transition is passed
        // to the create command below.
        var close = await ItemAsync(() => workflow.WorkflowModels.Items, m => m.Transition?.Name == "Close");

        before = Store.ToList();
        await workflow.CreateTransitionCommand.Execute(close.Transition).ToTask();
        var form = await NewShownAsync<CaseUpdateFormViewModel>(before);

        // The case's category is no problem category: the device's issue picker offers every stored issue.
        var picking = form.ShowSymptomsForDeviceCommand.Execute(Assert.Single(form.Model.VisibleDevices).Id).ToTask();
        // The snapshot from before the transition still applies, so the symptom picker counts as
        // new. It is taken only once its list has items.
        var symptoms = await NewShownAsync<SymptomPickerListViewModel>(before, p => p.Items.Items.Any());
        Assert.NotNull(symptoms);
        await symptoms.SelectItemCommand.Execute(symptoms.Items.Items.First(i => i.Name == "Noise")).ToTask();
        await symptoms.ConfirmSelectionCommand.Execute().ToTask();
        await picking;
        // The form's error messages become the assertion message, so a refused save shows why it
        // was refused.
        Assert.True(await form.SaveFormCommand.Execute().ToTask(), string.Join(" | ", form.Model.ErrorMessages ?? []));

        // The case must now be in the "Closed" state locally.
        Assert.Equal("Closed", await Local(async (dc, ct) => (await dc.Set<SR>().Include(it => it.State).FirstAsync(it => it.SyncId == 33000, ct)).State.Name));
        // The symptom is stored against the device issue of case 33000, not against the case
        // directly.
        Assert.True(await Local((dc, ct) => dc.Set<SRSymptom>().AnyAsync(it => it.DeviceIssue.Sr.SyncId == 33000 && it.Symptom.Name == "Noise", ct)));
        // On the server, both the state id and the symptom on one of the case's devices must match
        // before the check passes.
        Assert.NotNull(await ServerCaseAsync("Needle sticks on G-33", c => c.State?.Id == 41
            && c.Devices?.Any(d => d.Symptoms?.Any(s => s.Symptom?.Id == 22041) == true) == true));

        // CS9: the close undone from its state update in the workflow.
        before = Store.ToList();
        await details.CaseDetailsContainerViewModel.CaseDetailsPendingWorkViewModel.ShowWorkflowCommand.Execute().ToTask();
        workflow = await NewShownAsync<CaseWorkflowViewModel>(before);
        // The close's state update may be named "Closed" or "Close"; one already undone is
        // skipped, so a repeated run picks the live one.
        var closed = await ItemAsync(() => workflow.WorkflowModels.Items.SelectMany(m => m.StateUpdates), u => u.Name is "Closed" or "Close" && !u.IsUndone);
        before = Store.ToList();
        // The command takes a tuple; its second element is left at its default value.
        await workflow.StateUpdateClickedCommand.Execute((closed, default)).ToTask();
        var stateUpdate = await NewShownAsync<CaseStateUpdateDetailsListViewModel>(before);
        await stateUpdate.UndoTransitionCommand.Execute().ToTask();

        // After the undo the case must be back in the "Open" state, locally and then on the
        // server.
        Assert.Equal("Open", await Local(async (dc, ct) => (await dc.Set<SR>().Include(it => it.State).FirstAsync(it => it.SyncId == 33000, ct)).State.Name));
        Assert.NotNull(await ServerCaseAsync("Needle sticks on G-33", c => c.State?.Id == 40));
    }

    [Fact]
    public async Task WT3_AWorkTicketCreatedFromACasesDetails_IsSavedLocallyAndReachesTheServer()
    {
        var details = await OpenCaseAsync("Cracked impeller on P-1");
        var tickets = details.CaseWorkTicketListViewModel;
        // The create button can show only after the ticket list has loaded, so the test waits for
        // it before creating.
        Assert.NotNull(await StartedProgram.UntilAsync(() => tickets.ShowCreateWorkTicketButton ? tickets : null));
        var before = Store.ToList();
        await tickets.CreateWorkTicketCommand.Execute().ToTask();
        var form = await NewShownAsync<WorkTicketUpdateFormViewModel>(before);
        form.Model.Name = "Replace the impeller of P-1";
        form.Model.Description = "Impeller cracked at the hub";
        before = Store.ToList();
        // The priority command is held unawaited while its picker is used, and awaited after the
        // pick.
        var priorities = form.ShowPrioritiesCommand.Execute(default).ToTask();
        await PickAsync(await NewShownAsync<ItemPickerListViewModel>(before), "High");
        await priorities;
        // Assigns the logged-in user; the assertions below expect that user's SyncId to be 11
        // locally and on the server.
        await form.AssignCurrentUserCommand.Execute().ToTask();
        Assert.True(await form.SaveFormCommand.Execute().ToTask(), string.Join(" | ", form.Model.ErrorMessages ?? []));

        // State, parent case and assignees are all loaded, so a single query covers every local
        // assertion.
        var saved = await Local(async (dc, ct) => await dc.Set<WT>().Include(it => it.State).Include(it => it.Sr).Include(it => it.Assigned).ThenInclude(it => it.User)
            .FirstOrDefaultAsync(it => it.Name == "Replace the impeller of P-1", ct));
        Assert.Equal(("New", 22510L), (saved.State.Name, saved.Sr.SyncId));
        var state = await StartedProgram.ServerStateAsync();
        var server = await StartedProgram.UntilAsync(() => state.Query("WT", null, null).Data.OfType<Client.WT_DTO>()
            .FirstOrDefault(t => t.Name == "Replace the impeller of P-1"));
        Assert.Equal((22510L, 22520L), (server.Sr.Id, server.State.Id));
        // A missing SyncId becomes 0, so the comparison fails instead of throwing.
        Assert.Equal([11L], saved.Assigned.Select(a => a.User.SyncId ?? 0));
        Assert.Equal([11L], server.Assigned.Select(a => a.User.Id));
    }

    [Fact]
    public async Task WT4_AWorkTicketScheduledByAnUpdateAndTransitionedFromItsDetails_ChangesLocallyAndOnTheServer()
    {
        var tickets = (await OpenCaseAsync("Cracked impeller on P-1")).CaseWorkTicketListViewModel;
        var item = await StartedProgram.UntilAsync(() => tickets.WorkTickets.Items.FirstOrDefault(t => t.NumberString == "WT-22610"));
        // This snapshot is kept apart from the later ones, because it identifies the ticket
        // details container.
        var shown = Store.ToList();
        await tickets.ShowWorkTicketDetailsCommand.Execute(item.Id).ToTask();
        var details = await NewShownAsync<WorkTicketDetailsTabContainerViewModel>(shown);
        var pending = details.WorkTicketDetailsContainerViewModel.WorkTicketDetailsPendingWorkViewModel;
        Assert.NotNull(await StartedProgram.UntilAsync(() => pending.Model));

        var before = Store.ToList();
        await pending.ShowCreateUpdateFormCommand.Execute(null).ToTask();
        var form = await NewShownAsync<WorkTicketUpdateFormViewModel>(before);
        // Its view starts the form's change monitoring once activated: a scheduled date picked is a change, so the
        // update asks for no comment.
        form.Model.StartChangeMonitoring();
        // The scheduled date is set to tomorrow at 08:00. With change monitoring started, it
        // counts as a change, so the save below needs no comment.
        form.Model.ScheduledDate = DateTime.Today.AddDays(1).AddHours(8);
        Assert.True(await form.SaveFormCommand.Execute().ToTask(), string.Join(" | ", form.Model.ErrorMessages ?? []));

        before = Store.ToList();
        await pending.ShowWorkflowCommand.Execute().ToTask();
        var workflow = await NewShownAsync<WorkTicketWorkflowViewModel>(before);
        // The "Seal" transition opens another ticket form, which is saved as it stands.
        var seal = await ItemAsync(() => workflow.WorkflowModels.Items, m => m.Transition?.Name == "Seal");
        before = Store.ToList();
        await workflow.CreateTransitionCommand.Execute(seal.Transition).ToTask();
        form = await NewShownAsync<WorkTicketUpdateFormViewModel>(before);
        Assert.True(await form.SaveFormCommand.Execute().ToTask(), string.Join(" | ", form.Model.ErrorMessages ?? []));

        // The ticket must be "Sealed" locally and must keep the scheduled date saved by the
        // earlier update.
        Assert.Equal("Sealed", await Local(async (dc, ct) => (await dc.Set<WT>().Include(it => it.State).FirstAsync(it => it.SyncId == 22610, ct)).State.Name));
        Assert.True(await Local((dc, ct) => dc.Set<WT>().AnyAsync(it => it.SyncId == 22610 && it.Scheduled != null, ct)));
        var state = await StartedProgram.ServerStateAsync();
        Assert.NotNull(await StartedProgram.UntilAsync(() => state.Query("WT", null, null).Data.OfType<Client.WT_DTO>()
            .FirstOrDefault(t => t.Id == 22610 && t.State?.Id == 22600 && t.Scheduled != null)));
        // DisposeAsync closes only case details, so the ticket details opened here are closed
        // explicitly.
        await App.Services.GetRequiredService<IViewModelNavigator>().Close(details);
    }

    /// <summary>A new case from feeder F-1's details: its end F-1-A, clicked twice in the device choice, is the one the new case opens for.</summary>
    [Fact]
    public async Task AFeedersEndClickedTwiceInTheNewCasesDeviceChoice_OpensTheNewCaseForThatEnd()
    {
        var container = await DeviceJobTests.DeviceDetailsAsync(23130);
        var cases = container.DeviceCaseListViewModel;
        // Waits until the device's case list offers the device selection; only then does creating
        // a case show the choice screen.
        Assert.NotNull(await StartedProgram.UntilAsync(() => cases.Model is { ShowCaseDeviceSelection: true } m ? m : null));
        var before = Store.ToList();
        // The creation command is held unawaited, because it waits on the choice screen used
        // below.
        var creating = cases.CreateCaseCommand.Execute().ToTask();
        var choice = await NewShownAsync<CaseCreationDeviceSelectionViewModel>(before);
        var end = await ItemAsync(() => choice.Models.Items, m => m.Name == "F-1-A");

        await choice.CreateCaseCommand.Execute(end).ToTask();
        // The same end is clicked a second time. The choice must still yield that end's DeviceId
        // and open a case form.
        await choice.CreateCaseCommand.Execute(end).ToTask();
        await creating;

        Assert.Equal(end.DeviceId, await choice.Result);
        Assert.NotNull(await NewShownAsync<CaseUpdateViewModel>(before));
        // Views shown since the snapshot are closed newest first, so each one closes on top of the
        // one that opened it.
        foreach (var shown in Store.Where(v => !before.Contains(v)).Reverse().ToList())
        {
            await App.Services.GetRequiredService<IViewModelNavigator>().Close(shown);
        }

        await DeviceJobTests.CloseAsync(container);
    }

    /// <summary>The native form a task click opens, its Vibration field typed and the form completed; the click's run, which ends when the form closes.</summary>
    internal static async Task CompleteNativeFormAsync(Func<Task> click)
    {
        var before = Store.ToList();
        // The click is started without awaiting it, because its run ends only when the native form
        // closes.
        var clicked = click();
        var form = await NewShownAsync<NativeFormViewModel>(before);
        // Flattens the field groups of the entity form and waits for the field whose attribute is
        // "Vibration (mm/s)".
        var field = await StartedProgram.UntilAsync(() => (form.Model as EntityNativeFormModel)?.GroupTypeMap?.Values.SelectMany(f => f).FirstOrDefault(f => f.AttributeName == "Vibration (mm/s)"));
        (field.Values.FirstOrDefault() ?? throw new InvalidOperationException("no value to type in")).Value = "4.2";
        await form.CompleteFormCommand.Execute().ToTask();
        // If the click's run has not finished within 30 seconds, WaitAsync throws a
        // TimeoutException and the test fails.
        await clicked.WaitAsync(TimeSpan.FromSeconds(30));
    }

    [Fact]
    public async Task CS10_ACasesFormTaskCompletedThroughTheNativeForm_IsCompletedLocallyAndOnTheServer()
    {
        var details = await OpenCaseAsync("Vibration on P-1");
        var before = Store.ToList();
        await details.CaseDetailsContainerViewModel.CaseDetailsPendingWorkViewModel.ShowWorkflowCommand.Execute().ToTask();
        var workflow = await NewShownAsync<CaseWorkflowViewModel>(before);
        var task = await ItemAsync(() => workflow.WorkflowModels.Items.SelectMany(m => m.Tasks), t => t.Name == "Vibration check");
        // The task is clicked through the workflow. The helper types 4.2 into the form and
        // completes it.
        await CompleteNativeFormAsync(() => workflow.TaskClickedCommand.Execute((task, default)).ToTask());

        // The form task is found by its SyncId; its FormDataId links the stored string value
        // checked next.
        var saved = await Local((dc, ct) => dc.Set<SRFormTask>().FirstAsync(it => it.SyncId == 22920, ct));
        Assert.Equal(Client.TaskStatus.Completed, saved.Status);
        Assert.True(await Local((dc, ct) => dc.Set<WorkFormValueString>().AnyAsync(v => v.FormDataId == saved.FormDataId && v.Value == "4.2", ct)));
        await ServerFormTaskCompletedAsync("SRFormTask", 22920);
    }

    /// <summary>The form task on the stand-in, once it is completed with the typed value in its form data.</summary>
    private static async Task ServerFormTaskCompletedAsync(string kind, long id)
    {
        var state = await StartedProgram.ServerStateAsync();
        // The server task must be completed and carry native form data whose string values include
        // "4.2"; a task without string values does not match.
        Assert.NotNull(await StartedProgram.UntilAsync(() => state.Query(kind, null, null).Data.OfType<Client.Task_DTO>().FirstOrDefault(t => t.Id == id
            && t.Status == Client.TaskStatus.Completed && t.FormData is Client.WorkFormNativeData_MDTO { StringValues: { } values } && values.Any(v => v.Value == "4.2"))));
    }

    [Fact]
    public async Task WT5_AWorkTicketsFormTaskCompletedThroughTheNativeForm_IsCompletedLocallyAndOnTheServer()
    {
        var tickets = (await OpenCaseAsync("Vibration on P-1")).CaseWorkTicketListViewModel;
        var item = await StartedProgram.UntilAsync(() => tickets.WorkTickets.Items.FirstOrDefault(t => t.NumberString == "WT-22930"));
        var shown = Store.ToList();
        await tickets.ShowWorkTicketDetailsCommand.Execute(item.Id).ToTask();
        var details = await NewShownAsync<WorkTicketDetailsTabContainerViewModel>(shown);
        var pending = details.WorkTicketDetailsContainerViewModel.WorkTicketDetailsPendingWorkViewModel;
        Assert.NotNull(await StartedProgram.UntilAsync(() => pending.Model));
        var before = Store.ToList();
        await pending.ShowWorkflowCommand.Execute().ToTask();
        var workflow = await NewShownAsync<WorkTicketWorkflowViewModel>(before);
        var task = await ItemAsync(() => workflow.WorkflowModels.Items.SelectMany(m => m.Tasks), t => t.Name == "Coupling vibration check");
        await CompleteNativeFormAsync(() => workflow.TaskClickedCommand.Execute((task, default)).ToTask());

        var saved = await Local((dc, ct) => dc.Set<WTFormTask>().FirstAsync(it => it.SyncId == 22940, ct));
        Assert.Equal(Client.TaskStatus.Completed, saved.Status);
        Assert.True(await Local((dc, ct) => dc.Set<WorkFormValueString>().AnyAsync(v => v.FormDataId == saved.FormDataId && v.Value == "4.2", ct)));
        await ServerFormTaskCompletedAsync("WTFormTask", 22940);
        // Ticket details are not covered by DisposeAsync, so they are closed here.
        await App.Services.GetRequiredService<IViewModelNavigator>().Close(details);
    }

    /// <summary>The drawing Pump room, opened from the drawing selector, and the details of the case whose pin is tapped on it (Puddle under P-1, pinned at 150, 150).</summary>
    private static async Task<(DrawingViewModel, CaseDetailsTabContainerViewModel)> PinnedCaseOnItsDrawingAsync()
    {
        var navigation = await DrawingJobTests.SessionWithDrawingFilesAsync();
        var selector = await DrawingJobTests.DrawingSelectorAsync(navigation);
        // Takes the first drawing set that lists any drawings, then opens "Pump room" by its
        // position in that set.
        var set = await StartedProgram.UntilAsync(() => selector.DrawingSets.Items.FirstOrDefault(s => s.SetListItemModels.Count > 0));
        await selector.DrawingSetDrawingClickCommand.Execute((set, set.SetListItemModels.Items.Select(d => d.Name).ToList().IndexOf("Pump room"))).ToTask();
        // The viewer is taken only once its scene holds a pin object, so the tap below has
        // something to hit.
        var viewer = await StartedProgram.UntilAsync(() => Store.OfType<DrawingViewModel>().FirstOrDefault(d => d.SceneObjects.Items.OfType<PinObject>().Any()));
        // The local Id of case 22620 is read so the details opened by the tap can be matched to
        // it.
        var caseId = await Local((dc, ct) => dc.Set<SR>().Where(it => it.SyncId == 22620).Select(it => it.Id).FirstAsync(ct));
        viewer.HandleTap(new SKPoint(150, 125), 1, true);
        // The details must belong to that case and offer the zoom menu.
        return (viewer, await StartedProgram.UntilAsync(() => Store.OfType<CaseDetailsTabContainerViewModel>().FirstOrDefault(c => c.CaseId == caseId && c.HasZoomMenu)));
    }

    [Fact]
    public async Task CS12_ZoomHereOnACaseOpenedFromItsDrawing_ZoomsToTheCasesPin()
    {
        var (viewer, details) = await PinnedCaseOnItsDrawingAsync();

        await details.ZoomHereCommand.Execute().ToTask();

        // Zoom Here must set the viewer's zoom target to a pin that belongs to this case.
        var pin = Assert.IsType<PinObject>(viewer.ObjectToZoom);
        Assert.Equal((DrawingObjectType.Case, details.CaseId), (pin.EntityType, pin.EntityId));
        await DrawingJobTests.AllSystemsAsync(await StartedProgram.LoggedInAsync());
    }

    [Fact]
    public async Task CS13_ACasesPinRepositionedOnItsDrawing_MovesLocallyAndOnTheServer()
    {
        var (viewer, details) = await PinnedCaseOnItsDrawingAsync();
        var pinUpdate = details.CaseDetailsContainerViewModel.CaseDrawingPinUpdateViewModel;
        // Repositioning is tried only once the pin model allows it and grants update permission.
        Assert.NotNull(await StartedProgram.UntilAsync(() => pinUpdate.Model is { AllowPinReposition: true, HasUpdatePermissions: true } ? pinUpdate : null));

        await pinUpdate.BeginRepositionPinCommand.Execute().ToTask();
        // While repositioning, a tap at (320, 240) with scale 1 sets the new place; the checks
        // below expect these same coordinates.
        viewer.HandleTap(new SKPoint(320, 240), 1);
        await pinUpdate.ConfirmRepositionPinCommand.Execute().ToTask();

        var pin = await Local(async (dc, ct) => (await dc.Set<SR>().Include(it => it.DrawingPin).FirstAsync(it => it.SyncId == 22620, ct)).DrawingPin);
        // The pin stored locally must hold exactly the tapped coordinates.
        Assert.Equal((320f, 240f), (pin.X, pin.Y));
        Assert.NotNull(await ServerCaseAsync("Puddle under P-1", c => c.DrawingPin is { X: 320, Y: 240 }));
        await DrawingJobTests.AllSystemsAsync(await StartedProgram.LoggedInAsync());
    }

    /// <summary>
    /// With per-category case screens on, a task category's created tile on the home screen opens the generic case list
    /// on the home screen's report date (the date was kept for that list only with per-category screens off).
    /// </summary>
    [Fact]
    public async Task ATaskCategorysCreatedTileWithPerCategoryScreens_OpensTheCaseListOnTheReportDate()
    {
        var navigation = await StartedProgram.LoggedInAsync();
        // The setting is turned on before the home screen is shown. The finally block turns it off
        // again, even when an assertion fails.
        await SetPerCategoryCaseScreensAsync(true);
        // The list starts as null so the finally block closes it only if it was found.
        CaseListViewModel list = null;
        try
        {
            await navigation.DisplayHomeScreenCommand.Execute().ToTask();
            var home = await StartedProgram.UntilAsync(() => Store.OfType<HomeScreenViewModel>().FirstOrDefault(h => h.DailyReportItems.Count > 0));
            // The current report items are kept, so the wait below can see when the new date has
            // rebuilt them.
            var built = home.DailyReportItems;
            // The report date is set to three days ago at 09:00, which makes it differ from the
            // default.
            home.DailyReportDateTime = DateTime.Today.AddDays(-3).AddHours(9);
            await StartedProgram.UntilAsync(() => home.DailyReportItems != built ? home : null);

            // SingleAsync throws unless exactly one category is named "Work package".
            var categoryId = await Local((dc, ct) => dc.Set<SRCategory>().Where(c => c.Name == "Work package").Select(c => c.Id).SingleAsync(ct));
            // The count of views already shown lets the wait below look only at views shown after
            // the tile is tapped.
            var shown = StartedProgram.Presenter.Shown.Count();
            await home.DisplayCreatedCasesByCategoryCommand.Execute(categoryId).ToTask();
            list = await StartedProgram.UntilAsync(() => StartedProgram.Presenter.Shown.Skip(shown).OfType<CaseListViewModel>().FirstOrDefault());
            // The title keeps its default "Created" until the list takes the date, so the test
            // waits for it to change.
            await StartedProgram.UntilAsync(() => list.CreatedButtonTitle != "Created" ? list : null);
            // The created filter must show the home screen's report date as a short date.
            Assert.Equal(home.DailyReportDateTime.ToShortDateString(), list.CreatedButtonTitle);
        }
        finally
        {
            if (list != null) await App.Services.GetRequiredService<IViewModelNavigator>().Close(list);
            await SetPerCategoryCaseScreensAsync(false);
        }
    }

    /// <summary>
    /// Writes the flag on the first InstanceSetting row. It returns true only if a row was saved,
    /// so setting the value it already holds returns false.
    /// </summary>
    private static Task<bool> SetPerCategoryCaseScreensAsync(bool on) => Local(async (dc, ct) =>
    {
        (await dc.Set<InstanceSetting>().FirstAsync(ct)).ShowPerCategoryCaseScreens = on;
        return await dc.SaveChangesAsync(ct) > 0;
    });

    /// <summary>
    /// The case list's contract choice offers the contracts of the user's cases, also one that holds no work package
    /// (sustain's Plant South; the choice listed only contracts with work packages).
    /// </summary>
    [Fact]
    public async Task TheCaseListsContractChoice_OffersTheContractOfTheUsersCases()
    {
        try
        {
            // Logs in as a different user. The finally block logs in again with the default login,
            // so later tests in the collection run as before.
            var navigation = await StartedProgram.LoggedInAsync("sustain", "sustain-pass");
            await navigation.DisplayCasesCommand.Execute().ToTask();
            var list = await StartedProgram.UntilAsync(() => Store.OfType<CaseListViewModel>().FirstOrDefault());
            var before = Store.ToList();
            var choosing = list.ShowContractPickerCommand.Execute().ToTask();
            var picker = await NewShownAsync<ItemPickerListViewModel>(before);
            // A null result from the wait becomes an empty list, so a picker that never fills
            // fails on Assert.Contains with a clear message.
            var items = await StartedProgram.UntilAsync(() => (picker.TopItems?.Items ?? []).Concat(picker.Items?.Items ?? []).ToList() is { Count: > 0 } i ? i : null, 10) ?? [];
            // The items are collected first. Confirming with nothing picked closes the picker and
            // lets the held command finish.
            await picker.ConfirmSelectionCommand.Execute().ToTask();
            await choosing;
            Assert.Contains("Plant South", items.Select(i => i.Name));
        }
        finally
        {
            await StartedProgram.LoggedInAsync();
        }
    }
}
