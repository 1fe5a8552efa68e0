using System.Diagnostics.CodeAnalysis;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Data;

#if MAPPER_INTERFACE_COPY // one-of-several copy: IMapper.cs holds the interface that Mapper implements
/// <summary>
/// Maps objects between registered type pairs and keeps a chain of mapping frames so nested and
/// circular object graphs can be followed.
/// </summary>
public interface IMapper
{

    IDictionary<string, object> Options { get; }

    MappingContext Context { get; }

    object Map(object input, object output, Type inputType, [DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.All)] Type outputType);

    object Map(object input, Type inputType, [DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.All)] Type outputType);

    TOutput Map<TInput, TOutput>(TInput input, TOutput output = default);

    TOutput Map<[DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.All)] TOutput>(object input);

    void Reset();
}

#endif
/// <summary>
/// Mapping functions are keyed by exact type pair. The first pair registered for an input type
/// becomes that type's default target when no output type is requested.
/// </summary>
public abstract class Mapper : IMapper
{

    public MappingContext Context { get; private set; }

    public IDictionary<string, object> Options { get; } = new Dictionary<string, object>();

    private readonly IDictionary<Type, ISet<TypePair>> typeMap;

    private readonly IDictionary<Type, TypePair> defaultTypeMap;

    private readonly IDictionary<TypePair, Func<object, object, IMapper, object>> mappings;

    protected Mapper()
    {
        typeMap = new Dictionary<Type, ISet<TypePair>>();
        defaultTypeMap = new Dictionary<Type, TypePair>();

        mappings = new Dictionary<TypePair, Func<object, object, IMapper, object>>();
    }

    public Mapper AddMapping<TInput, [DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.All)] TOutput>(Func<TInput, TOutput, IMapper, TOutput> mapping)
    {
        if (mapping == null)
            throw new ArgumentNullException("mapping");

        // The typed delegate is wrapped with casts. A registration under the wrong types fails
        // with InvalidCastException at map time, not here.
        return AddMapping(typeof(TInput), typeof(TOutput), (i, o, m) => mapping((TInput) i, (TOutput) o, m));
    }

    public Mapper AddMapping(Type inputType, [DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.All)] Type outputType, Func<object, object, IMapper, object> mapping)
    {
        if (inputType == null)
            throw new ArgumentNullException("inputType");
        if (outputType == null)
            throw new ArgumentNullException("outputType");
        if (mapping == null)
            throw new ArgumentNullException("mapping");

		var types = TypePair.Create(inputType, outputType);

		// Registering the same pair again replaces the earlier function.
		mappings[types] = mapping;

        typeMap.GetOrAdd(inputType, it => new HashSet<TypePair>()).Add(types);
        // TryAdd keeps the first registration as the default. A later pair for the same input
        // never replaces it.
        defaultTypeMap.TryAdd(inputType, types);

        return this;
    }

    public object Map(object input, object output, Type inputType, [DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.All)] Type outputType)
    {
        if (input == null)
            return null;

        return Map(input, output, TypePair.Create(inputType, outputType));
    }

    public object Map(object input, Type inputType, [DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.All)] Type outputType)
    {
        if (input == null)
            return null;

        return Map(input, null, TypePair.Create(inputType, outputType));
    }

    /// <summary>
    /// A null input returns default(TOutput) and no mapping runs.
    /// </summary>
    public TOutput Map<TInput, TOutput>(TInput input, TOutput output)
    {
        if (input == null)
            return default;

        return (TOutput) Map(input, output, TypePair.Create<TInput, TOutput>());
    }

    public TOutput Map<TInput, TOutput>(TInput input)
    {
        if (input == null)
            return default;

        return (TOutput) Map(input, null, TypePair.Create<TInput, TOutput>());
    }

    public TOutput Map<[DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.All)] TOutput>(object input)
    {
        if (input == null)
            return default;

        // The runtime input type is used, so a derived instance can hit a mapping registered for
        // its exact type before falling back to base types.
        return (TOutput) Map(input, null, TypePair.Create(input.GetType(), typeof(TOutput)));
    }

    public virtual void Reset()
    {
        // noop
    }

    /// <summary>
    /// The core mapping step. An existing output is reused, a new output is created only when none
    /// is found, and a context frame is pushed only for the mapping call itself.
    /// </summary>
    protected virtual object Map(object input, object output, TypePair types)
    {
        if (!types.InputType.IsInstanceOfType(input))
            throw new ArgumentException("input");
        if (output != null && types.OutputType != null && !types.OutputType.IsInstanceOfType(output))
            throw new ArgumentException("output");

        // The resolved pair may differ from the requested one, for example a base-type or default
        // mapping.
        var resolvedTypes = ResolveTypes(input, output, types);

        if (resolvedTypes == default)
        {
            var ctx = Context.Append(types, resolvedTypes, input, output);
            throw new MapperException(ctx, $"No mapping found for: {types.InputType} => {types.OutputType?.ToString() ?? "?"}");
        }

        var outputType = resolvedTypes.OutputType;

        // When the registered output type is not assignable to the requested one, the requested
        // type is created instead, so the cast in the generic overloads still succeeds.
        if (types.OutputType != null && !types.OutputType.IsAssignableFrom(outputType))
            outputType = types.OutputType;

        if (output == null)
        {
            // Reuses an output already produced for the same input and type higher up the chain.
            output = GetOutput(input, outputType);
            // intentionally don't count ref mappings as circular references. It's completely valid to be mapping to the same object multiple times
            if (output != null && IsRef(input))
                return output;
        }

        // circular referece prevention
        if (output != null && Context.Unwind().Any(it => it.Output == output || (IsRef(output) &&
                                                                                 it.Output.GetType() == output.GetType() &&
                                                                                 Equals(UniqueKey.Of(it.Output), UniqueKey.Of(output)))))
        {
            // The output is already being filled higher up the chain, so it is returned as is
            // instead of recursing forever. Objects for which IsRef returns true also match when
            // they have the same runtime type and UniqueKey.
            return output;
        }

        if (output == null)
        {
            try
            {
                output = NewOutput(input, outputType);
            }
            catch (Exception ex)
            {
                // The context is built for the error only. Context itself is not changed until
                // construction succeeds, so no frame leaks on failure.
                var ctx = Context.Append(types, resolvedTypes, input, output);
                throw new MapperException(ctx, ex.Message, ex);
            }
        }

        // Push before running the mapping so nested calls can see this frame for reuse and cycle
        // checks. The finally block always pops it.
        Context = Context.Append(types, resolvedTypes, input, output);
        try
        {
            // This fallback applies only when IsRef returns true for the input. It picks any
            // mapping for the input's type chain whose output type is a base of the requested
            // output.
            if (!mappings.TryGetValue(resolvedTypes, out var mapping) && IsRef(input))
            {
                TypePair fallback = types.OutputType == null
                    ? default
                    : GetAllTypes(types.InputType)
                        .FirstOrDefault(it => it.OutputType.IsAssignableFrom(types.OutputType));
                if (fallback != default)
                {
                    // Example: with only Asset => BaseDto registered, a ref Asset mapped to
                    // DerivedDto uses that mapping.
                    mapping = mappings[fallback];
                }
            }

            if (mapping == null)
                throw new NotSupportedException($"{resolvedTypes.InputType} => {resolvedTypes.OutputType}");

            return ExecuteMapping(mapping, input, output);
        }
        finally
        {
            Context = Context.Parent;
        }
    }

    /// <summary>
    /// Lookup order is exact pair, then the input's default target when no output is given, then
    /// the first registered pair up the input's base-type chain whose output fits.
    /// </summary>
    protected virtual TypePair ResolveTypes(object input, object output, TypePair types)
    {
        if (mappings.ContainsKey(types))
            return types;

        if (types.OutputType == null)
            return defaultTypeMap.GetOrDefault(types.InputType);

        var resolved = GetAllTypes(types.InputType).FirstOrDefault(it => types.OutputType.IsAssignableFrom(it.OutputType));
        if (resolved == default && IsRef(input) &&
            GetAllTypes(types.InputType).Any(it => it.OutputType.IsAssignableFrom(types.OutputType)))
            return types;

        return resolved;
    }

    protected virtual object GetOutput(object input, [DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.All)] Type outputType)
    {
        return Context.Unwind().FirstOrDefault(it => it.Input == input && it.ResolvedTypes.OutputType == outputType)?.Output;
    }

    protected virtual bool IsRef(object input)
    {
        return false;
    }

    /// <summary>
    /// Requires a public parameterless constructor. Any exception is wrapped in MapperException by
    /// the caller.
    /// </summary>
    protected virtual object NewOutput(object input, [DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.All)] Type outputType)
    {
        return Activator.CreateInstance(outputType);
    }

    protected virtual object ExecuteMapping(Func<object, object, IMapper, object> mapping, object input, object output)
    {
        return mapping(input, output, this);
    }

    // used for inheritance. we want to prefer the more specific types
    protected IEnumerable<TypePair> GetAllTypes(Type inputType)
    {
        var next = inputType;
        while (next != null)
        {
            if (typeMap.TryGetValue(next, out var set))
            {
                foreach (var it in set)
                    yield return it;
            }
            next = next.BaseType;
        }
    }
}

public class MapperException : Exception
{
    public MappingContext Context { get; }

    public MapperException(MappingContext context, string message, Exception innerException = null) : base(message, innerException)
    {
        Context = context;
    }
}

public readonly struct TypePair : IEquatable<TypePair>
{
    public Type InputType { get; }

    [DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.All)] 
    public Type OutputType { get; }

    private TypePair(Type inputType, [DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.All)] Type outputType)
    {
        InputType = inputType;
        OutputType = outputType;
    }

    public bool Equals(TypePair other)
    {
        return InputType == other.InputType && OutputType == other.OutputType;
    }

    public override bool Equals(object obj)
    {
        return obj is TypePair && Equals((TypePair)obj);
    }

    public override int GetHashCode()
    {
        // Either type may be null, for example an unspecified output type. Null hashes as 0.
        return ((InputType?.GetHashCode() ?? 0)*397) ^ (OutputType?.GetHashCode() ?? 0);
    }

    public static bool operator ==(TypePair left, TypePair right)
    {
        return left.Equals(right);
    }

    public static bool operator !=(TypePair left, TypePair right)
    {
        return !left.Equals(right);
    }

    public static TypePair Create(Type inputType, [DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.All)] Type outputType)
    {
        return new(inputType, outputType);
    }

    public static TypePair Create<TInput, [DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.All)] TOutput>()
    {
        return new(typeof(TInput), typeof(TOutput));
    }
}
