using System.Reactive.Threading.Tasks;
using ImmsServer;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using Microsoft.EntityFrameworkCore;
using LordaLin.Imms.Models;
using LordaLin.Imms.Renderers;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Utilities.RemoteDrawings;
using LordaLin.Imms.Utilities.SplnxLoader;
using LordaLin.Imms.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using SkiaSharp;
using Task = System.Threading.Tasks.Task;

namespace LordaLin.Imms.Tests;

/// <summary>
/// Drawings, work packages and exports, as the user reaches them after logging in: the seed's drawing set
/// (root North plant) holds "Pump room" (Pump P-1 placed on it) and "Pipe rack" (North plant placed on it).
/// </summary>
[Collection("Program")]
public class DrawingJobTests
{
    /// <summary>Where each seed drawing draws its one device: a box of 200 × 100 at (100, 100) on a 400 × 300 sheet.</summary>
    private static readonly SKRect DeviceBox = new(100, 100, 300, 200);

    private static readonly Lazy<Task> Files = new(PutDrawingFilesAsync);

    /// <summary>
    /// The drawings' files as the drawing's publisher leaves them on the server (the stand-in's seed can't
    /// carry file content yet): a .splnx package made with the program's SplnxWriter, kept in the stand-in's
    /// state (AddFile) and named by the drawing (Apply, as an edit of the drawing does).
    /// </summary>
    private static async Task PutDrawingFilesAsync()
    {
        var state = await StartedProgram.ServerStateAsync();
        foreach (var (drawingId, device) in new[] { (24020L, "Pump P-1"), (24022L, "North plant") })
        {
            var file = state.AddFile(drawingId + ".splnx", "application/octet-stream", Splnx(device));
            state.Apply("Drawing", new { Entity = new Drawing_DTO { Id = drawingId, FileMetaData = file } }, drawingId, []);
        }
    }

    private static byte[] Splnx(string deviceName)
    {
        using var bitmap = new SKBitmap(400, 300);
        bitmap.Erase(SKColors.White);
        using var png = bitmap.Encode(SKEncodedImageFormat.Png, 100);
        using var image = SKImage.FromEncodedData(png);
        var document = new SplnxDocumentModel
        {
            Metadata = new PackageMetadata { Version = "1.3", Document = deviceName, Width = 400, Height = 300, TimeStamp = DateTime.UtcNow },
            Image = image,
            Assemblies = [new Assembly { Id = 1, UniqueId = "a1", Name = deviceName, Type = "Device" }],
            Geometry = [new AssemblyPolygon { AssemblyId = 1, Points = [new(100, 100), new(300, 100), new(300, 200), new(100, 200)] }],
        };
        using var stream = new MemoryStream();
        new SplnxWriter().Save(stream, document);
        return stream.ToArray();
    }

    /// <summary>The session with the drawings' files on the server and the download that brings them run.</summary>
    internal static async Task<NavigationViewModel> SessionWithDrawingFilesAsync()
    {
        var navigation = await StartedProgram.LoggedInAsync();
        if (!Files.IsValueCreated)
        {
            await Files.Value;
            var result = await App.Services.GetRequiredService<IDataSynchronizationProvider>().SynchronizeDataAsync();
            Assert.True(result.Succeeded);
        }

        await Files.Value;
        return navigation;
    }

    /// <summary>The drawings of the system North plant, picked in the system selector, as the user opens them from the navigation menu.</summary>
    internal static async Task<DrawingListViewModel> DrawingSelectorAsync(NavigationViewModel navigation)
    {
        var main = StartedProgram.Presenter.Shown.OfType<MainViewModel>().Last();
        await main.DisplayProjectHierarchyCommand.Execute().ToTask();
        var systems = await StartedProgram.UntilAsync(() => StartedProgram.Presenter.ViewModelStore.OfType<ProjectListViewModel>().LastOrDefault(p => p.ListItems.Items.Any(s => s.Name == "North plant")));
        var northPlant = systems.ListItems.Items.First(s => s.Name == "North plant");
        await systems.ProjectClickCommand.Execute(northPlant).ToTask();
        Assert.NotNull(await StartedProgram.UntilAsync(() => navigation.DeviceContainer.SystemSyncId == 210 ? navigation : null));
        await navigation.DisplayDrawingsAndDevicesCommand.Execute().ToTask();
        return await StartedProgram.UntilAsync(() => StartedProgram.Presenter.ViewModelStore.OfType<DrawingListViewModel>().FirstOrDefault());
    }

    /// <summary>"All systems" picked back in the system picker from the case list, as the session was before the test chose one.</summary>
    internal static async Task AllSystemsAsync(NavigationViewModel navigation)
    {
        await navigation.DisplayCasesCommand.Execute().ToTask();
        var main = StartedProgram.Presenter.ViewModelStore.OfType<MainViewModel>().Last();
        await main.DisplayProjectHierarchyCommand.Execute().ToTask();
        var projects = await StartedProgram.UntilAsync(() => StartedProgram.Presenter.ViewModelStore.OfType<ProjectListViewModel>()
            .FirstOrDefault(p => p.ListItems.Count > 1));
        await projects.ProjectClickCommand.Execute(projects.ListItems.Items.First(p => p.Id == 0)).ToTask();
        Assert.NotNull(await StartedProgram.UntilAsync(() => navigation.DeviceContainer.SystemId is null or 0 ? navigation : null));
    }

    [Fact]
    public async Task TheDownload_FetchesTheDrawingFiles_AndTheSelectorListsTheDrawings()
    {
        var navigation = await SessionWithDrawingFilesAsync();

        var selector = await DrawingSelectorAsync(navigation);

        var set = await StartedProgram.UntilAsync(() => selector.DrawingSets.Items.FirstOrDefault(s => s.Name == "North plant drawings" && s.SetListItemModels.Count > 0));
        Assert.NotNull(set);
        var drawings = set.SetListItemModels.Items.Select(d => d.Name).ToList();
        Assert.Contains("Pump room", drawings);
        Assert.Contains("Pipe rack", drawings);
        Assert.True(App.Services.GetRequiredService<IDrawingManager>().Exists(24020));
        await AllSystemsAsync(navigation);
    }

    [Fact]
    public async Task ADrawingPickedInTheSelector_ShowsItsSceneWithItsDevice_AndATapOpensTheDevice()
    {
        var navigation = await SessionWithDrawingFilesAsync();
        var selector = await DrawingSelectorAsync(navigation);
        var set = await StartedProgram.UntilAsync(() => selector.DrawingSets.Items.FirstOrDefault(s => s.Name == "North plant drawings" && s.SetListItemModels.Count > 0));
        var index = set.SetListItemModels.Items.Select(d => d.Name).ToList().IndexOf("Pump room");

        await selector.DrawingSetDrawingClickCommand.Execute((set, index)).ToTask();

        var viewer = await StartedProgram.UntilAsync(() => StartedProgram.Presenter.ViewModelStore.OfType<DrawingViewModel>()
            .FirstOrDefault(d => d.Drawing != null && d.SceneObjects.Count > 0));
        Assert.NotNull(viewer);
        // No work activity picked: the drawing's activity button names the default one.
        Assert.Equal("All Work", (await StartedProgram.UntilAsync(() => StartedProgram.Presenter.Shown.OfType<MainViewModel>().Last() is { WorkActivityState.Title.Length: > 0 } m ? m : null))?.WorkActivityState.Title);
        using var bitmap = new SKBitmap(400, 300);
        using (var canvas = new SKCanvas(bitmap))
        {
            new SplnxRenderer(viewer.Drawing, viewer.SceneObjects.Items.ToArray()).Render(canvas, 0, new SKPoint(200, 150), 1);
        }

        // The sheet is white; the device's box is drawn on it, around the device's place and nowhere else.
        var marked = Enumerable.Range(0, 400 * 300).Select(i => new SKPointI(i % 400, i / 400)).Where(p => bitmap.GetPixel(p.X, p.Y) != SKColors.White).ToList();
        Assert.NotEmpty(marked);
        Assert.Equal(SKRectI.Round(DeviceBox), new SKRectI(marked.Min(p => p.X) + 1, marked.Min(p => p.Y) + 1, marked.Max(p => p.X), marked.Max(p => p.Y)));
        Assert.Contains(viewer.SceneObjects.Items, o => o is LordaLin.Imms.Renderers.RenderObjects.LabelObject);

        viewer.HandleTap(new SKPoint(DeviceBox.MidX, DeviceBox.MidY), 1, true);

        var pump = await App.Services.GetRequiredService<IDataActionExecutor>().Run((dc, ct) => dc.Set<LordaLin.Imms.Data.Entities.Device>().Where(d => d.SyncId == 200).Select(d => d.Id).SingleAsync(ct));
        var device = await StartedProgram.UntilAsync(() => StartedProgram.Presenter.ViewModelStore.OfType<DeviceDetailsContainerViewModel>()
            .FirstOrDefault(d => d.DeviceDetailsViewModel.DeviceId == pump && d.DeviceDetailsViewModel.Model?.Status != null));
        Assert.NotNull(device);
        await AllSystemsAsync(navigation);
    }

    /// <summary>Pump room opened from the drawing selector (North plant's drawings), once its scene holds its device.</summary>
    private static async Task<DrawingViewModel> PumpRoomAsync(NavigationViewModel navigation)
    {
        var before = StartedProgram.Presenter.ViewModelStore.ToList();
        var selector = await DrawingSelectorAsync(navigation);
        var set = await StartedProgram.UntilAsync(() => selector.DrawingSets.Items.FirstOrDefault(s => s.Name == "North plant drawings" && s.SetListItemModels.Count > 0));
        await selector.DrawingSetDrawingClickCommand.Execute((set, set.SetListItemModels.Items.Select(d => d.Name).ToList().IndexOf("Pump room"))).ToTask();
        return await StartedProgram.UntilAsync(() => StartedProgram.Presenter.ViewModelStore.OfType<DrawingViewModel>()
            .FirstOrDefault(d => !before.Contains(d) && d.Drawing != null && d.SceneObjects.Count > 0));
    }

    /// <summary>
    /// DR3: a pin placed on Pump room opens a new case's form; the saved case keeps its pin, locally and on the server.
    /// Run by ssotech (single sign-on), so tech's recent cases, which the case tests' creation forms depend on, stay as they are.
    /// </summary>
    [Fact]
    public async Task APinPlacedOnADrawing_CreatesACaseWithThePin_AndItReachesTheServer()
    {
        await StartedProgram.Started;
        await Files.Value;
        var navigation = await StartedProgram.LoggedInAsync("ssotech", null, "SSO");
        try
        {
            var viewer = await PumpRoomAsync(navigation);
            Assert.True(await StartedProgram.UntilAsync(() => viewer.PinPlacementAvailable ? viewer : null) != null);
            var before = StartedProgram.Presenter.ViewModelStore.ToList();

            await viewer.TogglePinPlacementModeCommand.Execute().ToTask();
            viewer.HandleTap(new SKPoint(350, 250), 1, true);

            // With recent cases of the category on record, they are offered first, and the user goes on to a new case.
            var offered = await StartedProgram.UntilAsync(() => StartedProgram.Presenter.ViewModelStore.Except(before).FirstOrDefault(v => v is CaseUpdateFormViewModel or CaseUpdateRecentCasesViewModel));
            if (offered is CaseUpdateRecentCasesViewModel recent)
            {
                await recent.CreateCaseCommand.Execute().ToTask();
            }

            var form = await StartedProgram.UntilAsync(() => StartedProgram.Presenter.ViewModelStore.OfType<CaseUpdateFormViewModel>().FirstOrDefault(f => !before.Contains(f)));
            Assert.True(form != null, string.Join(", ", StartedProgram.Presenter.ViewModelStore.Except(before).Select(v => v.GetType().Name)));
            form.Model.Name = "Drip under the pump room pin";
            // The pin skips the symptom step before the form: the case's device (the drawing set's root) gets its symptom on the form.
            var picking = form.ShowSymptomsForDeviceCommand.Execute(Assert.Single(form.Model.VisibleDevices).Id).ToTask();
            var symptoms = await StartedProgram.UntilAsync(() => StartedProgram.Presenter.ViewModelStore.OfType<SymptomPickerListViewModel>().FirstOrDefault(f => !before.Contains(f) && f.Items.Items.Any()));
            await symptoms.SelectItemCommand.Execute(symptoms.Items.Items.First(i => i.Name == "Noise")).ToTask();
            await symptoms.ConfirmSelectionCommand.Execute().ToTask();
            await picking;
            Assert.True(await form.SaveFormCommand.Execute().ToTask(), string.Join(" | ", StartedProgram.Presenter.ViewModelStore.Except(before).OfType<MessageViewModel>().Select(m => m.MessageText)));

            var pin = await App.Services.GetRequiredService<IDataActionExecutor>().Run((dc, ct) => dc.Set<LordaLin.Imms.Data.Entities.SR>()
                .Where(c => c.Name == "Drip under the pump room pin").Select(c => new { c.DrawingPin.X, c.DrawingPin.Y, c.DrawingPin.Drawing.SyncId }).SingleAsync(ct));
            Assert.Equal((350f, 250f, (long?)24020), (pin.X, pin.Y, pin.SyncId));
            var state = await StartedProgram.ServerStateAsync();
            var sent = await StartedProgram.UntilAsync(() => state.Query("SR", null, null).Data.OfType<Client.SR_DTO>().FirstOrDefault(c => c.Name == "Drip under the pump room pin"));
            Assert.NotNull(sent?.DrawingPin);
            Assert.Equal((350f, 250f, (long?)24020), (sent.DrawingPin.X, sent.DrawingPin.Y, sent.DrawingPin.Drawing?.Id ?? sent.DrawingPin.DrawingId));
            // The viewer shows the case's pin where it was placed.
            // (the new case's own pin, which the viewer adds once the case form has closed; the drawing holds another case's pin)
            var caseId = await App.Services.GetRequiredService<IDataActionExecutor>().Run((dc, ct) => dc.Set<LordaLin.Imms.Data.Entities.SR>()
                .Where(c => c.Name == "Drip under the pump room pin").Select(c => c.Id).SingleAsync(ct));
            Assert.NotNull(await StartedProgram.UntilAsync(() => viewer.SceneObjects.Items.OfType<LordaLin.Imms.Renderers.RenderObjects.PinObject>().FirstOrDefault(p => p.EntityId == caseId)));
            foreach (var shown in StartedProgram.Presenter.ViewModelStore.Where(v => !before.Contains(v)).Reverse().ToList())
            {
                await App.Services.GetRequiredService<IViewModelNavigator>().Close(shown);
            }
        }
        finally
        {
            await StartedProgram.LoggedInAsync();
        }
    }

    /// <summary>
    /// DR4: in a single sign-on session (ssotech, whose session may use the server's public API), Pipe rack (in Valve house)
    /// dropped on Pump house in the drawing selector's edit mode is moved there, locally and on the server.
    /// </summary>
    [Fact]
    public async Task ADrawingDroppedOnAnotherLocation_InASingleSignOnSession_MovesThere()
    {
        await StartedProgram.Started;
        await Files.Value;
        var navigation = await StartedProgram.LoggedInAsync("ssotech", null, "SSO");
        try
        {
            var selector = await DrawingSelectorAsync(navigation);
            var set = await StartedProgram.UntilAsync(() => selector.DrawingSets.Items.FirstOrDefault(s => s.Name == "North plant drawings" && s.SetListItemModels.Count > 0));
            await selector.DrawingSetClickCommand.Execute(selector.DrawingSets.Items.ToList().IndexOf(set)).ToTask();
            Assert.True(await StartedProgram.UntilAsync(() => selector.CanEditLocation ? selector : null) != null);

            await selector.ToggleEditModeCommand.Execute().ToTask();
            var pumpHouse = await StartedProgram.UntilAsync(() => selector.Locations.Items.FirstOrDefault(l => l.FullName.StartsWith("Pump house")));
            var pipeRack = set.SetListItemModels.Items.First(d => d.Name == "Pipe rack");
            await selector.UpdateLocationDrawingCommand.Execute((selector.Locations.Items.ToList().IndexOf(pumpHouse), pipeRack.Id)).ToTask();

            var state = await StartedProgram.ServerStateAsync();
            Assert.NotNull(await StartedProgram.UntilAsync(() => state.Query("Drawing", null, null).Data.OfType<Drawing_DTO>().FirstOrDefault(d => d.Id == 24022 && d.Location?.Id == 24005)));
            Assert.Equal((long?)24005, await App.Services.GetRequiredService<IDataActionExecutor>().Run((dc, ct) => dc.Set<LordaLin.Imms.Data.Entities.Drawing>()
                .Where(d => d.SyncId == 24022).Select(d => d.Location.SyncId).SingleAsync(ct)));
        }
        finally
        {
            await StartedProgram.LoggedInAsync();
        }
    }

    /// <summary>
    /// DR5: Pump room's off-sheet references list the link that feeder F-1 provides from Pump P-1 (on Pump room) to
    /// North plant, placed on Pipe rack.
    /// </summary>
    [Fact]
    public async Task ADrawingsOffSheetReferences_ListItsDevicesLinkToAnotherDrawing()
    {
        var navigation = await SessionWithDrawingFilesAsync();
        var viewer = await PumpRoomAsync(navigation);
        Assert.True(await StartedProgram.UntilAsync(() => viewer.IsOffSheetReferencesVisible ? viewer : null) != null);

        await viewer.ShowOffSheetReferencesCommand.Execute().ToTask();

        var references = await StartedProgram.UntilAsync(() => StartedProgram.Presenter.ViewModelStore.OfType<OffSheetDrawingReferencesViewModel>().FirstOrDefault(r => r.Model?.HasReferences == true));
        var row = Assert.Single(Assert.Single(references.Model.OutputDrawingGroups).Rows);
        Assert.Equal(("Pipe rack", "Pump P-1", "North plant"), (row.DrawingName, row.CurrentDeviceName, row.ReferencedDeviceName));
        Assert.Contains("F-1", row.FeederDisplayText);
        await App.Services.GetRequiredService<IViewModelNavigator>().Close(references);
        await AllSystemsAsync(navigation);
    }

    /// <summary>
    /// DR6: Level 1, a drawing kept on SharePoint (its remote file URL a share link), is downloaded through Microsoft Graph
    /// (the stand-in's) into the local store by the next synchronization, once the user has signed in to Microsoft (the
    /// session's token cache holds the access token for the connector's provider); the selector then lists it and opens it.
    /// </summary>
    [Fact]
    public async Task ARemoteDrawing_IsDownloadedFromSharePoint_AndOpensFromTheSelector()
    {
        var navigation = await SessionWithDrawingFilesAsync();
        var remote = (await StartedProgram.Server).Services.GetRequiredService<RemoteDrawingStore>().Drawings[0];
        var configuration = (await App.Services.GetRequiredService<IRemoteDrawingConnectorRegistry>().GetConnectorAsync(new Uri(remote.ShareLink))).Configuration;
        await App.Services.GetRequiredService<IRemoteDrawingTokenCache>().GetOrCreateAsync(
            new RemoteDrawingTokenCacheKey(configuration.ProviderName, configuration.Authority, configuration.ClientId, configuration.Scope),
            _ => Task.FromResult(new RemoteDrawingToken("graph-access-token")));

        Assert.True((await App.Services.GetRequiredService<IDataSynchronizationProvider>().SynchronizeDataAsync()).Succeeded);

        var drawings = App.Services.GetRequiredService<IDrawingManager>();
        Assert.NotNull(await StartedProgram.UntilAsync(() => drawings.Exists(24760) ? drawings : null));
        var document = await drawings.LoadDocument(24760, false);
        Assert.Equal((remote.Name, remote.Content), (document.Metadata.Document, document.Metadata.View));
        var selector = await DrawingSelectorAsync(navigation);
        var set = await StartedProgram.UntilAsync(() => selector.DrawingSets.Items.FirstOrDefault(s => s.Name == "North plant drawings" && s.SetListItemModels.Items.Any(d => d.Name == "Level 1")));
        Assert.NotNull(set);
        var level1 = set.SetListItemModels.Items.First(d => d.Name == "Level 1");
        await selector.DrawingSetDrawingClickCommand.Execute((set, set.SetListItemModels.Items.ToList().IndexOf(level1))).ToTask();
        Assert.NotNull(await StartedProgram.UntilAsync(() => StartedProgram.Presenter.ViewModelStore.OfType<DrawingViewModel>().FirstOrDefault(d => d.DrawingId == level1.Id)));
        await AllSystemsAsync(navigation);
    }

    /// <summary>
    /// DR7 and DR8: the work package (Pump room overhaul, a task on Pump P-1) opened from the work-package list shows
    /// its relevant drawing, and its sweep opens that drawing with the sweep running.
    /// </summary>
    [Fact]
    public async Task AWorkPackagesDetails_ListItsDrawing_AndItsSweepOpensTheDrawing()
    {
        var navigation = await SessionWithDrawingFilesAsync();
        await navigation.DisplayWorkPackagesCommand.Execute().ToTask();
        var list = await StartedProgram.UntilAsync(() => StartedProgram.Presenter.ViewModelStore.OfType<WorkPackageListViewModel>().FirstOrDefault());
        var package = await StartedProgram.UntilAsync(() => list.WorkPackages.Items.FirstOrDefault(p => p.Description == "Pump room overhaul" || p.WorkPackageId == "WP-24060"));

        await list.ShowWorkPackageDetailsCommand.Execute(package.Id).ToTask();

        var details = await StartedProgram.UntilAsync(() => StartedProgram.Presenter.ViewModelStore.OfType<WorkPackageDetailsContainerViewModel>()
            .Select(c => c.WorkPackageDetailsRelevantDrawingsViewModel).FirstOrDefault(d => d.Model?.RelevantDrawings.Count > 0));
        Assert.NotNull(details);
        Assert.Equal("Pump room", Assert.Single(details.Model.RelevantDrawings).DrawingName);

        await details.StartSweepCommand.Execute().ToTask();

        var viewer = await StartedProgram.UntilAsync(() => StartedProgram.Presenter.ViewModelStore.OfType<DrawingViewModel>().FirstOrDefault(d => d.IsSweepActive));
        Assert.NotNull(viewer);
    }
}
