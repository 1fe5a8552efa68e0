using System.Reflection;

namespace LordaLin.Imms.Data;

public sealed partial class DataMapper
{
    /// <summary>
    /// Registers every mapper of LordaLin.Imms.Data.Mappers: each non-generic
    /// Map(input, output, IMapper) as a mapping of its two parameter types, and each
    /// MapCompositeKey(input, MappingContext) for the output type that the same mapper maps that
    /// input to. Mappers go in name order and their methods in declaration order, so the first Map
    /// of a mapper for an input type is that type's default target. Generic Map methods are
    /// helpers that the concrete mappers call, not registrations.
    /// </summary>
    private void InitializeMappings()
    {
        const BindingFlags flags = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        var mapperTypes = typeof(DataMapper).Assembly.GetTypes()
            .Where(it => it.Namespace == typeof(Mappers.EntityWithIdMapper).Namespace && it.IsAbstract && it.IsSealed)
            .OrderBy(it => it.FullName, StringComparer.Ordinal);
        foreach (var mapperType in mapperTypes)
        {
            var methods = mapperType.GetMethods(flags)
                .Where(it => !it.IsGenericMethodDefinition)
                .OrderBy(it => it.MetadataToken)
                .ToList();
            var outputTypes = new Dictionary<Type, Type>();
            foreach (var method in methods.Where(it => it.Name == "Map"))
            {
                var parameters = method.GetParameters();
                if (parameters.Length != 3 || parameters[2].ParameterType != typeof(IMapper))
                    continue;
                var map = method;
                AddMapping(parameters[0].ParameterType, parameters[1].ParameterType,
                    (i, o, m) => map.Invoke(null, BindingFlags.DoNotWrapExceptions, null, [i, o, m], null));
                outputTypes.TryAdd(parameters[0].ParameterType, parameters[1].ParameterType);
            }
            foreach (var method in methods.Where(it => it.Name == "MapCompositeKey"))
            {
                var parameters = method.GetParameters();
                if (parameters.Length != 2 || !outputTypes.TryGetValue(parameters[0].ParameterType, out var outputType))
                    continue;
                var map = method;
                AddCompositeKeyMapping(parameters[0].ParameterType, outputType,
                    (i, ctx) => map.Invoke(null, BindingFlags.DoNotWrapExceptions, null, [i, ctx], null));
            }
        }
    }
}
