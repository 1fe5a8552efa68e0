using LordaLin.Imms.Actions;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using static LordaLin.Imms.Models.WorkflowListModel;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.Actions
{
	public abstract class FormTaskEntityAction : BaseAction
	{
		/// <summary>
		/// Returns the link-driven task templates the item may still add; an empty result comes
		/// back when there is no template, no state, or no matching link.
		/// </summary>
		protected async Task<ICollection<OptionalTaskTemplateModel>> GetOptionalTasksAsync(DbContext dc,
			IEnumerable<FormTask> formTasks,
			IEnumerable<EntityState> states,
			TaskSetTemplate taskSetTemplate,
			CancellationToken ct)
		{
			if (taskSetTemplate == null)
			{
				return ArraySegment<OptionalTaskTemplateModel>.Empty;
			}

			HashSet<long> stateIds = states.Select(it => it.Id).ToHashSet();
			if (stateIds.Count == 0)
			{
				return ArraySegment<OptionalTaskTemplateModel>.Empty;
			}

			IQueryable<TaskSetEntityStateTaskTemplateLink> t =
				dc.Set<TaskSetEntityStateTaskTemplateLink>().GetTaskSetTaskTemplateLinks([taskSetTemplate.Id]);
			// Only links whose scope state is one of the item's current states count, so a task
			// appears only while the item sits in a state that offers it.
			List<TaskSetEntityStateTaskTemplateLink> taskSetTemplateLinks = await t
				.Where(it => stateIds.Contains(it.TaskSetEntityState.ScopeState.Id))
				.AsNoTrackingWithIdentityResolution()
				.ToListAsync(cancellationToken: ct);

			if (taskSetTemplateLinks.Count == 0)
			{
				return ArraySegment<OptionalTaskTemplateModel>.Empty;
			}

			HashSet<long> taskTemplateIds = taskSetTemplateLinks.Select(it => it.TaskTemplate.Id).ToHashSet();

			if (taskTemplateIds.Count == 0)
			{
				return ArraySegment<OptionalTaskTemplateModel>.Empty;
			}

			// Templates are fetched with their current form so the form type can be read; a link
			// whose template is missing here still yields a model with form type None.
			Dictionary<long, FormTaskTemplate> taskTemplates = await dc.Set<FormTaskTemplate>()
				.Where(it => taskTemplateIds.Contains(it.Id))
				.Include(it => it.Form)
				.ThenInclude(it => it.Current)
				.AsNoTrackingWithIdentityResolution()
				.ToDictionaryAsync(it => it.Id, ct);

			List<FormTask> existingTasks = formTasks.ToList();
			List<OptionalTaskTemplateModel> optionalTasks = [];

			foreach (TaskSetEntityStateTaskTemplateLink link in taskSetTemplateLinks)
			{
				if (ShouldIncludeAsOptionalTask(link, existingTasks))
				{
					optionalTasks.Add(CreateOptionalTaskModel(link, taskTemplates));
				}
			}

			return optionalTasks;
		}

		/// <summary>
		/// Subclasses return true to let a repeating task show even while an earlier copy of it is
		/// incomplete.
		/// </summary>
		protected virtual bool ShouldAllowUnlimitedRepeating(ImmsTaskTemplate taskTemplate)
		{
			return false;
		}

		protected bool ShouldIncludeAsOptionalTask(TaskSetEntityStateTaskTemplateLink link, List<FormTask> existingTasks)
		{
			// If we have [optional] and not repeating we only need to be in the side-bar if it has not yet been created. To do this we
			// need to check if we have any existing tasks already for this optional task. If we do already then we are done, if we don't
			// we need to display it in the side bar.
			long taskTemplateId = link.TaskTemplate.Id;
			if (link is { Optional: true, Repeating: false })
			{
				return existingTasks.All(formTask => formTask.TaskTemplate.Id != taskTemplateId);
			}

			// Likewise, if if we have [repeating], we always look at the last formTask for the task type and see if it is complete - we
			// always allow our most recent thing to be repeated, but if it is not complete then we need to keep it until it is.
			return link.Repeating && 
			       existingTasks.All(formTask => (formTask.TaskTemplate.Id != taskTemplateId 
			                                      || ShouldAllowUnlimitedRepeating(link.TaskTemplate)) 
			                                     || formTask.IsCompleted);
		}

		/// <summary>
		/// Template description falls back to an empty string so the model never carries a null
		/// description.
		/// </summary>
		private static OptionalTaskTemplateModel CreateOptionalTaskModel(TaskSetEntityStateTaskTemplateLink link, Dictionary<long, FormTaskTemplate> taskTemplates)
		{
			WorkFormType workFormType = WorkFormType.None;
			if (taskTemplates.TryGetValue(link.TaskTemplate.Id, out FormTaskTemplate? taskTemplate))
			{
				workFormType = taskTemplate.Form?.Current?.FormType() ?? WorkFormType.None;
			}

			return new OptionalTaskTemplateModel
			{
				Id = link.TaskTemplate.Id,
				Name = link.TaskTemplate.Name,
				Description = link.TaskTemplate.Description ?? string.Empty,
				Properties = link.Properties,
				FormType = workFormType,
				SetTemplateId = link.TaskSetEntityState.TaskSetTemplate.Id
			};
		}
	}
}
