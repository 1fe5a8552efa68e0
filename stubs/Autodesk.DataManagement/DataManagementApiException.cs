// A stand-in for the APS SDK's DataManagementApiException: a Data Management call answered with a failure status.
namespace Autodesk.DataManagement;

public class DataManagementApiException(string message, HttpResponseMessage httpResponseMessage) : Exception(message)
{
    public HttpResponseMessage HttpResponseMessage { get; } = httpResponseMessage;
}
