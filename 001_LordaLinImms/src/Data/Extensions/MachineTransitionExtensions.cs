/*
 * Turns a machine transition into WorkflowListModel's TransitionModel, copying id, name and the
 * target's id; Target must be loaded, since its Id is read directly.
 */
using LordaLin.Imms.Data.Entities;
using static LordaLin.Imms.Models.WorkflowListModel;

namespace LordaLin.Imms.Data.Extensions;

public static class MachineTransitionExtensions
{
    public static TransitionModel ToTransitionModel(this MachineTransition transition, bool isActive = false)
    {
        return new TransitionModel()
        {
            Id = transition.Id,
            Name = transition.Name,
            TargetId = transition.Target.Id,
            IsActive = isActive
        };
    }
}
