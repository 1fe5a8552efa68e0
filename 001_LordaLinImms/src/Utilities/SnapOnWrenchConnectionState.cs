/*
 * Gives three connection states, from Disconnected through Connecting to Connected.
 */
namespace LordaLin.Imms.Utilities;

public enum SnapOnWrenchConnectionState
{
    Disconnected,
    Connecting,
    Connected
}
