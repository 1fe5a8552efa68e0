/*
 * Converts purchasing information between DTO and entity, in both directions. DataComponentMapper
 * fills the shared data-component fields. Every remaining order, request and sync value is then
 * assigned one to one, with no conversion through the mapper and no null substitution, so the two
 * methods mirror each other exactly.
 */
namespace LordaLin.Imms.Data.Mappers;


internal static class PurchasingInfoMapper
{
	internal static Entities.PurchasingInfo Map(Client.PurchasingInfo_DTO input, Entities.PurchasingInfo output, IMapper mapper)
	{
		DataComponentMapper.Map( input, output, mapper );
		output.Comment = input.Comment;
		output.Drawing = input.Drawing;
		output.DropZone = input.DropZone;
		output.LineNumber = input.LineNumber;
		output.OrderNumber = input.OrderNumber;
		output.OrderStatus = input.OrderStatus;
		output.OrderUrl = input.OrderUrl;
		output.RequestNumber = input.RequestNumber;
		output.RequestStatus = input.RequestStatus;
		output.RequestUrl = input.RequestUrl;
		// SyncError is carried across both ways, so an error recorded on the entity is visible to
		// the client and can be sent back unchanged.
		output.SyncError = input.SyncError;

		return output;
	}

	internal static Client.PurchasingInfo_DTO Map(Entities.PurchasingInfo input, Client.PurchasingInfo_DTO output, IMapper mapper)
	{
		DataComponentMapper.Map( input, output, mapper );
		output.Comment = input.Comment;
		output.Drawing = input.Drawing;
		output.DropZone = input.DropZone;
		output.LineNumber = input.LineNumber;
		output.OrderNumber = input.OrderNumber;
		output.OrderStatus = input.OrderStatus;
		output.OrderUrl = input.OrderUrl;
		output.RequestNumber = input.RequestNumber;
		output.RequestStatus = input.RequestStatus;
		output.RequestUrl = input.RequestUrl;
		output.SyncError = input.SyncError;

		return output;
	}
}
