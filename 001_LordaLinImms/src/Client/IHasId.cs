/*
 * Gives implementers a non-nullable, settable long identifier.
 */
namespace LordaLin.Imms.Client;

    public interface IHasId
    {
        long Id { get; set; }
    }
