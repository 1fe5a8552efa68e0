/*
 * Kinds of event: activity, work ticket, case or unavailable block.
 */
namespace LordaLin.Imms.Models
{
    public enum EventType
    {
        Activity,
        WorkTicket,
        Case,
        UnavailableBlock,
    }
}
