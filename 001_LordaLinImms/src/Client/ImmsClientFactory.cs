/*
 * Creates one ImmsClient per normalized server URI and caches it in a pool. NewImmsClient appends
 * "/resources/" to the path when it is missing, then asks the pool for a client under that URI.
 * Settings are built from the handler provider and optional configurator only when the pool has no
 * client for that URI. DefaultImmsClientPool keys clients by URI; releasing a client removes and
 * disposes it. Extension methods read and write cookies on the pooled client, and Reset disposes
 * the pool.
 */
using System.Collections.Concurrent;
using System.Net.Http;

namespace LordaLin.Imms.Client
{
    public sealed class DefaultImmsClientPool : IImmsClientPool
    {
        private readonly ConcurrentDictionary<Uri, ImmsClient> pool = new();

        
        
        public void Dispose()
        {
            // Iterates over a snapshot, so ReleaseClient can remove entries during the loop.
            foreach (var client in pool.Values.ToArray())
            {
                ReleaseClient(client);
            }
        }

        public ImmsClient AcquireClient(Uri serverUri, Func<ImmsClient> factory)
        {
            // Under concurrent calls for the same URI, ConcurrentDictionary may run the factory
            // more than once, but only one client is stored and returned.
            return pool.GetOrAdd(serverUri, _ => factory());
        }

        public void ReleaseClient(ImmsClient client)
        {
            // Looks up the entry by client.BaseUri and disposes only when an entry was removed, so
            // releasing the same client twice disposes it once.
            if (pool.TryRemove(client.BaseUri, out var _))
            {
                client.Dispose();
            }
        }
    }


    public class ImmsClientFactory : IImmsClientFactory
    {
        private const string ResourcesEndpoint = "/resources/";
        

        protected readonly Func<HttpMessageHandler?> HandlerProvider;
        protected readonly Action<ImmsClientSettings>? Configurator;


        public IImmsClientPool ClientPool { get; }
        

        public ImmsClientFactory(IImmsClientPool? clientPool = default,
                                 Func<HttpMessageHandler?>? handlerProvider = default,
                                 Action<ImmsClientSettings>? configurator = default)
        {
            ClientPool = clientPool ?? new DefaultImmsClientPool();
            // The default provider returns null, which leaves the handler choice to
            // ImmsClientSettings.
            HandlerProvider = handlerProvider ?? (() => default);
            Configurator = configurator;
        }


        public virtual void Dispose()
        {
            ClientPool.Dispose();
        }


        public ImmsClient NewImmsClient(Uri serverUri)
        {
            if (serverUri is null) throw new ArgumentNullException(nameof(serverUri));

            if (!serverUri.AbsolutePath.EndsWith(ResourcesEndpoint))
            {
                UriBuilder ub = new(serverUri);
                ub.Path = ub.Path.TrimEnd('/') + ResourcesEndpoint;
                serverUri = ub.Uri;
            }
            return ClientPool.AcquireClient(serverUri, () => ImmsClient.Create(NewImmsClientSettings(serverUri)));
        }
        

        protected virtual ImmsClientSettings NewImmsClientSettings(Uri serverUri)
        {
            // ClientFactory is set before Configurator runs, so the configurator sees it and can
            // replace it.
            ImmsClientSettings settings = new(serverUri, HandlerProvider())
            {
                ClientFactory = this
            };
            Configurator?.Invoke(settings);
            return settings;
        }
    }


    public static class ImmsClientFactoryExtensions
    {
        public static string? GetCookies(this IImmsClientFactory clientFactory, Uri serverUri)
        {
            // Creates and pools a client if none exists yet; returns null when that client has no
            // cookie container.
            return clientFactory.NewImmsClient(serverUri).Cookies?.GetCookieHeader(serverUri);
        }


        public static void SetCookies(this IImmsClientFactory clientFactory, Uri serverUri, string cookies)
        {
            if (string.IsNullOrWhiteSpace(cookies)) return;

            var client = clientFactory.NewImmsClient(serverUri);
            // Each ';'-separated piece is stored separately; for example, "a=1; b=2" yields "a=1"
            // and " b=2".
            foreach (var cookie in cookies.Split(';', StringSplitOptions.RemoveEmptyEntries))
            {
                client.Cookies?.SetCookies(serverUri, cookie);
            }
        }


        public static void Reset(this IImmsClientFactory clientFactory)
        {
            // Disposes every cached client. With DefaultImmsClientPool the pool stays usable
            // afterwards, because its Dispose only releases entries.
            clientFactory.ClientPool.Dispose();
        }
    }
}
