/*
 * Empty subclass that fixes ModelIdentity's type argument to RequestLog_DTO.
 */
namespace LordaLin.Imms.Client;

public class RequestLogCreate : ModelIdentity<RequestLog_DTO>
{
}
