/*
 * Sends POSTs to the public reporting endpoints, with the entity name taken into the path. Both
 * public methods go through CallVoid, and their result is typed as a string.
 */
using System.Globalization;

namespace LordaLin.Imms.Client;

public sealed class ReportingPublicResource : RestResource
{
  internal ReportingPublicResource(ImmsClient client) : base(client)
  {
  }

  /// <summary>
  /// entity is placed in the path as given: Orders gives public/reporting/Orders/data, and a slash
  /// inside entity would add a path segment.
  /// </summary>
  public HttpRequestMessage NewEntitiesRequest(string entity, GridLoadOptions_PDTO body)
  {
    var uri = new Uri(Client.BaseUri, $"public/reporting/{entity}/data".ToString(CultureInfo.InvariantCulture));

    return new HttpRequestMessage(HttpMethod.Post, uri)
    {
      Content = NewJsonContent(body),
    };
  }

  public Task<HttpResult<string>> Entities(string entity, GridLoadOptions_PDTO body, CancellationToken ct = default)
  {
    return CallVoid(() =>
    {
      return NewEntitiesRequest(entity, body);
    }, ct);
  }

  /// <summary>
  /// A POST with no content; only the entity name in the path varies.
  /// </summary>
  public HttpRequestMessage NewMetadataRequest(string entity)
  {
    var uri = new Uri(Client.BaseUri, $"public/reporting/{entity}/metadata".ToString(CultureInfo.InvariantCulture));

    return new HttpRequestMessage(HttpMethod.Post, uri);
  }

  public Task<HttpResult<string>> Metadata(string entity, CancellationToken ct = default)
  {
    return CallVoid(() =>
    {
      return NewMetadataRequest(entity);
    }, ct);
  }
}
