/*
 * Reports whether a wrench switch succeeded, with a message only on failure.
 */
namespace LordaLin.Imms.Services;

public sealed record SnapOnWrenchSwitchResult(bool Succeeded, string? Message)
{
    public static SnapOnWrenchSwitchResult Success() => new(true, null);

    public static SnapOnWrenchSwitchResult Failure(string message) => new(false, message);
}
