using System.Reactive.Threading.Tasks;
using LordaLin.Imms.ViewModels;
using Task = System.Threading.Tasks.Task;

namespace LordaLin.Imms.Tests;

/// <summary>
/// Device and device-task jobs as the user runs them after logging in: from the device list the navigation
/// screen opens, and from a device's details.
/// </summary>
[Collection("Program")]
public class DeviceJobTests
{
    /// <summary>The screen's newest view model of the type (a picker or wizard opened by the last command).</summary>
    private static Task<T> ShownAsync<T>(Func<T, bool> where = null) where T : class =>
        StartedProgram.UntilAsync(() => StartedProgram.Presenter.Shown.OfType<T>().LastOrDefault(v =>
            StartedProgram.Presenter.ViewModelStore.Contains((IViewModel)v) && (where == null || where(v))));

    private static async Task<DeviceListViewModel> DeviceListAsync()
    {
        var navigation = await StartedProgram.LoggedInAsync();
        await navigation.DisplayDevicesCommand.Execute().ToTask();
        var list = await ShownAsync<DeviceListViewModel>();
        await StartedProgram.UntilAsync(() => list.Devices.Items.FirstOrDefault(d => d.Name == "Seal S-23"));
        return list;
    }

    /// <summary>Picks the named items in the picker the command opens, as the user ticks them and confirms.</summary>
    private static async Task PickAsync(ReactiveUI.ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> show, params string[] names)
    {
        var before = StartedProgram.Presenter.Shown.Count();
        var picking = show.Execute().ToTask();
        var picker = await StartedProgram.UntilAsync(() => StartedProgram.Presenter.Shown.Skip(before).OfType<ItemPickerListViewModel>().FirstOrDefault());
        await StartedProgram.UntilAsync(() => picker.Items.Count > 0 ? picker : null);
        foreach (var name in names)
        {
            await picker.ToggleSelectionCommand.Execute(picker.Items.Items.Single(i => i.Name == name).Id).ToTask();
        }

        await picker.ConfirmSelectionCommand.Execute().ToTask();
        await picking;
    }

    [Fact]
    public async Task DV1_TheDeviceListsStatusAndTypePickers_NarrowTheListToTheChosenDevices()
    {
        var list = await DeviceListAsync();
        Assert.Contains(list.Devices.Items, d => d.Name == "Pump P-1");

        await PickAsync(list.ShowStatePickerCommand, "Out of service");
        Assert.NotNull(await StartedProgram.UntilAsync(() => list.StateButtonTitle == "Out of service" && list.Devices.Items.All(d => d.Name == "Seal S-23") ? list : null));

        await PickAsync(list.ShowTypePickerCommand, "Pump system");
        Assert.NotNull(await StartedProgram.UntilAsync(() => list.TypeButtonTitle == "Pump system" && list.Devices.Count == 0 ? list : null));

        await list.ResetFiltersToDefaultCommand.Execute().ToTask();
        Assert.NotNull(await StartedProgram.UntilAsync(() => list.Devices.Items.Any(d => d.Name == "Pump P-1") ? list : null));
    }
}
