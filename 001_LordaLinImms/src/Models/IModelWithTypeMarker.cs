/*
 * Tags a model with the nested Type, which tells a single drawing from all drawings.
 */
namespace LordaLin.Imms.Models
{
    public interface IModelWithTypeMarker
    {
        Type TypeMarker { get; }

        public enum Type { Drawing, AllDrawings }
    }
}
