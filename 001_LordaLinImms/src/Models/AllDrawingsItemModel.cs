/*
 * The fixed "All Drawings" entry of a set list, marked with the AllDrawings type.
 */
namespace LordaLin.Imms.Models;

public class AllDrawingsItemModel : SetListModelBase
{
    public override IModelWithTypeMarker.Type TypeMarker => IModelWithTypeMarker.Type.AllDrawings;
    public override string Name { get; set; } = AppResources.AllDrawings;
}
