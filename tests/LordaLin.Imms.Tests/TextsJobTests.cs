using System.Reactive.Threading.Tasks;
using LordaLin.Imms.Data;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Task = System.Threading.Tasks.Task;

namespace LordaLin.Imms.Tests;

/// <summary>
/// Texts of AppResources that the user reads, as the program composes them: a form's validation message,
/// the navigation pane's last-sync line, a count of one, the default system, a recent screen's name.
/// </summary>
[Collection("Program")]
public class TextsJobTests
{
    [Fact]
    public async Task FeedbackSentWithoutAComment_TheMessageNamesTheField()
    {
        var navigation = await StartedProgram.LoggedInAsync();
        await navigation.ShowSynchronizationMenuCommand.Execute().ToTask();
        var menu = await StartedProgram.UntilAsync(() => StartedProgram.Presenter.ViewModelStore.OfType<SynchronizationMenuViewModel>()
            .FirstOrDefault(m => m.DisplayFeedbackButton));
        await menu.ShowFeedbackCommand.Execute().ToTask();
        var feedback = await StartedProgram.UntilAsync(() => StartedProgram.Presenter.ViewModelStore.OfType<FeedbackViewModel>()
            .FirstOrDefault(f => f.Model != null));

        await feedback.SaveCommand.Execute().ToTask();

        Assert.Equal(["Comments - value is not set"], feedback.Model.ErrorMessages);
        Assert.Equal("Comments - value is not set", feedback.Model.CommentsError);

        // The user closes the form and confirms discarding the draft the save kept.
        var shown = StartedProgram.Presenter.Shown.Count();
        var closing = feedback.CloseCommand.Execute().ToTask();
        var confirmation = await StartedProgram.UntilAsync(() => StartedProgram.Presenter.Shown.Skip(shown).OfType<MessageViewModel>().FirstOrDefault());
        await confirmation.ConfirmCommand.Execute().ToTask();
        await closing;
    }

    [Fact]
    public async Task ALastSyncFiveMinutesAgo_ReadsAsASentenceInTheNavigationPane()
    {
        var navigation = await StartedProgram.LoggedInAsync();
        var executor = App.Services.GetRequiredService<IDataActionExecutor>();
        var settings = App.Services.GetRequiredService<ILocalSettingManager>();
        var lastSync = await executor.Run(settings.GetLastSync);
        await executor.Run((dc, ct) => settings.SaveLastSync(dc, DateTime.Now.AddMinutes(-5).AddSeconds(-20), ct));
        var expanded = navigation.MenuExpanded;
        try
        {
            // Expanding the menu refreshes the line at once (then every minute).
            await navigation.ToggleWidthCommand.Execute().ToTask();
            if (!navigation.MenuExpanded)
            {
                await navigation.ToggleWidthCommand.Execute().ToTask();
            }

            var text = await StartedProgram.UntilAsync(() => navigation.LastSynchronizedText is { } t && t.Contains("5") ? t : null, 10);
            Assert.Matches("^Last sync: +5 minutes ago$", text ?? navigation.LastSynchronizedText);
        }
        finally
        {
            if (navigation.MenuExpanded != expanded)
            {
                await navigation.ToggleWidthCommand.Execute().ToTask();
            }

            await executor.Run((dc, ct) => settings.SaveLastSync(dc, lastSync ?? DateTime.Now, ct));
        }
    }

    /// <summary>Valve V-24's one closed breakdown (SR-37502) is counted in its details' issues as one closed case.</summary>
    [Fact]
    public async Task ADevicesOneClosedIssue_IsCountedAsOneClosedCase()
    {
        var container = await DeviceJobTests.DeviceDetailsAsync(24610);

        var model = await StartedProgram.UntilAsync(() => container.DeviceCaseListViewModel.Model is { ProblemCases.ClosedCasesCount: > 0 } m ? m : null);

        Assert.Equal(("Issues (0 Open, 1 Closed)", "1 Closed Case"), (model?.ProblemCases.SectionHeader, model?.ProblemCases.ClosedCasesText));
        await DeviceJobTests.CloseAsync(container);
    }

    /// <summary>All systems picked in the system picker: its entry and the navigation's system read "All Systems".</summary>
    [Fact]
    public async Task TheDefaultSystem_ReadsAllSystems()
    {
        var navigation = await StartedProgram.LoggedInAsync();
        var main = StartedProgram.Presenter.Shown.OfType<MainViewModel>().Last();
        await main.DisplayProjectHierarchyCommand.Execute().ToTask();
        var systems = await StartedProgram.UntilAsync(() => StartedProgram.Presenter.ViewModelStore.OfType<ProjectListViewModel>().LastOrDefault(p => p.ListItems.Count > 1));
        var all = systems.ListItems.Items.First(p => p.Id == 0);

        await systems.ProjectClickCommand.Execute(all).ToTask();

        Assert.Equal("All Systems", all.Name);
        Assert.Equal("All Systems", (await StartedProgram.UntilAsync(() => navigation.DeviceContainer.SystemId is null or 0 ? navigation : null)).DeviceContainer.Name);
    }

    /// <summary>The case list opened for the system North plant is kept among the recent screens as "Cases in North plant".</summary>
    [Fact]
    public async Task TheCaseListOfASystem_IsNamedCasesInThatSystem()
    {
        var navigation = await StartedProgram.LoggedInAsync();
        var main = StartedProgram.Presenter.Shown.OfType<MainViewModel>().Last();
        await main.DisplayProjectHierarchyCommand.Execute().ToTask();
        var systems = await StartedProgram.UntilAsync(() => StartedProgram.Presenter.ViewModelStore.OfType<ProjectListViewModel>().LastOrDefault(p => p.ListItems.Items.Any(s => s.Name == "North plant")));
        await systems.ProjectClickCommand.Execute(systems.ListItems.Items.First(s => s.Name == "North plant")).ToTask();
        await StartedProgram.UntilAsync(() => navigation.DeviceContainer.SystemSyncId == 210 ? navigation : null);

        await navigation.DisplayCasesCommand.Execute().ToTask();

        var recent = App.Services.GetRequiredService<IRecentScreenManager>();
        Assert.Equal("Cases in North plant", await StartedProgram.UntilAsync(() => recent.GetScreensOfType<CaseListViewModel.Parameter>()
            .Select(p => p.Name).FirstOrDefault(n => n?.Contains("North plant") == true)));
        await DrawingJobTests.AllSystemsAsync(navigation);
    }
}
