/*
 * Builds a new TDto that carries only the Id of the given one and is flagged ReferenceOnly. All
 * other members keep the values that new TDto() gives them.
 */
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data;

public static class ModelIdExtensions
{
	public static TDto ToRefOnly<TDto>(this TDto dto, bool validateId = false) where TDto : IModelId, new()
	{
		if (dto == null)
			throw new ArgumentNullException(nameof(dto));

		var refOnly = new TDto();
		// The Id check runs only when validateId is true. Otherwise a zero or negative Id is
		// copied as is.
		if (validateId && dto.Id <= 0)
			throw new ArgumentException("dto.Id");

		refOnly.Id = dto.Id;
		refOnly.ReferenceOnly = true;
		return refOnly;
	}
}
