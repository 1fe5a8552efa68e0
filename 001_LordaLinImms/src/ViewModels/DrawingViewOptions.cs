/*
 * Says where a drawing is viewed: on the web, in the app, or items only.
 */
namespace LordaLin.Imms.ViewModels;

public enum DrawingViewOptions
{
    OnWeb,
    InApp,
    ItemsOnly
}
