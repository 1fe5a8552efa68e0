/*
 * Maps tree-shaped objects between the DTO and the entity for any node type whose generic
 * parameter names the type itself, so one pair of methods serves every hierarchy. Each direction
 * first copies the id fields through EntityWithIdMapper. It then converts the children, parent and
 * materialized path through the shared mapper, and copies names, sort keys, the disabled flag and
 * the uuid as they are.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;
using System.Linq;

namespace LordaLin.Imms.Data.Mappers;

internal static class HierarchicalObjectMapper
{
	internal static HierarchicalObject<TEntity> Map<TDto, TEntity>(HierarchicalObject_DTO<TDto> input, HierarchicalObject<TEntity> output, IMapper mapper)
		where TDto : HierarchicalObject_DTO<TDto>
		where TEntity : HierarchicalObject<TEntity>
	{
		EntityWithIdMapper.Map(input, output, mapper);

		// A null child list stays null rather than becoming empty. Otherwise each child is mapped
		// to the node type and collected into an observable hash set.
		output.Children = input.Children?.Map<TEntity>(mapper).ToObservableHashSet();
		output.ChildrenCount = input.ChildrenCount;
		output.Description = input.Description;
		output.Disabled = input.Disabled;
		output.FullPathName = input.FullPathName;
		// The output's current path is passed to the mapper as the destination, whereas the
		// reverse direction passes only the source.
		output.MaterializedPath = mapper.Map(input.MaterializedPath, output.MaterializedPath);
		output.Name = input.Name;
		output.Parent = mapper.Map<TEntity>(input.Parent);
		output.SortFullPathName = input.SortFullPathName;
		output.SortName = input.SortName;
		output.Uuid = input.Uuid;

		return output;
	}

	internal static HierarchicalObject_DTO<TDto> Map<TEntity, TDto>(HierarchicalObject<TEntity> input, HierarchicalObject_DTO<TDto> output, IMapper mapper)
		where TEntity : HierarchicalObject<TEntity>
		where TDto : HierarchicalObject_DTO<TDto>
	{
		EntityWithIdMapper.Map(input, output, mapper);

		// On the DTO side the children become an array instead of a set, and a null list stays
		// null.
		output.Children = input.Children?.Map<TDto>(mapper).ToArray();
		output.ChildrenCount = input.ChildrenCount;
		output.Description = input.Description;
		output.Disabled = input.Disabled;
		output.FullPathName = input.FullPathName;
		output.MaterializedPath = mapper.Map<MaterializedPath_DTO>(input.MaterializedPath);
		output.Name = input.Name;
		output.Parent = mapper.Map<TDto>(input.Parent);
		output.SortFullPathName = input.SortFullPathName;
		output.SortName = input.SortName;
		output.Uuid = input.Uuid;

		return output;
	}
}
