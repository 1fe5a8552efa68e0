/*
 * Common shape for custom field values: a local Id, an attribute link held both as object and as
 * nullable id, Uuid, nullable SyncId, and an untyped Value.
 */
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data
{
    public interface IEavValue
    {
        long Id { get; set; }
        EavAttribute Attribute { get; set; }
        long? AttributeId { get; set; }
        string Uuid { get; set; }
        long? SyncId { get; set; }
        object Value { get; set; }
    } // IEavValue
} // LordaLin.Imms.Data
