/*
 * Converts invoice line items between InvoiceItem_DTO and the InvoiceItem entity. Each direction
 * starts with EntityWithIdMapper for the identifier, then copies scalars and hands the parent
 * invoice and the prices to the IMapper.
 */
namespace LordaLin.Imms.Data.Mappers;

using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

internal static class InvoiceItemMapper
{
	internal static InvoiceItem Map( InvoiceItem_DTO input, InvoiceItem output, IMapper mapper )
	{
		EntityWithIdMapper.Map( input, output, mapper );

		output.Description = input.Description;
		// The parent invoice is built from the source alone, so the invoice the output referenced
		// before is replaced rather than updated.
		output.Invoice = mapper.Map<Invoice>( input.Invoice );
		output.Measure = input.Measure;
		output.Order = input.Order;
		// A missing multiplier or quantity becomes 0. For example, a DTO with Quantity null gives
		// an entity Quantity of 0.
		output.PriceMultiplier = input.PriceMultiplier ?? 0;
		output.Quantity = input.Quantity ?? 0;
		// Inbound, prices are mapped into the entity's existing Price objects. The outbound method
		// instead builds new Price_DTO objects from them.
		output.TotalPrice = mapper.Map<Price_DTO, Price>( input.TotalPrice!, output.TotalPrice);
		output.Type = input.Type;
		output.UnitPrice = mapper.Map<Price_DTO, Price>( input.UnitPrice!, output.UnitPrice );

		return output;
	}

	internal static InvoiceItem_DTO Map( InvoiceItem input, InvoiceItem_DTO output, IMapper mapper )
	{
		EntityWithIdMapper.Map( input, output, mapper );

		output.Description = input.Description;
		output.Invoice = mapper.Map<Invoice_DTO>( input.Invoice );
		output.Measure = input.Measure;
		output.Order = input.Order;
		output.PriceMultiplier = input.PriceMultiplier;
		output.Quantity = input.Quantity;
		output.TotalPrice = mapper.Map<Price_DTO>( input.TotalPrice );
		output.Type = input.Type;
		output.UnitPrice = mapper.Map<Price_DTO>( input.UnitPrice );

		return output;
	}
}
