/*
 * Walks the logged-in program to details screens by two routes, a case list's command and a device
 * link handed to the URI handler, and checks the data those screens load. Each step that loads
 * asynchronously is awaited through StartedProgram.UntilAsync, with a lambda that yields null
 * until the wanted view model or item is there.
 */
using System.Reactive.Threading.Tasks;
using LordaLin.Imms.Utilities.AppRouter;
using LordaLin.Imms.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Task = System.Threading.Tasks.Task;

namespace LordaLin.Imms.Tests;

/// <summary>
/// Details screens reached through the back stack, as the user reaches them after logging in: from a list's
/// command, and from a link handed to the program's URI handler.
/// </summary>
[Collection("Program")]
public class BackStackJobTests
{
    [Fact]
    public async Task ACaseClickedInTheCaseList_OpensItsDetailsWithTheCasesData()
    {
        var navigation = await StartedProgram.LoggedInAsync();
        await navigation.DisplayCasesCommand.Execute().ToTask();
        var list = await StartedProgram.UntilAsync(() => StartedProgram.Presenter.ViewModelStore.OfType<CaseListViewModel>().FirstOrDefault());
        // The list's items fill in after the screen appears, so the case is looked up by name
        // inside the awaited lambda.
        var caseId = await StartedProgram.UntilAsync(() => list.Cases.Items.FirstOrDefault(c => c.Name == "Leaking seal on P-1"));

        await list.ShowEntityDetailsCommand.Execute(caseId.Id).ToTask();

        // Status stays null until the details have loaded, so the filter waits for a filled model
        // rather than just the screen.
        var details = await StartedProgram.UntilAsync(() => StartedProgram.Presenter.ViewModelStore.OfType<CaseDetailsTabContainerViewModel>()
            .Select(c => c.CaseDetailsContainerViewModel.CaseDetailsViewModel).FirstOrDefault(d => d.Model?.Status != null));
        Assert.NotNull(details);
        Assert.Equal(("Corrective", "Open", "High"), (details.Model.Category, details.Model.Status, details.Model.Priority));
    }

    [Fact]
    public async Task ADeviceLink_OpensTheDevicesDetailsWithItsData()
    {
        await StartedProgram.LoggedInAsync();

        // Nothing is awaited here; the screen opens from the link afterwards and is found by the
        // wait below.
        App.Services.GetRequiredService<IAppUriHandler>().Add(new Uri("zenvivan://device?id=200"));

        var details = await StartedProgram.UntilAsync(() => StartedProgram.Presenter.ViewModelStore.OfType<DeviceDetailsContainerViewModel>()
            .FirstOrDefault(d => d.DeviceDetailsViewModel.Model?.Status != null));
        Assert.NotNull(details);
        Assert.Equal(("Pump system", "In service"), (details.DeviceDetailsViewModel.Model.Type, details.DeviceDetailsViewModel.Model.Status));
    }
}
