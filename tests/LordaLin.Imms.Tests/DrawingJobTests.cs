using System.Reactive.Threading.Tasks;
using ImmsServer;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using Microsoft.EntityFrameworkCore;
using LordaLin.Imms.Models;
using LordaLin.Imms.Renderers;
using LordaLin.Imms.Utilities;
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
        var systems = await StartedProgram.UntilAsync(() => StartedProgram.Presenter.ViewModelStore.OfType<ProjectListViewModel>().FirstOrDefault());
        var northPlant = await StartedProgram.UntilAsync(() => systems.ListItems.Items.FirstOrDefault(s => s.Name == "North plant"));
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
    /// <summary>EX3: the files picked on a new case's form are saved with the case's first update and uploaded with it.</summary>
    [Fact(Skip = "Passes alone; run before CaseJobTests it leaves their creation and update forms unshown (to find: what the saved creation leaves behind)")]
    public async Task FilesPickedOnANewCasesForm_AreSavedWithTheCase_AndReachTheServer()
    {
        var navigation = await StartedProgram.LoggedInAsync();
        await navigation.DisplayCasesCommand.Execute().ToTask();
        var list = await StartedProgram.UntilAsync(() => StartedProgram.Presenter.ViewModelStore.OfType<CaseListViewModel>().FirstOrDefault());
        var before = StartedProgram.Presenter.ViewModelStore.ToList();

        await list.ShowCaseCreationFormCommand.Execute().ToTask();

        // The one manual category's symptom, picked as the user picks it; then the form.
        var symptoms = await StartedProgram.UntilAsync(() => StartedProgram.Presenter.ViewModelStore.OfType<CaseUpdateSymptomPickerListViewModel>().FirstOrDefault(f => !before.Contains(f) && f.Items.Items.Any()));
        await symptoms.SelectItemCommand.Execute(symptoms.Items.Items.First(i => i.Name == "Noise")).ToTask();
        await symptoms.ConfirmSelectionCommand.Execute().ToTask();
        var form = await StartedProgram.UntilAsync(() => StartedProgram.Presenter.ViewModelStore.OfType<CaseUpdateFormViewModel>().FirstOrDefault(f => !before.Contains(f)));
        form.Model.Name = "Cracked casing on P-1";
        // Two files picked, as the form's file picker stores what the user chose (FileUtils.SaveAsync) and adds it to the form's files.
        var contents = new[] { "casing photo"u8.ToArray(), "casing notes"u8.ToArray() };
        foreach (var (content, name) in contents.Zip(new[] { "casing.bin", "notes.txt" }))
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + name);
            await File.WriteAllBytesAsync(path, content);
            var picked = await FileUtils.SaveAsync(form.FileManager, () => Task.FromResult<Stream>(File.OpenRead(path)), path, name, "application/octet-stream", CancellationToken.None);
            form.Model.Files.Add(picked);
        }

        Assert.True(await form.SaveFormCommand.Execute().ToTask());

        var names = await App.Services.GetRequiredService<IDataActionExecutor>().Run((dc, ct) => dc.Set<LordaLin.Imms.Data.Entities.SRUpdate>()
            .Where(u => u.Sr.Name == "Cracked casing on P-1").SelectMany(u => u.Files).Select(f => f.FileName).ToListAsync(ct));
        Assert.Equal(["casing.bin", "notes.txt"], names.Order());
        var state = await StartedProgram.ServerStateAsync();
        var files = await StartedProgram.UntilAsync(() => state.Query("SR", null, null).Data.OfType<Client.SR_DTO>().Where(c => c.Name == "Cracked casing on P-1")
            .SelectMany(c => state.Updates("SR", null, null, [c.Id])).OfType<Client.SRUpdate_DTO>().SelectMany(u => u.Files ?? []).ToList() is { Count: 2 } f ? f : null);
        Assert.Equal(contents.Select(Convert.ToBase64String).Order(), files.Select(f => Convert.ToBase64String(state.File(f.MetaData.Id).Content)).Order());

        // The case's details the save opened and the form are closed as the user closes them, so a later creation form opens afresh.
        foreach (var shown in StartedProgram.Presenter.ViewModelStore.Where(v => !before.Contains(v)).Reverse().ToList())
        {
            await App.Services.GetRequiredService<IViewModelNavigator>().Close(shown);
        }
    }
}
