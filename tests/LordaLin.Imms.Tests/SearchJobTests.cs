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
        Assert.True(await App.Services.GetRequiredService<IDataActionExecutor>().Run((dc, ct) => dc.Set<Asset>().AnyAsync(ct)));
        var main = StartedProgram.Presenter.Shown.OfType<MainViewModel>().Last();
        var before = StartedProgram.Presenter.ViewModelStore.ToList();
        try
        {
            // The search box's expand button, then "Search all" where the screen offers "Search this list".
            await main.ActivateSearchCommand.Execute(false).ToTask();
            if (!main.IsGlobalSearch)
            {
                main.SetGlobalSearch(string.Empty);
            }

            foreach (var (query, found) in new[]
            {
                ("SR-24700", typeof(CaseSearchListModel)), ("Valve V-23", typeof(DeviceSearchListModel)),
                ("Cartridge C-25", typeof(AssetSearchListModel)), ("Pipe rack", typeof(DrawingSearchListModel)),
            })
            {
                var shown = StartedProgram.Presenter.Shown.Count();
                await main.OnSearchQuerySubmitAsync(query);
                var results = await StartedProgram.UntilAsync(() => StartedProgram.Presenter.Shown.Skip(shown).OfType<SearchResultsViewModel>()
                    .FirstOrDefault(r => r.SearchModels.Items.Any(found.IsInstanceOfType)), 10);
                Assert.True(results != null, query + ": " + string.Join(" | ", StartedProgram.Presenter.Shown.Skip(shown).OfType<MessageViewModel>().Select(m => m.MessageText)));
            }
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
}
