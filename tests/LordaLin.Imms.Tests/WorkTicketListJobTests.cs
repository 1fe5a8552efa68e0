using System.Reactive.Threading.Tasks;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.ViewModels;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Task = System.Threading.Tasks.Task;

namespace LordaLin.Imms.Tests;

/// <summary>
/// The work-ticket list and the system chosen for the user, as a user reaches them after the first download.
/// </summary>
[Collection("Program")]
public class WorkTicketListJobTests
{
    [Fact]
    public async Task TheWorkTicketList_WithNoSystemChosen_ListsTheSeededTickets()
    {
        var navigation = await StartedProgram.LoggedInAsync();
        Assert.Equal(0, navigation.DeviceContainer.SystemId ?? 0);

        await navigation.DisplayWorkTicketsCommand.Execute().ToTask();

        var list = await StartedProgram.UntilAsync(() => StartedProgram.Presenter.ViewModelStore.OfType<WorkTicketListViewModel>()
            .FirstOrDefault(l => l.WorkTickets.Items.Count(t => t.NumberString is "WT-21001" or "WT-21002") == 2));
        Assert.NotNull(list);
    }

    [Fact]
    public async Task TheOnlyTopLevelSystem_IsChosenWhenTheUserOpensDrawings()
    {
        var navigation = await StartedProgram.LoggedInAsync();
        var northPlant = await App.Services.GetRequiredService<IDataActionExecutor>().Run((dc, ct) =>
            dc.Set<Device>().Where(d => d.SyncId == 210).Select(d => d.Id).FirstAsync(ct));

        await navigation.DisplayDrawingsAndDevicesCommand.Execute().ToTask();

        Assert.NotNull(await StartedProgram.UntilAsync(() => navigation.DeviceContainer.SystemId == northPlant ? navigation : null));
        Assert.True(navigation.DeviceContainer.IsValidSystem);

        // Leave the session as it was: back to the case list, then "All systems" from the system picker.
        await navigation.DisplayCasesCommand.Execute().ToTask();
        var main = StartedProgram.Presenter.ViewModelStore.OfType<MainViewModel>().Last();
        await main.DisplayProjectHierarchyCommand.Execute().ToTask();
        var projects = await StartedProgram.UntilAsync(() => StartedProgram.Presenter.ViewModelStore.OfType<ProjectListViewModel>()
            .FirstOrDefault(p => p.ListItems.Count > 1));
        await projects.ProjectClickCommand.Execute(projects.ListItems.Items.First(p => p.Id == 0)).ToTask();
        Assert.NotNull(await StartedProgram.UntilAsync(() => navigation.DeviceContainer.SystemId is null or 0 ? navigation : null));
    }

    /// <summary>
    /// The work-ticket list opened with North plant chosen, then another user's session (which holds no North plant) syncs:
    /// the list's refresh filters by a system missing from the local data (it ended the program with "materializedPath").
    /// </summary>
    [Fact]
    public async Task TheWorkTicketList_WithASystemChosen_LoadsAndSurvivesASessionWithoutTheSystem()
    {
        var navigation = await StartedProgram.LoggedInAsync();
        await DrawingJobTests.DrawingSelectorAsync(navigation);
        try
        {
            await navigation.DisplayWorkTicketsCommand.Execute().ToTask();
            var list = await StartedProgram.UntilAsync(() => StartedProgram.Presenter.ViewModelStore.OfType<WorkTicketListViewModel>()
                .FirstOrDefault(l => l.SummaryBarModel != null && l.GetParameter()!.DeviceContainer.SystemSyncId == 210));
            Assert.NotNull(list);

            await StartedProgram.LoggedInAsync("sustain", "sustain-pass");
            await Task.Delay(2000);
        }
        finally
        {
            await DrawingJobTests.AllSystemsAsync(await StartedProgram.LoggedInAsync());
        }
    }
}
