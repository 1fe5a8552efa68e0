/*
 * Evaluates a task for missing torque and returns the result; StageManualEntry takes a manual
 * torque actual for a task and returns an IDisposable.
 */
using System;
using LordaLin.Imms.Views;
using System.Threading;
using System.Threading.Tasks;

namespace LordaLin.Imms.Utilities
{
    public interface IBteMissingTorqueCompletionGuard
    {
        Task<BteMissingTorqueResult> EvaluateAsync(long taskId, IViewPresenterOptions presenterOptions = null, CancellationToken ct = default);
        IDisposable StageManualEntry(long taskId, SnapOnManualActualTorque manualActual);
    }
}
