/*
 * Describes a queued case edit by the edited entity's name and id; a missing action or entity
 * leaves those parts of the text blank.
 */
using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Utilities;
using FluentValidation;

namespace LordaLin.Imms.Actions
{
	public sealed class EditCaseSnapshot : CaseUpdateSnapshot<SREdit>
	{
		public override string Description
		{
			get => $"Edit Case: {Action?.Entity?.Name} with ID: {Action?.Entity?.Id}";
		}

	}
}
