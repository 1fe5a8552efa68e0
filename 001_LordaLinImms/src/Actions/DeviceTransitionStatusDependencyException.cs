/*
 * An invalid-operation failure for local updates that shows its message to users without error
 * tracking.
 */
using System;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Actions;

internal sealed class DeviceTransitionStatusDependencyException(string message) : InvalidOperationException(message), IHandledLocalUpdateFailure {
    public bool ShouldTrackError => false;

    public string UserMessage => Message;
}
