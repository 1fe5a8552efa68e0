/*
 * Translates initial device issue records between the DTO and the entity in both directions.
 * DeviceIssueBaseMapper copies the fields shared by device issues. The cause, linked device issue
 * and resolution are then converted through the shared mapper, and the symptom list is mapped item
 * by item.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;
using System.Linq;

namespace LordaLin.Imms.Data.Mappers;

internal static class InitialDeviceIssueMapper
{
	internal static InitialDeviceIssue Map(InitialDeviceIssue_DTO input, InitialDeviceIssue output, IMapper mapper)
	{
		DeviceIssueBaseMapper.Map(input, output, mapper);

		output.Cause = mapper.Map<ProblemCause>(input.Cause);
		output.DeviceIssue = mapper.Map<DeviceIssue>(input.DeviceIssue);
		output.Resolution = mapper.Map<Resolution>(input.Resolution);
		// Null symptoms stay null. Otherwise each becomes an SRInitialSymptom in an observable
		// hash set, and the DTO direction yields an array.
		output.Symptoms = input.Symptoms?.Map<SRInitialSymptom>(mapper).ToObservableHashSet();

		return output;
	}

	internal static InitialDeviceIssue_DTO Map(InitialDeviceIssue input, InitialDeviceIssue_DTO output, IMapper mapper)
	{
		DeviceIssueBaseMapper.Map(input, output, mapper);

		output.Cause = mapper.Map<ProblemCause_DTO>(input.Cause);
		output.DeviceIssue = mapper.Map<DeviceIssue_DTO>(input.DeviceIssue);
		output.Resolution = mapper.Map<Resolution_DTO>(input.Resolution);
		output.Symptoms = input.Symptoms?.Map<SRInitialSymptom_DTO>(mapper).ToArray();

		return output;
	}
}
