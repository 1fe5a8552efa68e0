/*
 * Limits how many HTTP requests reach the inner handler at the same time. Each send waits on a
 * semaphore sized to the configured maximum and gives its slot back when the inner send completes
 * or throws, so a failed request still frees its slot.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace LordaLin.Imms.Client;

internal sealed class ConcurrentHttpRequestLimiter : DelegatingHandler
{
    private readonly SemaphoreSlim semaphore;

    public ConcurrentHttpRequestLimiter(HttpMessageHandler innerHandler, int maxConcurrentRequests)
        : base(innerHandler)
    {
        // The initial count equals the maximum, so a limit of 3 lets three sends run while a
        // fourth waits. A value below 1 makes the SemaphoreSlim constructor throw.
        semaphore = new SemaphoreSlim(maxConcurrentRequests, maxConcurrentRequests);
    }

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        if (disposing)
        {
            semaphore.Dispose();
        }
    }

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
    {
        await semaphore.WaitAsync(ct);
        try
        {
            return await base.SendAsync(request, ct);
        }
        finally
        {
            semaphore.Release();
        }
    }
}
