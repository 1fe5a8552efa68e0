/*
 * Chooses whether a details refresh waits for the gate or skips when busy.
 */
namespace LordaLin.Imms.ViewModels;

internal enum DetailsRefreshGateBehavior
{
    Wait = 0,
    SkipIfBusy = 1,
}
