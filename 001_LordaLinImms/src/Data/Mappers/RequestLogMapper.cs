/*
 * Converts request log entries between DTO and entity. EntityWithIdMapper writes the identity
 * fields, and body, headers, path, method, source, outcome and timing are assigned directly. Only
 * the associated user is converted through the supplied mapper, because its type differs between
 * the two sides.
 */
namespace LordaLin.Imms.Data.Mappers;

internal static class RequestLogMapper
{
	internal static Entities.RequestLog Map(Client.RequestLog_DTO input, Entities.RequestLog output, IMapper mapper)
	{
		EntityWithIdMapper.Map( input, output, mapper );
		output.Body = input.Body;
		output.Date = input.Date;
		output.FailureReason = input.FailureReason;
		output.Headers = input.Headers;
		output.IpAddress = input.IpAddress;
		output.Method = input.Method;
		output.Path = input.Path;
		output.Source = input.Source;
		output.Successful = input.Successful;
		// The user reference is converted to the entity type; all the other request details above
		// are assigned as they are.
		output.User = mapper.Map<Entities.User>( input.User );

		return output;
	}

	internal static Client.RequestLog_DTO Map(Entities.RequestLog input, Client.RequestLog_DTO output, IMapper mapper)
	{
		EntityWithIdMapper.Map( input, output, mapper );
		output.Body = input.Body;
		output.Date = input.Date;
		output.FailureReason = input.FailureReason;
		output.Headers = input.Headers;
		output.IpAddress = input.IpAddress;
		output.Method = input.Method;
		output.Path = input.Path;
		output.Source = input.Source;
		output.Successful = input.Successful;
		output.User = mapper.Map<Client.User_DTO>( input.User );

		return output;
	}
}
