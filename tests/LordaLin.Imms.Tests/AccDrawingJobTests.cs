using System.Reactive.Threading.Tasks;
using ImmsServer;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Utilities.AppRouter;
using LordaLin.Imms.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Task = System.Threading.Tasks.Task;

namespace LordaLin.Imms.Tests;

/// <summary>DR6 through Autodesk ACC: a drawing whose file is kept in an ACC project, as the user opens it.</summary>
[Collection("Program")]
public class AccDrawingJobTests
{
    /// <summary>
    /// Level 2, a drawing kept in Autodesk ACC (its remote file URL an ACC Docs link to its item), is not brought by the
    /// session's download (no Autodesk sign-in yet). Valve V-24's details (opened by its link) go to it, its one drawing: the
    /// viewer downloads it through the APS SDK (the stand-in's Data Management item tip and its storage's signed link)
    /// once the user has signed in to Autodesk in the browser, stores it and shows it.
    /// </summary>
    [Fact]
    public async Task ADevicesAccDrawing_IsDownloadedAfterTheAutodeskSignIn_AndOpens()
    {
        var navigation = await DrawingJobTests.SessionWithDrawingFilesAsync();
        var remote = (await StartedProgram.Server).Services.GetRequiredService<RemoteDrawingStore>().Drawings.Single(d => d.Name == "Level2.splnx");
        var navigator = App.Services.GetRequiredService<IViewModelNavigator>();
        foreach (var open in StartedProgram.Presenter.ViewModelStore.OfType<DrawingViewModel>().ToList())
        {
            await navigator.Close(open);
        }

        App.Services.GetRequiredService<IAppUriHandler>().Add(new Uri("zenvivan://device?id=24610"));
        var details = await StartedProgram.UntilAsync(() => StartedProgram.Presenter.ViewModelStore.OfType<DeviceDetailsContainerViewModel>()
            .Select(c => c.DeviceDetailsViewModel).FirstOrDefault(d => d.DrawingListModel?.DisplayDrawing?.Name == "Level 2"));
        Assert.NotNull(details);
        var level2 = details.DrawingListModel.DisplayDrawing;

        await details.NavigateDrawingCommand.Execute(level2).ToTask();

        var viewer = await StartedProgram.UntilAsync(() => StartedProgram.Presenter.ViewModelStore.OfType<DrawingViewModel>().FirstOrDefault(d => d.DrawingId == level2.Id && d.Drawing != null));
        Assert.NotNull(viewer);
        var document = await App.Services.GetRequiredService<IDrawingManager>().LoadDocument(24600, false);
        Assert.Equal((remote.Name, remote.Content), (document.Metadata.Document, document.Metadata.View));
        await DrawingJobTests.AllSystemsAsync(navigation);
    }
}
