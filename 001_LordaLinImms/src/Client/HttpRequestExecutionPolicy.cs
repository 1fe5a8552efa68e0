/*
 * Lets a policy control how a request is built and sent. A policy receives a factory rather than a
 * single message, so an overriding policy can create a new HttpRequestMessage for each attempt.
 * The default builds exactly one message and runs the executor once with the caller's token.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace LordaLin.Imms.Client;

public abstract class HttpRequestExecutionPolicy
{
    public static readonly HttpRequestExecutionPolicy Default = new DefaultPolicy();

    public abstract Task<T> SendAsync<T>(Func<HttpRequestMessage> requestFactory, Func<HttpRequestMessage, CancellationToken, Task<T>> requestExecutor, CancellationToken ct = default);

    private sealed class DefaultPolicy : HttpRequestExecutionPolicy
    {
        public override Task<T> SendAsync<T>(Func<HttpRequestMessage> requestFactory, Func<HttpRequestMessage, CancellationToken, Task<T>> requestExecutor, CancellationToken ct = default) =>
            requestExecutor(requestFactory(), ct);
    }
}
