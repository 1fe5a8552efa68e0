/*
 * One immutable frame of the mapper's chain: the requested and resolved type pairs, the input and
 * output, and the enclosing frame, which is null at the root.
 */
namespace LordaLin.Imms.Data;

public sealed class MappingContext
{
	public TypePair Types { get; }

	public TypePair ResolvedTypes { get; }

	public object Input { get; }

	public object Output { get; }

	public MappingContext Parent { get; }

	public MappingContext(TypePair types, TypePair resolvedTypes, object input, object output, MappingContext parent = null)
	{
		Types = types;
		ResolvedTypes = resolvedTypes;
		Input = input;
		Output = output;
		Parent = parent;
	}
}
