/*
 * Feedback states Queued, Error and Committed; an unset value reads as Queued.
 */
namespace LordaLin.Imms.Data.Entities
{
    public enum FeedbackStatus
    {
        Queued,
        Error,
        Committed,
    } // FeedbackStatus
} // LordaLin.Imms.Data.Entities
