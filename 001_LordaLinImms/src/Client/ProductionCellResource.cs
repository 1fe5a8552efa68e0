/*
 * Posts JSON configuration objects to two ProductionCell endpoints and returns one typed data
 * object per call rather than a MobileListResult. Each public method passes a factory for its
 * request to Call.
 */
namespace LordaLin.Imms.Client;

public sealed class ProductionCellResource : RestResource
{
  internal ProductionCellResource(ImmsClient client) : base(client)
  {
  }

  /// <summary>
  /// The path segment is SRWT even though the method is named CaseWorkTickets. The
  /// ProductionCellCaseWorkTicketConfig body is the only input.
  /// </summary>
  public HttpRequestMessage NewCaseWorkTicketsRequest(ProductionCellCaseWorkTicketConfig body)
  {
    var uri = new Uri(Client.BaseUri, $"ProductionCell/SRWT");

    return new HttpRequestMessage(HttpMethod.Post, uri)
    {
      Content = NewJsonContent(body),
    };
  }

  public Task<HttpResult<ProductionCellCaseWorkTicketData>> CaseWorkTickets(ProductionCellCaseWorkTicketConfig body, CancellationToken ct = default)
  {
    return Call<ProductionCellCaseWorkTicketData>(() =>
    {
      return NewCaseWorkTicketsRequest(body);
    }, ct);
  }

  /// <summary>
  /// POST ProductionCell/Tasks; the reply is a single ProductionCellTaskData.
  /// </summary>
  public HttpRequestMessage NewTasksRequest(ProductionCellTaskConfig body)
  {
    var uri = new Uri(Client.BaseUri, $"ProductionCell/Tasks");

    return new HttpRequestMessage(HttpMethod.Post, uri)
    {
      Content = NewJsonContent(body),
    };
  }

  public Task<HttpResult<ProductionCellTaskData>> Tasks(ProductionCellTaskConfig body, CancellationToken ct = default)
  {
    return Call<ProductionCellTaskData>(() =>
    {
      return NewTasksRequest(body);
    }, ct);
  }
}
