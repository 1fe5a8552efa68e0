/*
 * Converts invoices between the Invoice_DTO and Invoice_MDTO transfer shapes and the Invoice
 * entity. The MDTO overloads only cast and forward to the DTO overloads. Those first let
 * EntityWithIdMapper fill the identifier and then copy the scalars. They map the related users,
 * state, service request and update records as new objects through the IMapper, and they convert
 * the line-item collection. Inbound, price totals are mapped into the entity's existing Price
 * objects; outbound, most prices become new Price_DTO objects.
 */
namespace LordaLin.Imms.Data.Mappers;

using System.Linq;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

internal static class InvoiceMapper
{
	internal static Invoice Map( Invoice_MDTO input, Invoice output, IMapper mapper)
	{
		// The cast selects the Invoice_DTO overload rather than this one. This method maps no
		// further members, so the MDTO gets exactly what that overload sets.
		Map( (Invoice_DTO)input, output, mapper );

		return output;
	}

	internal static Invoice_MDTO Map( Invoice input, Invoice_MDTO output, IMapper mapper )
	{
		Map( input, (Invoice_DTO)output, mapper );

		return output;
	}

	internal static Invoice Map( Invoice_DTO input, Invoice output, IMapper mapper )
	{
		EntityWithIdMapper.Map( input, output, mapper );

		output.Created = input.Created;
		output.CreatedBy = mapper.Map<User>( input.CreatedBy );
		output.Description = input.Description;
		output.Discount = mapper.Map<Price_DTO, Price>( input.Discount!, output.Discount );
		output.GrandTotal = mapper.Map<Price_DTO, Price>( input.GrandTotal!, output.GrandTotal );
		output.IntegrationResult = input.IntegrationResult;
		// A null item list leaves Items null, replacing any existing set. Otherwise each item goes
		// through the mapper and is gathered into an observable hash set.
		output.Items = input.Items?.Map<InvoiceItem>( mapper ).ToObservableHashSet();
		output.LastModified = input.LastModified;
		// Related objects are mapped from the source alone, so whatever the output referenced
		// before is replaced rather than updated.
		output.LastStateUpdate = mapper.Map<InvoiceStateUpdateRecord>( input.LastStateUpdate );
		output.LastUpdate = mapper.Map<InvoiceUpdate>( input.LastUpdate );
		output.Number = input.Number;
		output.Posted = input.Posted;
		output.Revision = input.Revision;
		output.Sr = mapper.Map<SR>( input.Sr );
		output.State = mapper.Map<InvoiceState>( input.State );
		output.Tax = mapper.Map<Price_DTO, Price>( input.Tax!, output.Tax );
		output.TaxRate = input.TaxRate;
		output.Total = mapper.Map<Price_DTO, Price>( input.Total!, output.Total );
		output.TotalBillableHours = input.TotalBillableHours;
		output.TotalBillableLabor = mapper.Map<Price_DTO, Price>( input.TotalBillableLabor!, output.TotalBillableLabor );
		output.TotalMaterialUsage = mapper.Map<Price_DTO, Price>( input.TotalMaterialUsage!, output.TotalMaterialUsage );
		output.TotalMiscellaneousUsage = mapper.Map<Price_DTO, Price>( input.TotalMiscellaneousUsage!, output.TotalMiscellaneousUsage );
		output.Updated = input.Updated;
		output.UpdatedBy = mapper.Map<User>( input.UpdatedBy );

		return output;
	}

	internal static Invoice_DTO Map( Invoice input, Invoice_DTO output, IMapper mapper )
	{
		EntityWithIdMapper.Map( input, output, mapper );

		output.Created = input.Created;
		output.CreatedBy = mapper.Map<User_DTO>( input.CreatedBy );
		output.Description = input.Description;
		output.Discount = mapper.Map<Price_DTO>( input.Discount );
		output.GrandTotal = mapper.Map<Price_DTO>( input.GrandTotal );
		output.IntegrationResult = input.IntegrationResult;
		// Outbound, the items become an array, and a null set gives a null array.
		output.Items = input.Items?.Map<InvoiceItem_DTO>( mapper ).ToArray();
		output.LastModified = input.LastModified;
		output.LastStateUpdate = mapper.Map<InvoiceStateUpdateRecord_DTO>( input.LastStateUpdate );
		output.LastUpdate = mapper.Map<InvoiceUpdate_DTO>( input.LastUpdate );
		output.Number = input.Number;
		output.Posted = input.Posted;
		output.Revision = input.Revision;
		output.Sr = mapper.Map<SR_DTO>( input.Sr );
		output.State = mapper.Map<InvoiceState_DTO>( input.State );
		output.Tax = mapper.Map<Price_DTO>( input.Tax );
		output.TaxRate = input.TaxRate;
		output.Total = mapper.Map<Price_DTO>( input.Total );
		output.TotalBillableHours = input.TotalBillableHours;
		output.TotalBillableLabor = mapper.Map<Price_DTO>( input.TotalBillableLabor );
		// Unlike the neighbouring totals, this one passes the output's current Price_DTO as the
		// destination instead of building a new one.
		output.TotalMaterialUsage = mapper.Map<Price, Price_DTO>( input.TotalMaterialUsage, output.TotalMaterialUsage );
		output.TotalMiscellaneousUsage = mapper.Map<Price_DTO>( input.TotalMiscellaneousUsage );
		output.Updated = input.Updated;
		output.UpdatedBy = mapper.Map<User_DTO>( input.UpdatedBy );

		return output;
	}
}
