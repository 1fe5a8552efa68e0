/*
 * Summarizes a torque alert configuration attempt as configured, partly unsupported, or failed.
 */
namespace LordaLin.Imms.Utilities;

public enum SnapOnTorqueAlertConfigurationStatus
{
    Configured,
    PartialUnsupported,
    Failed
}
