/*
 * Gives a per-setting alert status, adding NotAttempted to configured, unsupported and failed.
 */
namespace LordaLin.Imms.Utilities;

public enum SnapOnTorqueAlertSettingStatus
{
    Configured,
    Unsupported,
    Failed,
    NotAttempted
}
