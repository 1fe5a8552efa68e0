/*
 * Long-valued row attached to one SRHistory by its nullable HistoryId and History navigation.
 */
namespace LordaLin.Imms.Data.Entities
{
    public class SRHistoryLong : EavLong
    {
        public long? HistoryId { get; set; }
        public SRHistory History { get; set; }
    }
}
