using System.Collections.Concurrent;
using System.Reactive.Threading.Tasks;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using LordaLin.Imms.Data;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using ReactiveUI;
using Task = System.Threading.Tasks.Task;

namespace LordaLin.Imms.Tests;

/// <summary>
/// Texts of AppResources that the user reads, as the program composes them: a form's validation message,
/// the navigation pane's last-sync line, the download's contract step, a count of one, the default system, a recent
/// screen's name; and, over the whole resource file, the placeholders of each text its callers use and the texts named
/// as a message, title or format.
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

    [Fact]
    public async Task SynchronizeNow_TheContractStepNamesTheContract()
    {
        var navigation = await StartedProgram.LoggedInAsync();
        await navigation.ShowSynchronizationMenuCommand.Execute().ToTask();
        var menu = await StartedProgram.UntilAsync(() => StartedProgram.Presenter.ViewModelStore.OfType<SynchronizationMenuViewModel>().FirstOrDefault());
        var shown = StartedProgram.Presenter.Shown.Count();
        var steps = new ConcurrentQueue<string>();

        var synchronizing = menu.SynchronizeDataCommand.Execute().ToTask();
        var progress = await StartedProgram.UntilAsync(() => StartedProgram.Presenter.Shown.Skip(shown).OfType<ProgressViewModel>().FirstOrDefault());
        using (progress.WhenAnyValue(p => p.ProgressUpdate).Subscribe(update => steps.Enqueue(update?.StepLabel ?? string.Empty)))
        {
            await synchronizing;
        }

        Assert.Contains("Loading Contract Plant North...", steps);
        Assert.DoesNotContain(steps, step => step.Contains('{'));
    }

    /// <summary>
    /// A text that a caller formats holds the placeholders {0}…{n-1} of the n values the caller fills; a text with
    /// placeholders is formatted by some caller, and no caller shows it as it stands (concatenated or interpolated).
    /// </summary>
    [Fact]
    public void UsedTexts_HoldThePlaceholdersTheirCallersFill()
    {
        var faults = Uses.Value
            .Where(use => use.FormatValues is { } values && values != PlaceholderCount(use.Key)
                          || use.Concatenated && PlaceholderCount(use.Key) > 0)
            .Select(use => $"{use.Key} ({use.Place}): {PlaceholderCount(use.Key)} placeholder(s), {use.FormatValues} value(s)")
            .Concat(Uses.Value.GroupBy(use => use.Key).Where(uses => PlaceholderCount(uses.Key) > 0 && !uses.Any(use => use.Formatted))
                .Select(uses => $"{uses.Key}: never formatted")).ToList();

        Assert.True(faults.Count == 0, string.Join("\n", faults));
    }

    /// <summary>
    /// A used text whose key names it as a message, title, format, prompt, … or as one of the torque-wrench (Bte…) or
    /// login-diagnostic (LoginDiagnostic…) texts reads otherwise than the key's own words; one named for a count of one
    /// (NumberOne…, One…) reads "1 …"; none writes in lower case an abbreviation that texts write in capitals (PDF, LOTO,
    /// URL), doubles a mark (': :') or stops at '..'.
    /// </summary>
    [Fact]
    public void UsedTexts_NamedAsAMessageOrTitle_DoNotReadAsTheirKeysName()
    {
        string[] roles = ["message", "title", "format", "text", "prompt", "info", "description", "button", "label", "error", "header", "hint"];
        static string Words(IEnumerable<Match> words) => string.Join(' ', words.Select(word => word.Value.ToLowerInvariant()));
        var keyNames = Uses.Value.Select(use => use.Key).Distinct()
            .Select(key => (Key: key, Words: Regex.Matches(key, "[A-Z]+(?=[A-Z][a-z]|[0-9]|$)|[A-Z]?[a-z]+|[0-9]+|[A-Z]+").ToList()))
            .Where(name => name.Words.Count > 1 && (roles.Contains(name.Words[^1].Value.ToLowerInvariant()) || name.Words[0].Value == "Bte" || name.Key.StartsWith("LoginDiagnostic"))
                           && Words(Regex.Matches(Regex.Replace(Texts.Value[name.Key], @"\{[^}]*\}", " "), @"\w+")) == Words(name.Words))
            .Select(name => name.Key).ToList();
        var abbreviations = Texts.Value.Values.SelectMany(text => Regex.Matches(text, @"\b[A-Z]{2,4}\b")).Select(word => word.Value).ToHashSet();
        keyNames.AddRange(Uses.Value.Select(use => use.Key).Distinct().Where(key =>
            Regex.IsMatch(key, "^(NumberOne|One)(?!OrMore)[A-Z]") && !Texts.Value[key].StartsWith("1 ")
            || Regex.Matches(Texts.Value[key], @"\w+").Any(word => word.Value != word.Value.ToUpperInvariant() && abbreviations.Contains(word.Value.ToUpperInvariant()))
            || Regex.IsMatch(Texts.Value[key], @"([:,;])\s*\1|(?<!\.)\.\.(?!\.)")));

        Assert.True(keyNames.Count == 0, string.Join(", ", keyNames));
    }

    /// <summary>Where a caller joins two texts with a space or a line break and the second is a sentence, the first ends its own.</summary>
    [Fact]
    public void UsedTexts_JoinedByTheirCallers_EndTheirSentenceBeforeTheNext()
    {
        const string text = @"(?:AppResources|StringResources)\s*\.\s*(\w+)";
        var faults = (from file in Sources.Value
                      from Match pair in Regex.Matches(file.Source, $@"\{{{text}\}}(?: |\\n)(?=\{{{text}\}})|{text}\s*\+\s*""(?: |\\n)""\s*\+\s*(?={text})")
                      let first = pair.Groups[1].Success ? pair.Groups[1].Value : pair.Groups[3].Value
                      let second = pair.Groups[2].Success ? pair.Groups[2].Value : pair.Groups[4].Value
                      where Texts.Value.ContainsKey(first) && Texts.Value.ContainsKey(second)
                            && Regex.IsMatch(Texts.Value[second], @"^[A-Z]\S*( \S+){2,}") && !Regex.IsMatch(Texts.Value[first], @"[.?!:]\s*$")
                      select $"{first} + {second} ({file.Name})").ToList();

        Assert.True(faults.Count == 0, string.Join("\n", faults));
    }

    /// <summary>A use of a text in the program's code: where it stands, and how its caller shows it.</summary>
    private sealed record Use(string Key, string Place, bool Formatted, int? FormatValues, bool Concatenated);

    private static readonly string Root = FindRoot(AppContext.BaseDirectory);

    private static string FindRoot(string folder) =>
        Directory.Exists(Path.Combine(folder, "001_LordaLinImms")) ? folder : FindRoot(Path.GetDirectoryName(folder.TrimEnd('/', '\\'))!);

    private static readonly Lazy<Dictionary<string, string>> Texts = new(() => XDocument.Load(Path.Combine(Root, "001_LordaLinImms", "src", "AppResources.resx"))
        .Root!.Elements("data").ToDictionary(data => (string)data.Attribute("name")!, data => (string)data.Element("value")!));

    private static int PlaceholderCount(string key) =>
        Regex.Matches(Texts.Value[key], @"\{([0-9]+)[^{}]*\}").Select(match => int.Parse(match.Groups[1].Value) + 1).DefaultIfEmpty().Max();

    /// <summary>The C# and XAML of the core and the WPF program, the generated accessors aside.</summary>
    private static readonly Lazy<List<(string Name, string Source)>> Sources = new(() =>
        (from folder in new[] { Path.Combine(Root, "001_LordaLinImms", "src"), Path.Combine(Root, "002_LordaLinImmsWpf", "src") }
         from file in Directory.EnumerateFiles(folder, "*.*", SearchOption.AllDirectories)
         where file.EndsWith(".cs") && !Path.GetFileName(file).StartsWith("AppResources.") || file.EndsWith(".xaml")
         select (Path.GetFileName(file), File.ReadAllText(file))).ToList());

    /// <summary>Each AppResources.Key in <see cref="Sources"/>.</summary>
    private static readonly Lazy<List<Use>> Uses = new(() =>
        (from file in Sources.Value
         from Match use in Regex.Matches(file.Source, @"\b(?:AppResources|StringResources)\s*\.\s*(\w+)")
         where Texts.Value.ContainsKey(use.Groups[1].Value)
         select ReadUse(file.Source, use, $"{file.Name}:{file.Source.Take(use.Index).Count(c => c == '\n') + 1}")).ToList());

    /// <summary>
    /// Finds the call or interpolation hole that holds the use: a string.Format whose format it is (with the number of
    /// values filled), a method whose parameter there is named format, or a hole or + that shows it as it stands.
    /// </summary>
    private static Use ReadUse(string source, Match use, string place)
    {
        int depth = 0, argument = 0, open = use.Index - 1;
        for (; open >= 0 && !(source[open] is '(' or '[' or '{' && depth-- == 0) && !(source[open] == ';' && depth == 0); open--)
        {
            if (source[open] == '"')
            {
                do open = source.LastIndexOf('"', open - 1); while (open > 0 && source[open - 1] == '\\');
            }
            else if (source[open] is ')' or ']' or '}') depth++;
            else if (source[open] == ',' && depth == 0) argument++;
        }

        var after = Next(source, use.Index + use.Length, 1);
        var concatenated = source[after] == '+' || source[Next(source, use.Index - 1, -1)] == '+' || open >= 0 && source[open] == '{' && source[after] == '}';
        int end = open > 0 ? Next(source, open - 1, -1) + 1 : 0, start = end;
        while (start > 0 && (char.IsLetterOrDigit(source[start - 1]) || source[start - 1] == '_')) start--;
        var callee = source[start..end];
        if (open < 0 || source[open] != '(' || callee.Length == 0)
        {
            return new Use(use.Groups[1].Value, place, false, null, concatenated);
        }

        if (callee == "Format" && (argument == 0 || argument == 1 && source[open..use.Index].Contains("Culture")))
        {
            int values = 0, level = 0;
            for (var at = use.Index + use.Length; at < source.Length && !(source[at] is ')' or ']' or '}' && level-- == 0); at++)
            {
                if (source[at] == '"')
                {
                    do at = source.IndexOf('"', at + 1); while (source[at - 1] == '\\');
                }
                else if (source[at] is '(' or '[' or '{') level++;
                else if (source[at] == ',' && level == 0) values++;
            }

            return new Use(use.Groups[1].Value, place, true, values, concatenated);
        }

        var formatParameter = Regex.Matches(source, $@"\b{callee}\s*\(([^()]*)\)").Any(declaration =>
            declaration.Groups[1].Value.Split(',') is var parameters && argument < parameters.Length
            && Regex.IsMatch(parameters[argument], @"^\s*string\??\s+format\s*$"));
        return new Use(use.Groups[1].Value, place, formatParameter, null, concatenated);
    }

    /// <summary>The index of the first character from <paramref name="at"/> on, in <paramref name="step"/>'s direction, that is no white space.</summary>
    private static int Next(string source, int at, int step)
    {
        while (at > 0 && at < source.Length - 1 && char.IsWhiteSpace(source[at])) at += step;
        return Math.Clamp(at, 0, source.Length - 1);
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
