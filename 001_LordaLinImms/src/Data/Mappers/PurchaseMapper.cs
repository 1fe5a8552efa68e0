/*
 * Converts purchase details between DTO and entity, with DataComponentMapper filling the
 * data-component fields first. The two directions differ in how they treat empty purchase notes.
 */
namespace LordaLin.Imms.Data.Mappers;


internal static class PurchaseMapper
{
	internal static Entities.Purchase Map(Client.Purchase_DTO input, Entities.Purchase output, IMapper mapper)
	{
		DataComponentMapper.Map( input, output, mapper );
		output.PurchaseDate = input.PurchaseDate;
		output.PurchaseNotes = input.PurchaseNotes;
		output.PurchaseOrder = input.PurchaseOrder;
		// The two-argument Map receives the entity's current PurchasePrice as its destination, and
		// its result replaces that property.
		output.PurchasePrice = mapper.Map( input.PurchasePrice, output.PurchasePrice );
		output.PurchaseVendor = mapper.Map<Entities.Organization>( input.PurchaseVendor );
		
		// When date, notes and order number are all missing, the notes are set to an empty string,
		// so the entity never has all three empty. For example, a DTO that carries only a vendor
		// ends up with PurchaseNotes equal to "".
		if ( !output.PurchaseDate.HasValue &&
				output.PurchaseNotes == null &&
				output.PurchaseOrder == null )
		{
			output.PurchaseNotes = String.Empty;
		}

		return output;
	}

	internal static Client.Purchase_DTO Map(Entities.Purchase input, Client.Purchase_DTO output, IMapper mapper)
	{
		DataComponentMapper.Map( input, output, mapper );
		output.PurchaseDate = input.PurchaseDate;
		output.PurchaseNotes = input.PurchaseNotes;
		output.PurchaseOrder = input.PurchaseOrder;
		output.PurchasePrice = mapper.Map<Client.Price_DTO>( input.PurchasePrice );
		output.PurchaseVendor = mapper.Map<Client.Organization_DTO>( input.PurchaseVendor );
		
		// This undoes the substitution above. Empty notes read from the entity reach the client as
		// null, including notes that were empty for any other reason.
		if ( output.PurchaseNotes == String.Empty )
		{
			output.PurchaseNotes = null;
		}

		return output;
	}
}
