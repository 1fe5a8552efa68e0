/*
 * Builds a message naming device components that block TransitionId, or returns null.
 */
namespace LordaLin.Imms.Actions;

public sealed class GetDeviceTransitionStatusDependencyMessageAction : IDataAction<string>
{
    public long DeviceId { get; init; }

    public long TransitionId { get; init; }

    public async Task<string> Execute(DataContext dc, CancellationToken ct = default)
    {
        var names = await DeviceTransitionComponentsValidator.GetNoncompliantComponentNamesAsync(dc, this.DeviceId, this.TransitionId, ct);
        // A result of null, not an empty string, means every component complies.
        return names.Count == 0 ? null : DeviceTransitionComponentsValidator.CreateErrorMessage(names);
    }
}
