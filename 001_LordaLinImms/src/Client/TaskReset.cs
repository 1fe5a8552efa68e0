/*
 * Abstract edit action for any Task_DTO type; subclasses may override the virtual PreserveTaskData
 * flag.
 */
#nullable disable

using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
	public abstract class TaskReset<T> : EntityEditAction<T> where T : Task_DTO
	{
		[JsonPropertyName ("preserveTaskData")]
		public virtual bool PreserveTaskData { get; set; }
	}
}
