/*
 * Lists the torque alert settings: green LED, target beep and vibration.
 */
namespace LordaLin.Imms.Utilities;

public enum SnapOnTorqueAlertSetting
{
    GreenLed,
    TargetBeep,
    Vibration
}
