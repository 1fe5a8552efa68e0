/*
 * Reads total and available physical memory in bytes from GlobalMemoryStatusEx, returning
 * MemoryUsage.Undefined when the call fails.
 */
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Wpf.Utilities
{
    public sealed class WinMemoryUsageProvider : IMemoryUsageProvider
    {
	    public MemoryUsage GetMemoryUsage()
	    {
		    var memStatus = new Win32NativeMethods.MEMORYSTATUSEX();
		    if(!Win32NativeMethods.GlobalMemoryStatusEx(memStatus)) return MemoryUsage.Undefined;
		    return new MemoryUsage((long)memStatus.ullTotalPhys, (long)memStatus.ullAvailPhys);
	    }
    }
}
