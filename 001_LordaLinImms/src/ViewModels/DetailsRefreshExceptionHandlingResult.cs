/*
 * Tells a refresh caller whether an exception was handled or must be rethrown.
 */
namespace LordaLin.Imms.ViewModels;

internal enum DetailsRefreshExceptionHandlingResult
{
    Handled = 0,
    Rethrow = 1,
}
