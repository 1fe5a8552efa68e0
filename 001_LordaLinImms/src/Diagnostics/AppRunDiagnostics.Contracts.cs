/*
 * Defines lifecycle states, exit classifications and activity persistence modes for app-run
 * diagnostics, plus the interface that starts a run, records activity and marks lifecycle
 * transitions. The startup diagnostic is exposed both as a property and as the return value of
 * StartRun.
 */
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Diagnostics;

public enum AppRunState
{
    Active,
    Inactive,
    Backgrounded,
    Foregrounded,
    Terminating,
    MemoryWarning,
    ManagedCrash
}

/// <summary>
/// None is the first member, so it is the default value of an unset field of this type.
/// </summary>
public enum AppRunExitClassification
{
    None,
    CleanExit,
    Backgrounded,
    ManagedCrash,
    UncleanExitNoManagedCrashMarker
}

public enum AppRunActivityPersistence
{
    Immediate,
    Throttled,
    InMemoryOnly
}

public interface IAppRunDiagnostics
{
    AppRunStartupDiagnostic StartupDiagnostic { get; }
    AppRunStartupDiagnostic StartRun();
    /// <summary>
    /// Properties are optional. Persistence defaults to Immediate, so a caller that wants Throttled
    /// or InMemoryOnly must pass it explicitly.
    /// </summary>
    void RecordActivity(
        string eventType,
        string name,
        IEnumerable<KeyValuePair<string, string>>? properties = null,
        AppRunActivityPersistence persistence = AppRunActivityPersistence.Immediate
    );
    void MarkInactive();
    void MarkBackgrounded();
    void MarkForegrounded();
    void MarkActivated();
    void MarkTerminating();
    void MarkMemoryWarning();
    void MarkManagedCrash(Exception exception);
}
