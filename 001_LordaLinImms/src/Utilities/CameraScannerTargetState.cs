/*
 * States of a scan target: none, acquiring, dwelling or succeeded.
 */
namespace LordaLin.Imms.Utilities
{
    public enum CameraScannerTargetState
    {
        None,
        Acquiring,
        Dwelling,
        Succeeded,
    }
}
