/*
 * Exposes a title and a settable flag for whether it can be copied.
 */
namespace LordaLin.Imms.ViewModels;

public interface ITitleViewModel
{
    public string Title { get; }
    public bool IsTitleCopyable { get; set; }
}
