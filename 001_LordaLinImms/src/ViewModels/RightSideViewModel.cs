/*
 * A view model that adds nothing beyond its base class constructor.
 */
namespace LordaLin.Imms.ViewModels;

public sealed class RightSideViewModel : ViewModel
{
    public RightSideViewModel() : base() { }
}
