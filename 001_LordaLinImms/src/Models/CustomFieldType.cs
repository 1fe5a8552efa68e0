/*
 * Names the three kinds of custom field: entity, form and bulk.
 */
namespace LordaLin.Imms.Models
{
    public enum CustomFieldType
    {
        Entity,
        Form,
        Bulk,
    }
}
