/*
 * Drives the navigation screen's global search in the shared started program: switch the search
 * box to global, submit a query, then wait for a results view shown after the submit. The second
 * test creates its cases through CreateCaseAsync, which runs the case creation steps in order, and
 * checks that a synchronize refreshes results already on screen. Every view model opened during a
 * test is closed in its finally block, so the store matches what the next test in the collection
 * expects.
 */
using System.Reactive.Threading.Tasks;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models.Search;
using LordaLin.Imms.ViewModels;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Task = System.Threading.Tasks.Task;

namespace LordaLin.Imms.Tests;

/// <summary>The global search of the navigation screen, as the user types a query and presses Enter after logging in.</summary>
[Collection("Program")]
public class SearchJobTests
{
    /// <summary>SR1, SR3: with assets stored, the global search finds a case by its number, and a device, an asset and a drawing by name.</summary>
    [Fact]
    public async Task GlobalSearch_WithAssetsStored_FindsACaseADeviceAnAssetAndADrawing()
    {
        await StartedProgram.LoggedInAsync();
        // A precondition: the asset query below can only succeed if the database holds at least
        // one Asset.
        Assert.True(await App.Services.GetRequiredService<IDataActionExecutor>().Run((dc, ct) => dc.Set<Asset>().AnyAsync(ct)));
        var main = StartedProgram.Presenter.Shown.OfType<MainViewModel>().Last();
        var before = StartedProgram.Presenter.ViewModelStore.ToList();
        try
        {
            // The search box's expand button, then "Search all" where the screen offers "Search this list".
            await main.ActivateSearchCommand.Execute(false).ToTask();
            // Activation may open the list-scoped search; SetGlobalSearch with an empty text
            // switches it to global.
            if (!main.IsGlobalSearch)
            {
                main.SetGlobalSearch(string.Empty);
            }

            // Each query is paired with the result model type that proves it was found.
            foreach (var (query, found) in new[]
            {
                ("SR-24700", typeof(CaseSearchListModel)), ("Valve V-23", typeof(DeviceSearchListModel)),
                ("Cartridge C-25", typeof(AssetSearchListModel)), ("Pipe rack", typeof(DrawingSearchListModel)),
            })
            {
                // Counting the shown views first means only results shown after this submit are
                // checked, not those from an earlier query.
                var shown = StartedProgram.Presenter.Shown.Count();
                await main.OnSearchQuerySubmitAsync(query);
                var results = await StartedProgram.UntilAsync(() => StartedProgram.Presenter.Shown.Skip(shown).OfType<SearchResultsViewModel>()
                    .FirstOrDefault(r => r.SearchModels.Items.Any(found.IsInstanceOfType)), 10);
                // On failure, the message lists the texts of any message views shown after the
                // submit.
                Assert.True(results != null, query + ": " + string.Join(" | ", StartedProgram.Presenter.Shown.Skip(shown).OfType<MessageViewModel>().Select(m => m.MessageText)));
            }
        }
        finally
        {
            // Closing everything opened since the test began keeps later tests from finding this
            // test's screens in the store.
            await main.DeactivateSearchCommand.Execute().ToTask();
            foreach (var opened in StartedProgram.Presenter.ViewModelStore.Except(before).ToList())
            {
                await App.Services.GetRequiredService<IViewModelNavigator>().Close(opened);
            }
        }
    }

    /// <summary>
    /// Search results left open while a second matching case is created: the synchronize that follows refreshes
    /// them, and the segments' titles count the new case.
    /// </summary>
    [Fact]
    public async Task GlobalSearch_RefreshedAfterASecondMatchingCase_CountsItInTheSegmentTitles()
    {
        var navigation = await StartedProgram.LoggedInAsync();
        var main = StartedProgram.Presenter.Shown.OfType<MainViewModel>().Last();
        var before = StartedProgram.Presenter.ViewModelStore.ToList();
        // "Drip" plus 8 hex characters of a new GUID, so no case from earlier runs matches and the
        // first count is 1.
        var word = "Drip" + Guid.NewGuid().ToString("N")[..8];
        try
        {
            await CreateCaseAsync(navigation, word + " under P-1");
            await main.ActivateSearchCommand.Execute(false).ToTask();
            if (!main.IsGlobalSearch)
            {
                main.SetGlobalSearch(string.Empty);
            }

            var shown = StartedProgram.Presenter.Shown.Count();
            await main.OnSearchQuerySubmitAsync(word);
            // Waits for a segment whose title counts exactly one match.
            var results = await StartedProgram.UntilAsync(() => StartedProgram.Presenter.Shown.Skip(shown).OfType<SearchResultsViewModel>()
                .FirstOrDefault(r => r.FilterSegments.Items.Any(s => s.Title.EndsWith("(1)"))), 10);
            Assert.NotNull(results);

            // The second case is made while the results view stays open, so it can only show up in
            // that view through a refresh.
            await CreateCaseAsync(navigation, word + " under P-2");
            await navigation.ShowSynchronizationMenuCommand.Execute().ToTask();
            var menu = await StartedProgram.UntilAsync(() => StartedProgram.Presenter.ViewModelStore.OfType<SynchronizationMenuViewModel>().FirstOrDefault());
            await menu.SynchronizeDataCommand.Execute().ToTask();

            // Checks the same results object, so it passes only if the synchronize refreshed it in
            // place rather than showing a new one; the longer limit of 60 leaves time for the
            // synchronize.
            var refreshed = await StartedProgram.UntilAsync(() => results.FilterSegments.Items.All(s => s.Title.EndsWith("(2)")) ? results : null, 60);
            Assert.True(refreshed != null, string.Join(" | ", results.FilterSegments.Items.Select(s => s.Title)));
        }
        finally
        {
            await main.DeactivateSearchCommand.Execute().ToTask();
            foreach (var opened in StartedProgram.Presenter.ViewModelStore.Except(before).ToList())
            {
                await App.Services.GetRequiredService<IViewModelNavigator>().Close(opened);
            }
        }
    }

    /// <summary>A case of that name, created from the case list in the problem category with the issue Noise.</summary>
    private static async Task CreateCaseAsync(NavigationViewModel navigation, string name)
    {
        await navigation.DisplayCasesCommand.Execute().ToTask();
        var list = await StartedProgram.UntilAsync(() => StartedProgram.Presenter.ViewModelStore.OfType<CaseListViewModel>().FirstOrDefault());
        var before = StartedProgram.Presenter.ViewModelStore.ToList();
        // Snapshotting the store before this command lets the waits below pick only the creation
        // steps it opens.
        await list.ShowCaseCreationFormCommand.Execute().ToTask();
        // A case the user created in the category lately is offered first: "create a new case".
        if (await StartedProgram.UntilAsync(() => StartedProgram.Presenter.ViewModelStore.FirstOrDefault(v => !before.Contains(v)
                && v is CaseUpdateRecentCasesViewModel or CaseUpdateSymptomPickerListViewModel)) is CaseUpdateRecentCasesViewModel recent)
        {
            await recent.CreateCaseCommand.Execute().ToTask();
        }

        var symptoms = await StartedProgram.UntilAsync(() => StartedProgram.Presenter.ViewModelStore.OfType<CaseUpdateSymptomPickerListViewModel>()
            .FirstOrDefault(v => !before.Contains(v) && v.Items.Items.Any(i => i.Name == "Noise")));
        await symptoms.SelectItemCommand.Execute(symptoms.Items.Items.First(i => i.Name == "Noise")).ToTask();
        await symptoms.ConfirmSelectionCommand.Execute().ToTask();
        var form = await StartedProgram.UntilAsync(() => StartedProgram.Presenter.ViewModelStore.OfType<CaseUpdateFormViewModel>().FirstOrDefault(v => !before.Contains(v)));
        form.Model.Name = name;
        // SaveFormCommand yields true when the save succeeds; the caller depends on the case
        // existing afterwards.
        Assert.True(await form.SaveFormCommand.Execute().ToTask());
    }
}
