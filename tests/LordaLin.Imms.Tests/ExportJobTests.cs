using System.Reactive.Threading.Tasks;
using LordaLin.Imms.Data;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Views;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using ReactiveUI;
using Task = System.Threading.Tasks.Task;

namespace LordaLin.Imms.Tests;

/// <summary>
/// Exports and attachments as the user reaches them after logging in: the case list's CSV, a drawing's side list as
/// a PDF, and the files of a new case's form.
/// </summary>
[Collection("Program")]
public class ExportJobTests
{
    private static IEnumerable<IViewModel> Store => StartedProgram.Presenter.ViewModelStore;

    /// <summary>
    /// EX1: the case list's export (the navigation bar's export button), as CSV with the custom fields, shares a file that
    /// holds the list's cases, SR-24700 with its device, place address, assignee and custom field value.
    /// </summary>
    [Fact]
    public async Task TheCaseListsCsvExport_SharesAFileHoldingTheCases()
    {
        var navigation = await StartedProgram.LoggedInAsync();
        await navigation.DisplayCasesCommand.Execute().ToTask();
        var list = await StartedProgram.UntilAsync(() => Store.OfType<CaseListViewModel>().FirstOrDefault(l => l.Cases.Items.Any(c => c.Name == "Worn bearing on P-1")));
        var main = StartedProgram.Presenter.Shown.OfType<MainViewModel>().Last();
        var asked = StartedProgram.Asked.Requests.Count;
        var before = Store.ToList();

        // The export button runs MainViewModel.ExportAsync (left running, as the view does): the settings screen, CSV as offered.
        _ = main.ExportAsync();
        var settings = await StartedProgram.UntilAsync(() => Store.OfType<ExportSettingsContainerViewModel>().FirstOrDefault(v => !before.Contains(v)));
        // Its view shows the CSV settings in its one tab, and that tab's view activates them.
        ((IActivatableViewModel)settings.CsvSettingsViewModel).Activator.Activate();
        // The custom fields included, as the configuration's IncludeCustomFields offers (the WPF view shows no switch).
        settings.CsvSettingsViewModel.CsvExportConfig.IncludeCustomFields = true;
        await settings.ExportCommand.Execute().ToTask();

        var shared = await StartedProgram.UntilAsync(() => StartedProgram.Asked.Requests.Skip(asked).Select(r => r.Args.FirstOrDefault()).OfType<ShareFileRequest>().FirstOrDefault());
        Assert.True(shared != null, string.Join(", ", Store.OfType<MessageViewModel>().Select(m => m.MessageText)));
        // A row for each case the list shows: its number, then its category, state and summary among the columns.
        var rows = await File.ReadAllLinesAsync(shared.File.FullPath);
        Assert.All(list.Cases.Items, c => Assert.Contains(rows, r => r.StartsWith(c.NumberString + ",") && r.Contains($",{c.StateName},") && r.Contains(c.Name)));
        // SR-24700's device, location, its address and its assignee (tech has no full name) in their columns, its custom field
        // in a column of its own.
        Assert.Contains(rows, r => r.StartsWith("Item Number,") && r.EndsWith(",Inspection note"));
        var row = Assert.Single(rows, r => r.StartsWith("SR-24700,"));
        Assert.Matches(",Gauge G-24,Plant office,12 Mill Road,.*,Frieda Field,.*,Check flange bolts$", row);

        // The export window closed with the export, and its settings with it.
        await App.Services.GetRequiredService<IViewModelNavigator>().Close(settings);
    }

    /// <summary>
    /// EX5: the case list's export settings closed by their window, with neither Export nor Close, end the export: its
    /// window closes with them.
    /// </summary>
    [Fact]
    public async Task TheExportSettings_ClosedByTheirWindow_EndTheExport()
    {
        var navigation = await StartedProgram.LoggedInAsync();
        await navigation.DisplayCasesCommand.Execute().ToTask();
        await StartedProgram.UntilAsync(() => Store.OfType<CaseListViewModel>().FirstOrDefault(l => l.Cases.Items.Any()));
        var main = StartedProgram.Presenter.Shown.OfType<MainViewModel>().Last();
        var before = Store.ToList();

        _ = main.ExportAsync();
        var settings = await StartedProgram.UntilAsync(() => Store.OfType<ExportSettingsContainerViewModel>().FirstOrDefault(v => !before.Contains(v)));
        var export = Store.OfType<ExportViewModel>().Single(v => !before.Contains(v));
        await App.Services.GetRequiredService<IViewModelNavigator>().Close(settings);

        Assert.NotNull(await StartedProgram.UntilAsync(() => Store.Contains(export) ? null : export));
    }

    /// <summary>
    /// EX2: with Pump room open, its side list exported as a PDF (the export button, PDF settings) shows the PDF, and the
    /// viewer's share (which offers the save) hands over a one-page PDF with the drawing and the list's rows.
    /// </summary>
    [Fact]
    public async Task ADrawingsSideList_ExportsAOnePagePdfWithTheDrawing_SharedAndSaved()
    {
        var navigation = await DrawingJobTests.SessionWithDrawingFilesAsync();
        var before = Store.ToList();
        var selector = await DrawingJobTests.DrawingSelectorAsync(navigation);
        var set = await StartedProgram.UntilAsync(() => selector.DrawingSets.Items.FirstOrDefault(s => s.Name == "North plant drawings" && s.SetListItemModels.Count > 0));
        await selector.DrawingSetDrawingClickCommand.Execute((set, set.SetListItemModels.Items.Select(d => d.Name).ToList().IndexOf("Pump room"))).ToTask();
        var viewer = await StartedProgram.UntilAsync(() => Store.OfType<DrawingViewModel>().FirstOrDefault(d => !before.Contains(d) && d.Drawing != null && d.SceneObjects.Count > 0));
        var side = await StartedProgram.UntilAsync(() => Store.OfType<DrawingItemsTabContainerViewModel>().FirstOrDefault(s => !before.Contains(s)));
        Assert.True(side != null, string.Join(", ", Store.Except(before).Select(v => v.GetType().Name)));
        // The side list opens on its cases tab (pins may be placed); its devices tab picked, as its tab strip does, once loaded.
        Assert.NotNull(await StartedProgram.UntilAsync(() => side.SystemElementsTabEnabled && side.DrawingDeviceListViewModel.SelectedSegment != null ? side : null));
        side.UpdateCurrentTabPosition(0);
        var main = StartedProgram.Presenter.Shown.OfType<MainViewModel>().Last();
        var asked = StartedProgram.Asked.Requests.Count;

        _ = main.ExportAsync();
        var settings = await StartedProgram.UntilAsync(() => Store.OfType<ExportSettingsContainerViewModel>().FirstOrDefault(v => !before.Contains(v)));
        Assert.True(settings.ShowPdfExport);
        // The PDF tab, picked (its view activates the PDF settings): the items list, in the sidebar beside the drawing.
        settings.CurrentExportType = ExportSettingsContainerViewModel.ExportType.Pdf;
        ((IActivatableViewModel)settings.PdfSettingsViewModel).Activator.Activate();
        var pdfSettings = (LordaLin.Imms.Models.PdfExportDeviceListConfiguration)settings.PdfSettingsViewModel.ExportConfig;
        if (!pdfSettings.GenerateItemsList)
        {
            await settings.PdfSettingsViewModel.ToggleItemsListCommand.Execute().ToTask();
        }

        if (!pdfSettings.UseSidebar)
        {
            await settings.PdfSettingsViewModel.ToggleUseSidebarCommand.Execute().ToTask();
        }

        await settings.ExportCommand.Execute().ToTask();

        var pdf = await StartedProgram.UntilAsync(() => Store.OfType<PdfDisplayViewModel>().FirstOrDefault(p => p.FilePath != null));
        Assert.True(pdf != null, string.Join(", ", Store.OfType<MessageViewModel>().Select(m => m.MessageText)));
        await pdf.ShareCommand.Execute().ToTask();
        var shared = await StartedProgram.UntilAsync(() => StartedProgram.Asked.Requests.Skip(asked).Select(r => r.Args.FirstOrDefault()).OfType<ShareFileRequest>().FirstOrDefault());
        using (var document = UglyToad.PdfPig.PdfDocument.Open(shared.File.FullPath))
        {
            var page = Assert.Single(document.GetPages());
            // The drawing (its 400 × 300 sheet, the snapshot keeps its proportions) and the items list's row beside it.
            Assert.Contains(page.GetImages(), i => i.WidthInSamples * 3 == i.HeightInSamples * 4);
            Assert.Contains("Pump P-1", page.Text);
        }

        // The PDF viewer and the export window (its settings) closed as the user closes them.
        await App.Services.GetRequiredService<IViewModelNavigator>().Close(pdf);
        await App.Services.GetRequiredService<IViewModelNavigator>().Close(settings);
        await DrawingJobTests.AllSystemsAsync(navigation);
    }

    /// <summary>
    /// EX4: the device list's CSV settings keep the custom-fields choice: the export settings closed (which saves them) and
    /// opened again for a device list show it as the user left it.
    /// </summary>
    [Fact]
    public async Task TheDeviceListsCsvSettings_KeepTheCustomFieldsChoice()
    {
        await StartedProgram.LoggedInAsync();
        var navigator = App.Services.GetRequiredService<IViewModelNavigator>();
        // The export's settings for the device list, as ExportViewModel opens them; the CSV tab's view activates its settings.
        async Task<ExportSettingsContainerViewModel> SettingsAsync()
        {
            var settings = await navigator.Navigate<ExportSettingsContainerViewModel, ExportSettingsContainerViewModel.Parameter>(
                new() { ExportListType = ExportListType.DeviceList }, ViewPresenterOptionsProvider.GetOptions(duplicateViewModelPolicy: DuplicateViewModelPolicy.Allow));
            ((IActivatableViewModel)settings.CsvSettingsViewModel).Activator.Activate();
            return settings;
        }

        var first = await SettingsAsync();
        var include = !first.CsvSettingsViewModel.CsvExportConfig.IncludeCustomFields;
        first.CsvSettingsViewModel.CsvExportConfig.IncludeCustomFields = include;
        await navigator.Close(first);

        var second = await SettingsAsync();
        Assert.Equal(include, second.CsvSettingsViewModel.CsvExportConfig.IncludeCustomFields);
        second.CsvSettingsViewModel.CsvExportConfig.IncludeCustomFields = !include;
        await navigator.Close(second);
    }

    /// <summary>EX3: the files picked on a new case's form are saved with the case's first update and uploaded with it.</summary>
    [Fact]
    public async Task FilesPickedOnANewCasesForm_AreSavedWithTheCase_AndReachTheServer()
    {
        var navigation = await StartedProgram.LoggedInAsync();
        await navigation.DisplayCasesCommand.Execute().ToTask();
        var list = await StartedProgram.UntilAsync(() => StartedProgram.Presenter.ViewModelStore.OfType<CaseListViewModel>().FirstOrDefault());
        var before = StartedProgram.Presenter.ViewModelStore.ToList();

        await list.ShowCaseCreationFormCommand.Execute().ToTask();

        // A case the user created in the category lately is offered first (another test's, or this one's on a rerun):
        // "create a new case" goes on to the symptoms.
        var step = await StartedProgram.UntilAsync(() => StartedProgram.Presenter.ViewModelStore.FirstOrDefault(v => !before.Contains(v) && v is CaseUpdateRecentCasesViewModel or CaseUpdateSymptomPickerListViewModel));
        if (step is CaseUpdateRecentCasesViewModel recent)
        {
            await recent.CreateCaseCommand.Execute().ToTask();
        }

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

        // A signature given on the form's signature field, kept as the field keeps what the signature screen drew.
        var signatureField = await StartedProgram.UntilAsync(() => form.Model.CustomFieldsModel?.GroupTypeMap.SelectMany(g => g.Value)
            .FirstOrDefault(f => f.TypeAttributeModel.Attribute.Datatype == Client.EavDatatype.Signature));
        var drawn = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".png");
        await File.WriteAllBytesAsync(drawn, "reporter signature"u8.ToArray());
        var signature = await FileUtils.SaveAsync(form.FileManager, () => Task.FromResult<Stream>(File.OpenRead(drawn)), drawn, "Ann Reporter.png", "image/png", CancellationToken.None);
        signatureField.Values.Add(signature.ToCustomFieldValue(signatureField));

        Assert.True(await form.SaveFormCommand.Execute().ToTask());

        var names = await App.Services.GetRequiredService<IDataActionExecutor>().Run((dc, ct) => dc.Set<LordaLin.Imms.Data.Entities.SRUpdate>()
            .Where(u => u.Sr.Name == "Cracked casing on P-1").SelectMany(u => u.Files).Select(f => f.FileName).ToListAsync(ct));
        Assert.Equal(["casing.bin", "notes.txt"], names.Order());
        var state = await StartedProgram.ServerStateAsync();
        var files = await StartedProgram.UntilAsync(() => state.Query("SR", null, null).Data.OfType<Client.SR_DTO>().Where(c => c.Name == "Cracked casing on P-1")
            .SelectMany(c => state.Updates("SR", null, null, [c.Id])).OfType<Client.SRUpdate_DTO>().SelectMany(u => u.Files ?? []).ToList() is { Count: 2 } f ? f : null);
        Assert.Equal(contents.Select(Convert.ToBase64String).Order(), files.Select(f => Convert.ToBase64String(state.File(f.MetaData.Id).Content)).Order());
        var signed = state.Query("SR", null, null).Data.OfType<Client.SR_DTO>().Single(c => c.Name == "Cracked casing on P-1").CustomFieldValues?.OfType<Client.EavFile_DTO>().SingleOrDefault();
        Assert.Equal("reporter signature", System.Text.Encoding.UTF8.GetString(state.File(Assert.IsType<Client.SRAttributeFile_DTO>(signed).Value.Id).Content));
        // The next synchronize brings the case back with its files (their import matches them by their Uuid).
        Assert.True((await App.Services.GetRequiredService<IDataSynchronizationProvider>().SynchronizeDataAsync()).Succeeded);

        // The case's details the save opened and the form are closed as the user closes them, so a later creation form opens afresh.
        foreach (var shown in StartedProgram.Presenter.ViewModelStore.Where(v => !before.Contains(v)).Reverse().ToList())
        {
            await App.Services.GetRequiredService<IViewModelNavigator>().Close(shown);
        }
    }
}
