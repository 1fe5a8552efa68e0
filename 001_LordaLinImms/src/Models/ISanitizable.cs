/*
 * Objects that adjust their own state in place when Sanitize is called.
 */
namespace LordaLin.Imms.Models
{
    public interface ISanitizable
    {
        void Sanitize();
    }
}
