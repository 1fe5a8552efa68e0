/*
 * Holds fixed online and offline durations and reports them as an online percentage string and as
 * an online time in hours and minutes.
 */
using System;

namespace LordaLin.Imms.Utilities;

public sealed class NetworkStatusData
{
    public NetworkStatusData(
        TimeSpan online,
        TimeSpan offline)
    {
        this.online = online;
        this.offline = offline;
    }

    public string OnlinePercent()
    {
        if (online == TimeSpan.Zero)
            return "0";
        if (offline == TimeSpan.Zero)
            return "100";
        var total = online.TotalSeconds + offline.TotalSeconds;
        // For 30 minutes online and 90 offline, the total is 7200 seconds and the result is "25";
        // the value is not rounded.
        return total <= 0 ? "0" : $"{(online.TotalSeconds * 100) / total}";
    }

    public string OnlineTime() => online.ToString(@"hh\:mm");

    private readonly TimeSpan online;
    private readonly TimeSpan offline;
}
