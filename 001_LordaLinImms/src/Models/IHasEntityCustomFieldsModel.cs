/*
 * Marks a model that exposes an EntityCustomFieldsModel through one read-only property.
 */
namespace LordaLin.Imms.Models
{
    public interface IHasEntityCustomFieldsModel
    {
        EntityCustomFieldsModel CustomFieldsModel { get; }
    }
}
