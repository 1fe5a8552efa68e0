/*
 * Copies state machine transitions between the entity and the DTO. After EntityWithIdMapper fills
 * the id members, the flags and the name are copied directly. The machine, permission, source
 * state, target state and undo transition references are each mapped through the mapper.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static class MachineTransitionMapper
{
	internal static MachineTransition Map(MachineTransition_DTO input, MachineTransition output, IMapper mapper)
	{
		_ = EntityWithIdMapper.Map(input, output, mapper);
		output.Disabled = input.Disabled;
		output.Machine = mapper.Map<EntityStateMachine>(input.Machine);
		output.Name = input.Name;
		output.Permission = mapper.Map<Permission>(input.Permission);
		output.Rebuild = input.Rebuild;
		output.Source = mapper.Map<EntityState>(input.Source);
		output.Target = mapper.Map<EntityState>(input.Target);
		output.Undo = input.Undo;
		// UndoTransition refers to another transition, so the mapper is asked for a
		// MachineTransition again while this one is still being filled. It is requested as
		// nullable, so a transition without an undo keeps null.
		output.UndoTransition = mapper.Map<MachineTransition?>(input.UndoTransition);

		return output;
	}

	internal static MachineTransition_DTO Map(MachineTransition input, MachineTransition_DTO output, IMapper mapper)
	{
		_ = EntityWithIdMapper.Map(input, output, mapper);
		output.Disabled = input.Disabled;
		output.Machine = mapper.Map<EntityStateMachine_DTO>(input.Machine);
		output.Name = input.Name;
		output.Permission = mapper.Map<Permission_DTO?>(input.Permission);
		output.Rebuild = input.Rebuild;
		output.Source = mapper.Map<EntityState_DTO>(input.Source);
		output.Target = mapper.Map<EntityState_DTO>(input.Target);
		output.Undo = input.Undo;
		output.UndoTransition = mapper.Map<MachineTransition_DTO?>(input.UndoTransition);

		return output;
	}
}
