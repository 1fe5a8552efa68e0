/*
 * Describes one history record: optional card and user keys, a time stamp, a duration in seconds
 * and an opcode, with navigations to the card and user and one collection of value rows per value
 * type.
 */
using System;
using System.Collections.Generic;

namespace LordaLin.Imms.Data.Entities;

public class SRHistory : EavReadOnly
{
    public long? CardId { get; set; }
    public long? UserId { get; set; }
    public DateTimeOffset? TimeStamp { get; set; }
    public decimal? DurationSeconds { get; set; }
    public int? Opcode { get; set; }

    public clsCard Card { get; set; }
    public clsUser User { get; set; }
    /// <summary>
    /// Typed value rows hang off this record; SRHistoryLong, for one, links back through HistoryId.
    /// </summary>
    public ICollection<SRHistoryUuid> UuidfFields { get; set; }
    public ICollection<SRHistoryInt> IntFields { get; set; }
    public ICollection<SRHistoryLong> LongFields { get; set; }
    public ICollection<SRHistoryDouble> DoubleFields { get; set; }
    public ICollection<SRHistoryDateTime> DateTimeFields { get; set; }
    public ICollection<SRHistoryBool> BoolFields { get; set; }
    public ICollection<SRHistoryText> TextFields { get; set; }
    public ICollection<SRHistoryDate> DateFields { get; set; }
    public ICollection<SRHistoryTime> TimeFields { get; set; }
}
