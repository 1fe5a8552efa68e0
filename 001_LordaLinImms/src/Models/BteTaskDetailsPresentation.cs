
/*
 * Immutable display state for a task-details panel: whether the connection, connect, push and
 * complete controls are shown and enabled, plus optional presence and torque texts. The trailing
 * parameters default to empty or off, so callers set only the values they need.
 */
namespace LordaLin.Imms.Models;

public sealed record BteTaskDetailsPresentation(
	BteTaskDetailsPresentationState State,
	bool SuppressGenericActions,
	bool ShowConnection,
	string? ConnectionName,
	bool ShowConnect,
	bool IsConnectEnabled,
	bool ShowPush,
	bool IsPushEnabled,
	bool ShowComplete,
	bool IsCompleteEnabled,
	string? PushButtonTitle = null,
	BtePushButtonMode PushButtonMode = BtePushButtonMode.Push,
	string? PresenceText = null,
	BtePresetPresenceState PresenceState = BtePresetPresenceState.None,
	string? CapturedTorqueText = null,
	bool AreCommandsSuspended = false,
	bool IsClearCapturedTorqueEnabled = false,
	string? LastTorqueText = null,
	BteLastTorqueStatus LastTorqueStatus = BteLastTorqueStatus.None,
	string? LastTorqueValueText = null,
	string? ManualExpectedTorqueText = null,
	bool CanEditManualExpectedTorque = false)
{
	/// <summary>
	/// Shared instance with State None, no connection name, and every control hidden and disabled.
	/// </summary>
	public static BteTaskDetailsPresentation None { get; } = new BteTaskDetailsPresentation(
		State: BteTaskDetailsPresentationState.None,
		SuppressGenericActions: false,
		ShowConnection: false,
		ConnectionName: null,
		ShowConnect: false,
		IsConnectEnabled: false,
		ShowPush: false,
		IsPushEnabled: false,
		ShowComplete: false,
		IsCompleteEnabled: false);

	/// <summary>
	/// Hides the push button only when the preset is already active on the wrench and the button
	/// would just set it active. For example, ShowPush true with OnWrenchActive and SetActive gives
	/// false; any other mode gives true.
	/// </summary>
	public bool ShowPushButton => ShowPush && (PresenceState != BtePresetPresenceState.OnWrenchActive
		|| PushButtonMode != BtePushButtonMode.SetActive);
}
