/*
 * Event arguments carrying a crash log count, which is set once by the constructor.
 */
#nullable enable

using System;

namespace LordaLin.Imms.Utilities;

public sealed class CrashLogsChangedEventArgs : EventArgs
{
    public int CrashLogCount { get; }

    public CrashLogsChangedEventArgs(int crashLogCount)
    {
        CrashLogCount = crashLogCount;
    }
}
