using System.Reactive.Threading.Tasks;
using LordaLin.Imms.Data;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Task = System.Threading.Tasks.Task;

namespace LordaLin.Imms.Tests;

/// <summary>
/// Texts of AppResources that the user reads, as the program composes them: a form's validation message and
/// the navigation pane's last-sync line.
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
}
