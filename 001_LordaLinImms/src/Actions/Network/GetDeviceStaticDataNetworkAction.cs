/*
 * Lists the device metadata entity names that the inherited static-data action works with. One
 * entity is kept out of the main list and returned separately as a special-handling entity.
 */
using LordaLin.Imms.Client;
using System.Collections.Immutable;

namespace LordaLin.Imms.Actions.Network;

public sealed class GetDeviceStaticDataNetworkAction
	: AbstractStaticDataNetworkAction
{
	protected override ImmutableArray<string> Entities()
	{
		return [
			MetadataEntities.Contract,
			MetadataEntities.DeviceAttribute,
			MetadataEntities.DeviceLinkType,
			MetadataEntities.DeviceState,
			MetadataEntities.DeviceStateMachine,
			MetadataEntities.DeviceType,
			MetadataEntities.DeviceTypeAttribute
		];
	}

	/// <summary>
	/// Only this entity is returned here, apart from the seven in Entities().
	/// </summary>
	protected override ImmutableArray<string> SpecialHandlingEntities()
	{
		return [
			MetadataEntities.DeviceTypeAttributeStateBehavior
		];
	}
}
