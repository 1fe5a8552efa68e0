/*
 * Converts instance-wide settings between the InstanceSetting_MDTO transfer shape and the
 * InstanceSetting entity, in both directions, filling and returning the output object the caller
 * supplies. Each direction first lets DataEntityMapper fill the shared base members. It then
 * copies scalars and hands each nested settings block to the IMapper, passing the output's current
 * block as the destination. Inbound, nullable flags collapse to plain booleans with per-flag
 * defaults, and the preload URL goes through TrustedServerUriPolicy. Outbound, values are copied
 * across as they are.
 */
namespace LordaLin.Imms.Data.Mappers;

using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Utilities;

internal static class InstanceSettingMapper
{
	internal static InstanceSetting Map( InstanceSetting_MDTO input, InstanceSetting output, IMapper mapper )
	{
		DataEntityMapper.Map( input, output, mapper );

		// `is true` turns both null and false into false, so a flag missing from the transfer
		// object ends up off.
		output.AllowGeolocation = input.AllowGeolocation is true;
		// Unlike the other flags, null counts as true here: null gives true, true gives true and
		// false gives false, so job numbers stay enabled unless the transfer object says false.
		output.AllowJobNumbers = input.AllowJobNumbers is null or true;
		output.AllowSrDescription = input.AllowSrDescription is true;
		output.RequireTaskStatusReason = input.RequireTaskStatusReason is true;
		// The `!` operators only silence nullable warnings at compile time, so a null block is
		// handed to the mapper without any check here.
		output.FeedbackSetting = mapper.Map<InstanceSettingFeedbackSetting_MDTO, FeedbackSetting>( input.FeedbackSetting!, output.FeedbackSetting! );
		output.AssetSetting = mapper.Map<InstanceSettingAssetSetting_MDTO, AssetSetting>( input.AssetSetting!, output.AssetSetting! );
		output.AutodeskClientId = input.AutodeskClientId;
		output.DeviceSetting = mapper.Map<InstanceSettingDeviceSetting_MDTO, DeviceSetting>( input.DeviceSetting!, output.DeviceSetting! );
		output.RulesOfBehaviorSetting = mapper.Map<InstanceSettingRulesOfBehaviorSetting_MDTO, RulesOfBehaviorSetting>( input.RulesOfBehavior!, output.RulesOfBehaviorSetting! );
		// Note the name differences between the two shapes: FileType and FileTypes here, and
		// likewise Fouo and FouoSetting, RulesOfBehavior and RulesOfBehaviorSetting, and
		// UseNewSRCreate and UseNewSrCreate.
		output.FileTypes = mapper.Map<InstanceSettingFileTypeSetting_MDTO, FileTypeSetting>( input.FileType, output.FileTypes );
		output.FouoSetting = mapper.Map<InstanceSettingFOUOSetting_MDTO, FouoSetting>( input.Fouo, output.FouoSetting );
		output.LotoSrCategories = input.LotoSrCategories;
		output.MicrosoftClientId = input.MicrosoftClientId;
		output.MicrosoftTenant = input.MicrosoftTenant;
		// The incoming URL is not copied directly; whatever TrustedServerUriPolicy returns for it
		// is stored. The outbound method copies that stored value back unchanged.
		output.PreloadServerUrl = TrustedServerUriPolicy.GetValidatedPreloadServerUrlOrNull( input.PreloadServerUrl );
		output.ShowPerCategoryCaseScreens = input.ShowPerCategoryCaseScreens;
		output.AssetModelLifetimeUsefulHours = input.AssetModelLifetimeUsefulHours;
		output.AssetModelLifetimeServiceHours = input.AssetModelLifetimeServiceHours;
		output.UseNewSrCreate = input.UseNewSRCreate is true;

		return output;
	}

	/// <summary>
	/// Outbound, the booleans are copied straight across, so the defaults applied on the way in are
	/// what the transfer object gets back.
	/// </summary>
	internal static InstanceSetting_MDTO Map( InstanceSetting input, InstanceSetting_MDTO output, IMapper mapper )
	{
		DataEntityMapper.Map( input, output, mapper );

		output.AllowGeolocation = input.AllowGeolocation;
		output.AllowJobNumbers = input.AllowJobNumbers;
		output.AllowSrDescription = input.AllowSrDescription;
		output.RequireTaskStatusReason = input.RequireTaskStatusReason;
		output.FeedbackSetting = mapper.Map<FeedbackSetting, InstanceSettingFeedbackSetting_MDTO>( input.FeedbackSetting!, output.FeedbackSetting );
		output.AssetSetting = mapper.Map<AssetSetting, InstanceSettingAssetSetting_MDTO>( input.AssetSetting!, output.AssetSetting );
		output.AutodeskClientId = input.AutodeskClientId;
		output.DeviceSetting = mapper.Map<DeviceSetting, InstanceSettingDeviceSetting_MDTO>( input.DeviceSetting!, output.DeviceSetting );
		output.RulesOfBehavior = mapper.Map<RulesOfBehaviorSetting, InstanceSettingRulesOfBehaviorSetting_MDTO>( input.RulesOfBehaviorSetting!, output.RulesOfBehavior );
		output.FileType = mapper.Map<FileTypeSetting, InstanceSettingFileTypeSetting_MDTO>( input.FileTypes, output.FileType );
		output.Fouo = mapper.Map<FouoSetting, InstanceSettingFOUOSetting_MDTO>( input.FouoSetting, output.Fouo );
		output.LotoSrCategories = input.LotoSrCategories;
		output.MicrosoftClientId = input.MicrosoftClientId;
		output.MicrosoftTenant = input.MicrosoftTenant;
		output.PreloadServerUrl = input.PreloadServerUrl;
		output.ShowPerCategoryCaseScreens = input.ShowPerCategoryCaseScreens;
		output.AssetModelLifetimeUsefulHours = input.AssetModelLifetimeUsefulHours;
		output.AssetModelLifetimeServiceHours = input.AssetModelLifetimeServiceHours;
		output.UseNewSRCreate = input.UseNewSrCreate;

		return output;
	}
}
