/*
 * Maps task objects between the client DTO and the entity both ways. TaskMapper handles the
 * inherited task fields, then related objects, activities and the Wts links are converted through
 * the shared mapper, while the comment, device build id and model version are copied directly.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;
using System.Linq;

namespace LordaLin.Imms.Data.Mappers;

internal static class ImmsTaskMapper
{
	internal static ImmsTask Map(ImmsTask_DTO input, ImmsTask output, IMapper mapper)
	{
		TaskMapper.Map(input, output, mapper);

		output.Activities = input.Activities?.Map<Activity>(mapper).ToObservableHashSet();
		output.Asset = mapper.Map<Asset>(input.Asset);
		output.Comment = input.Comment;
		output.Device = mapper.Map<Device>(input.Device);
		output.DeviceBuildId = input.DeviceBuildId;
		// The DTO spells this property FollowupSR and the entity spells it FollowupSr, so both
		// directions pair them explicitly.
		output.FollowupSr = mapper.Map<SR>(input.FollowupSR);
		output.Location = mapper.Map<Location>(input.Location);
		output.ReferencedModelVersion = input.ReferencedModelVersion;
		output.Sr = mapper.Map<SR>(input.Sr);
		// Wts maps element by element to TaskWT, and a null list stays null.
		output.Wts = input.Wts?.Map<TaskWT>(mapper).ToObservableHashSet();

		return output;
	}

	internal static ImmsTask_DTO Map(ImmsTask input, ImmsTask_DTO output, IMapper mapper)
	{
		TaskMapper.Map(input, output, mapper);

		output.Activities = input.Activities?.Map<Activity_DTO>(mapper).ToArray();
		output.Asset = mapper.Map<Asset_DTO>(input.Asset);
		output.Comment = input.Comment;
		output.Device = mapper.Map<Device_DTO>(input.Device);
		output.DeviceBuildId = input.DeviceBuildId;
		output.FollowupSR = mapper.Map<SR_DTO>(input.FollowupSr);
		output.Location = mapper.Map<Location_DTO>(input.Location);
		output.ReferencedModelVersion = input.ReferencedModelVersion;
		output.Sr = mapper.Map<SR_DTO>(input.Sr);
		output.Wts = input.Wts?.Map<TaskWT_DTO>(mapper).ToArray();

		return output;
	}
}
