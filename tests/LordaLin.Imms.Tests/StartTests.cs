using LordaLin.Imms.ViewModels;
using Xunit;

namespace LordaLin.Imms.Tests;

/// <summary>The program's start, as <see cref="StartedProgram"/> runs it once for the test run.</summary>
[Collection("Program")]
public class StartTests
{
    [Fact]
    public async Task Start_ShowsTheMainViewModel_ThenLoginWithNoStoredSession_AndRefusesASecondConfigure()
    {
        await StartedProgram.Started;

        var presenter = StartedProgram.Presenter;
        Assert.IsType<MainViewModel>(presenter.Shown.First());
        // MainViewModel asks for the login screen once its view is created and no profile holds a session.
        Assert.IsType<LoginViewModel>(await presenter.NextShownAsync(1));

        // Configure runs once a process: a second call would replace the provider the singletons hold.
        Assert.Throws<InvalidOperationException>(() => App.Configure(StartedProgram.ConfigurePlatform));
    }
}
