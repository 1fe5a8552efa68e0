/*
 * Accepts analytics events one at a time through Add.
 */
namespace LordaLin.Imms.Utilities
{
    public interface IAnalyticsManager
    {
        void Add(AnalyticsEventData analyticsEventData);
    }
}
