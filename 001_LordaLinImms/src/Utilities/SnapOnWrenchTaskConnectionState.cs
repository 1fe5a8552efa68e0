/*
 * Gives the task-level connection state, with Disconnected at 0 and Connected at 1.
 */
namespace LordaLin.Imms.Utilities;

public enum SnapOnWrenchTaskConnectionState
{
    Disconnected = 0,
    Connected = 1
}
