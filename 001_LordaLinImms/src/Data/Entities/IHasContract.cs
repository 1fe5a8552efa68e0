/*
 * Lets entities that carry a Contract be read and assigned through one interface.
 */
namespace LordaLin.Imms.Data.Entities
{
    public interface IHasContract
    {
        Contract Contract { get; set; }
    } // IHasContract
} // LordaLin.Imms.Data.Entities
