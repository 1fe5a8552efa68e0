/*
 * Keeps torque capture state per long task id. A task is opened and closed, receives a serial and
 * tool snapshots tagged with a connection identity, and exposes records, tool information and a
 * completion snapshot. Manual expected and actual torque can be set, and the actual one can also
 * be cleared. CaptureChanged reports changes.
 */
namespace LordaLin.Imms.Utilities;

public interface ISnapOnTorqueCaptureSession
{
    event EventHandler<SnapOnTorqueCaptureChangedEventArgs>? CaptureChanged;

    void Open(long taskId);
    void Close(long taskId);
    void ReportSerial(long taskId, string serial);
    void ReportToolSnapshot(long taskId, string connectionIdentity, SnapOnWrenchSnapshot snapshot);
    IReadOnlyList<SnapOnTorqueRecord> GetRecords(long taskId);
    string GetSerial(long taskId);
    SnapOnCapturedToolInformation GetToolInformation(long taskId);
    SnapOnTorqueCompletionSnapshot GetCompletionSnapshot(long taskId);
    void SetManualExpectedTorque(long taskId, SnapOnManualExpectedTorque manualExpectedTorque);
    SnapOnManualExpectedTorque GetManualExpectedTorque(long taskId);
    void SetManualActualTorque(long taskId, SnapOnManualActualTorque manualActualTorque);
    void ClearManualActualTorque(long taskId);
    bool HasCapturedData(long taskId);
    void Clear(long taskId);
    void Drain(long taskId);
}
