/*
 * Kinds of entity an update applies to: device, case or work ticket.
 */
namespace LordaLin.Imms.Models
{
    public enum UpdateEntityType
    {
        Device,
        Case,
        WorkTicket
    }
}
