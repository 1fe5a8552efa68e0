/*
 * Sends a device-based task search as a POST to public/devicebasedtasks/search under BaseUri, with
 * the DeviceBasedTaskFilters_PIDTO filter serialized as the JSON body. The reply is read through
 * the inherited Call as a DeviceBasedTaskList_PDTO.
 */
using System;
using System.Collections.Concurrent;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using static System.FormattableString;

namespace LordaLin.Imms.Client
{
    public sealed class DeviceBasedTaskPublicResource : RestResource
    {
        internal DeviceBasedTaskPublicResource(ImmsClient client) : base(client) { }

        public HttpRequestMessage NewEntitiesRequest(DeviceBasedTaskFilters_PIDTO body)
        {
            var uri = new Uri(Client.BaseUri, Invariant($"public/devicebasedtasks/search"));

            return new HttpRequestMessage(HttpMethod.Post, uri)
                {
                    Content = NewJsonContent(body),
                };
        }
        public Task<HttpResult<DeviceBasedTaskList_PDTO>> Entities(DeviceBasedTaskFilters_PIDTO body, CancellationToken ct = default)
            => Call<DeviceBasedTaskList_PDTO>(() => NewEntitiesRequest(body), ct);


    }
}
