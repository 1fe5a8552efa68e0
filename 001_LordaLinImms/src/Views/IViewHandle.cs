namespace LordaLin.Imms.Views;

/// <summary>
/// Marks the platform object (window, page) that shows a view-model; kept in its metadata.
/// </summary>
public interface IViewHandle
{
}
