/*
 * Converts asset models in both directions between the AssetModel entity and its client DTO and
 * MDTO forms. Each direction first lets SKUMapper fill the inherited members. It then copies
 * scalar fields directly, sends single related objects through the shared IMapper, and maps each
 * child collection element by element. The MDTO overloads add no members of their own: they cast
 * and delegate to the DTO overloads, so an MDTO-only member is not transferred unless it is added
 * there. Every overload writes into the caller's output object and returns that same instance.
 */
using System.Linq;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;
using Microsoft.EntityFrameworkCore.ChangeTracking;

namespace LordaLin.Imms.Data.Mappers
{
    internal static class AssetModelMapper
    {
        internal static AssetModel Map(AssetModel_MDTO input, AssetModel output, IMapper mapper)
        {
            // The cast selects the DTO-to-entity overload below, so an MDTO is mapped exactly like
            // a plain DTO.
            Map((AssetModel_DTO)input, output, mapper);
            return output;
        }

        internal static AssetModel_MDTO Map(AssetModel input, AssetModel_MDTO output, IMapper mapper)
        {
            // The other direction delegates the same way, then returns the original MDTO reference
            // that was filled.
            Map(input, (AssetModel_DTO)output, mapper);
            return output;
        }

        internal static AssetModel Map(AssetModel_DTO input, AssetModel output, IMapper mapper)
        {
            // SKUMapper fills the base SKU members before the model-specific assignments that
            // follow.
            SKUMapper.Map(input, output, mapper);
            // A null DTO collection leaves the entity collection null, not empty. Otherwise each
            // element is mapped and a new ObservableHashSet replaces the entity's previous set, so
            // existing members are not merged, and elements that compare equal collapse into one.
            // Every collection below follows this pattern.
            output.Assets = input.Assets?.Map<Asset>(mapper).ToObservableHashSet();
            // AvgPrice, InsCost, ModelDimensions and ModelWeight pass the entity's current value
            // as the destination and store whatever the mapper returns. CreatedBy, Manufacturer,
            // Type and UpdatedBy are produced from the input alone.
            output.AvgPrice = mapper.Map(input.AvgPrice, output.AvgPrice);
            output.BudgetItems = input.BudgetItems?.Map<BudgetItem>(mapper).ToObservableHashSet();
            output.ChoiceFields = input.ChoiceFields?.Map<AssetModelAttributeChoice>(mapper).ToObservableHashSet();
            output.ClearName = input.ClearName;
            output.Created = input.Created;
            output.CreatedBy = mapper.Map<User>(input.CreatedBy);
            output.Description = input.Description;
            output.Disabled = input.Disabled;
            output.DoubleFields = input.DoubleFields?.Map<AssetModelAttributeDouble>(mapper).ToObservableHashSet();
            output.EndOfSales = input.EndOfSales;
            output.EndOfSupport = input.EndOfSupport;
            output.FileFields = input.FileFields?.Map<AssetModelAttributeFile>(mapper).ToObservableHashSet();
            output.InsCost = mapper.Map(input.InsCost, output.InsCost);
            output.LastModified = input.LastModified;
            output.LongFields = input.LongFields?.Map<AssetModelAttributeLong>(mapper).ToObservableHashSet();
            output.Manufacturer = mapper.Map<Organization>(input.Manufacturer);
            output.ModelDimensions = mapper.Map(input.ModelDimensions, output.ModelDimensions);
            output.ModelWeight = mapper.Map(input.ModelWeight, output.ModelWeight);
            output.Name = input.Name;
            output.ServiceLifetime = input.ServiceLifetime;
            output.Since = input.Since;
            output.StringFields = input.StringFields?.Map<AssetModelAttributeString>(mapper).ToObservableHashSet();
            output.TimeFields = input.TimeFields?.Map<AssetModelAttributeDatetime>(mapper).ToObservableHashSet();
            output.Type = mapper.Map<AssetType>(input.Type);
            output.Updated = input.Updated;
            output.UpdatedBy = mapper.Map<User>(input.UpdatedBy);
            output.UpdateNotes = input.UpdateNotes;
            output.UsefulLifetime = input.UsefulLifetime;
            output.Uuid = input.Uuid;
            output.Warranty = input.Warranty;
            return output;
        }

        internal static AssetModel_DTO Map(AssetModel input, AssetModel_DTO output, IMapper mapper)
        {
            SKUMapper.Map(input, output, mapper);
            // In this direction collections become arrays in the entity collection's enumeration
            // order, and a null entity collection stays null.
            output.Assets = input.Assets?.Map<Asset_DTO>(mapper).ToArray();
            // Every related object here, including prices, dimensions and weight, is built with
            // Map<T> from the entity value alone; no existing DTO value is passed as a
            // destination.
            output.AvgPrice = mapper.Map<Price_DTO>(input.AvgPrice);
            output.BudgetItems = input.BudgetItems?.Map<BudgetItem_DTO>(mapper).ToArray();
            output.ChoiceFields = input.ChoiceFields?.Map<AssetModelAttributeChoice_DTO>(mapper).ToArray();
            output.ClearName = input.ClearName;
            output.Created = input.Created;
            output.CreatedBy = mapper.Map<User_DTO>(input.CreatedBy);
            output.Description = input.Description;
            output.Disabled = input.Disabled;
            output.DoubleFields = input.DoubleFields?.Map<AssetModelAttributeDouble_DTO>(mapper).ToArray();
            output.EndOfSales = input.EndOfSales;
            output.EndOfSupport = input.EndOfSupport;
            output.FileFields = input.FileFields?.Map<AssetModelAttributeFile_DTO>(mapper).ToArray();
            output.InsCost = mapper.Map<Price_DTO>(input.InsCost);
            output.LastModified = input.LastModified;
            output.LongFields = input.LongFields?.Map<AssetModelAttributeLong_DTO>(mapper).ToArray();
            output.Manufacturer = mapper.Map<Organization_DTO>(input.Manufacturer);
            output.ModelDimensions = mapper.Map<Dimensions_DTO>(input.ModelDimensions);
            output.ModelWeight = mapper.Map<Weight_DTO>(input.ModelWeight);
            output.Name = input.Name;
            output.ServiceLifetime = input.ServiceLifetime;
            output.Since = input.Since;
            output.StringFields = input.StringFields?.Map<AssetModelAttributeString_DTO>(mapper).ToArray();
            output.TimeFields = input.TimeFields?.Map<AssetModelAttributeDatetime_DTO>(mapper).ToArray();
            output.Type = mapper.Map<AssetType_DTO>(input.Type);
            output.Updated = input.Updated;
            output.UpdatedBy = mapper.Map<User_DTO>(input.UpdatedBy);
            output.UpdateNotes = input.UpdateNotes;
            output.UsefulLifetime = input.UsefulLifetime;
            output.Uuid = input.Uuid;
            output.Warranty = input.Warranty;
            return output;
        }
    }
}
