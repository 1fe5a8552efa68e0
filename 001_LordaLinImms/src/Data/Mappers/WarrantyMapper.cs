/*
 * Maps warranty details between the client DTO and the entity. DataComponentMapper fills the
 * shared fields, and dates, notes and RMA are copied unchanged. The vendor is mapped through the
 * IMapper as an organization and the cost as a price.
 */
namespace LordaLin.Imms.Data.Mappers;

internal static class WarrantyMapper
{
  internal static LordaLin.Imms.Data.Entities.Warranty Map(
    LordaLin.Imms.Client.Warranty_DTO input,
    LordaLin.Imms.Data.Entities.Warranty output, 
    IMapper mapper)
  {
    DataComponentMapper.Map(input, output, mapper);
    // Toward the entity, the cost is mapped into the existing WarrantyCost instance. Toward the
    // client, a new Price_DTO is requested with the one-argument form.
    output.WarrantyCost = mapper.Map(input.WarrantyCost, output.WarrantyCost);
    output.WarrantyEnd = input.WarrantyEnd;
    output.WarrantyNotes = input.WarrantyNotes;
    output.WarrantyRMA = input.WarrantyRMA;
    output.WarrantyStart = input.WarrantyStart;
    output.WarrantyVendor = mapper.Map<LordaLin.Imms.Data.Entities.Organization>(input.WarrantyVendor);
    return output;
  }

  internal static LordaLin.Imms.Client.Warranty_DTO Map(
    LordaLin.Imms.Data.Entities.Warranty input,
    LordaLin.Imms.Client.Warranty_DTO output, 
    IMapper mapper)
  {
    DataComponentMapper.Map(input, output, mapper);
    output.WarrantyCost = mapper.Map<LordaLin.Imms.Client.Price_DTO>(input.WarrantyCost);
    output.WarrantyEnd = input.WarrantyEnd;
    output.WarrantyNotes = input.WarrantyNotes;
    output.WarrantyRMA = input.WarrantyRMA;
    output.WarrantyStart = input.WarrantyStart;
    output.WarrantyVendor = mapper.Map<LordaLin.Imms.Client.Organization_DTO>(input.WarrantyVendor);
    return output;
  }
} // class
