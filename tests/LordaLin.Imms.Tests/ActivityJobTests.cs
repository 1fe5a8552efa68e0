using System.Reactive.Threading.Tasks;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.ViewModels;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Task = System.Threading.Tasks.Task;

namespace LordaLin.Imms.Tests;

/// <summary>
/// Activities as the user records them after logging in: from the calendar, created for the contract and edited from
/// their details, each save checked in the local database and on the stand-in.
/// </summary>
[Collection("Program")]
public class ActivityJobTests
{
    private static IEnumerable<IViewModel> Store => StartedProgram.Presenter.ViewModelStore;

    /// <summary>A view model of type T the program shows that it did not show before (given), once it shows one.</summary>
    private static Task<T> NewShownAsync<T>(ICollection<IViewModel> before) where T : class =>
        StartedProgram.UntilAsync(() => Store.OfType<T>().FirstOrDefault(v => !before.Contains((IViewModel)v)));

    /// <summary>A single-value picker's item, tapped once it shows.</summary>
    private static async Task PickAsync(ItemPickerListViewModel picker, string name)
    {
        var item = await StartedProgram.UntilAsync(() => picker.Items?.Items.FirstOrDefault(i => i.Name == name));
        await picker.ToggleSelectionCommand.Execute(item.Id).ToTask();
    }

    /// <summary>
    /// The form as its view starts it (change monitoring once activated), then the start, the time spent and the
    /// category as the pickers set them, and saved.
    /// </summary>
    private static async Task FillAndSaveAsync(ActivityUpdateFormViewModel form, DateTime start, TimeSpan spent, string category)
    {
        form.Model.StartChangeMonitoring();
        form.Model.StartDate = start;
        form.SetStartDate(start);
        form.Model.Duration = spent;
        form.Model.SetTimeSpentDateTime(DateTime.MinValue.Date + spent);
        if (form.Model.Category?.DisplayName() != category)
        {
            var before = Store.ToList();
            var picking = form.ShowActivityCategoryListCommand.Execute().ToTask();
            await PickAsync(await NewShownAsync<ItemPickerListViewModel>(before), category);
            await picking;
        }

        await form.SaveCommand.Execute().ToTask();
        Assert.Empty(form.Model.ErrorMessages);
    }

    /// <summary>The stored activity of that time spent, once the upload has given it the server's id.</summary>
    private static Task<Activity> StoredAsync(int minutes) =>
        StartedProgram.UntilAsync(() => App.Services.GetRequiredService<IDataActionExecutor>().Run((dc, ct) => dc.Set<Activity>().AsNoTracking()
            .Include(it => it.Category).FirstOrDefaultAsync(it => it.Duration == minutes && it.Category.Name == "Labor" && it.SyncId != null, ct)).Result);

    [Fact]
    public async Task AC1_AnActivityCreatedFromTheCalendarAndEditedFromItsDetails_IsStoredAndSentEachTime()
    {
        var navigation = await StartedProgram.LoggedInAsync();
        await navigation.DisplayCalendarCommand.Execute().ToTask();
        var calendar = await StartedProgram.UntilAsync(() => Store.OfType<CalendarViewModel>().FirstOrDefault(c => c.CanCreateActivity));
        Assert.NotNull(calendar);
        var start = DateTime.Today.AddDays(-1).AddHours(13);

        var opened = Store.ToList();
        var before = opened;
        await calendar.ShowActivityCreationForm.Execute().ToTask();
        await PickAsync(await NewShownAsync<ActivityUpdateItemPickerListViewModel>(before), AppResources.Contract);
        await FillAndSaveAsync(await NewShownAsync<ActivityUpdateFormViewModel>(before), start, TimeSpan.FromMinutes(90), "LABOR - Labor");

        var created = await StoredAsync(90);
        Assert.Equal(start, created?.StartDate);
        var state = await StartedProgram.ServerStateAsync();
        Assert.NotNull(await StartedProgram.UntilAsync(() => state.Query("Activity", null, null, new HashSet<long> { created.SyncId!.Value }).Data
            .OfType<Client.Activity_DTO>().FirstOrDefault(a => a.Duration == 90 && a.Category?.Id == 33100)));

        // The activity tapped on the calendar: its details, edited to two hours.
        await StartedProgram.UntilAsync(() => calendar.Model?.Activities.FirstOrDefault(a => a.EntityId == created.Id));
        before = Store.ToList();
        await calendar.ShowActivityDetailsCommand.Execute(created.Id).ToTask();
        var details = await NewShownAsync<ActivityDetailsViewModel>(before);
        await StartedProgram.UntilAsync(() => details.Model?.IsEditable == true ? details : null);
        await details.EditActivityCommand.Execute().ToTask();
        await FillAndSaveAsync(await NewShownAsync<ActivityUpdateFormViewModel>(before), start, TimeSpan.FromMinutes(120), "LABOR - Labor");

        Assert.Equal(created.Id, (await StoredAsync(120))?.Id);
        Assert.NotNull(await StartedProgram.UntilAsync(() => state.Query("Activity", null, null, new HashSet<long> { created.SyncId!.Value }).Data
            .OfType<Client.Activity_DTO>().FirstOrDefault(a => a.Duration == 120)));
        foreach (var shown in Store.Where(v => !opened.Contains(v)).Reverse().ToList())
        {
            await App.Services.GetRequiredService<IViewModelNavigator>().Close(shown);
        }
    }
}
