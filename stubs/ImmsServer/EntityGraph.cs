// Stand-in for the maintenance server: walks the client's DTO graphs by reflection (new ids, contract ids, merges).
using System.Collections;
using System.Reflection;
using LordaLin.Imms.Client;

namespace ImmsServer;

/// <summary>Reflection over the DTO object graphs the client sends and the stand-in keeps.</summary>
public static class EntityGraph
{
    /// <summary>
    /// Calls visit on every DTO reachable from root (root first); references
    /// (referenceOnly) are visited but not entered.
    /// </summary>
    public static void Walk(object root, Action<EntityWithId_DTO> visit)
    {
        var seen = new HashSet<object>(ReferenceEqualityComparer.Instance);
        void Step(object value)
        {
            if (value is null || value is string || value.GetType().IsValueType || !seen.Add(value))
                return;
            if (value is IEnumerable items)
            {
                foreach (object item in items)
                    Step(item);
                return;
            }
            if (value is EntityWithId_DTO dto)
            {
                visit(dto);
                if (dto.ReferenceOnly)
                    return;
            }
            if (!IsDtoType(value.GetType()))
                return;
            foreach (PropertyInfo property in ReadableProperties(value.GetType()))
                Step(property.GetValue(value));
        }
        Step(root);
    }

    /// <summary>
    /// Contract ids the entity belongs to: its "contract", or the contracts listed in "contracts"
    /// (as contract DTOs or as links that hold a "contract").
    /// </summary>
    public static IEnumerable<long> ContractIds(object dto)
    {
        if (dto is Contract_DTO contract)
        {
            yield return contract.Id;
            yield break;
        }
        if (Get(dto, "Contract") is EntityWithId_DTO one)
            yield return one.Id;
        if (Get(dto, "Contracts") is IEnumerable many)
        {
            foreach (object item in many)
            {
                if (item is Contract_DTO c)
                    yield return c.Id;
                else if (item is not null && Get(item, "Contract") is EntityWithId_DTO linked)
                    yield return linked.Id;
            }
        }
    }

    /// <summary>Copies the values the client set (non-null, non-default) from source onto target; ids stay, and lists too unless lists.</summary>
    public static void Merge(object target, object source, bool lists = true)
    {
        foreach (PropertyInfo property in ReadableProperties(source.GetType()))
        {
            if (!property.CanWrite || property.Name is nameof(EntityWithId_DTO.Id) or nameof(EntityWithId_DTO.ClassCode)
                || !property.DeclaringType!.IsAssignableFrom(target.GetType()))
                continue;
            object value = property.GetValue(source);
            if (value is null || (!lists && value is IEnumerable and not string) || (property.PropertyType.IsValueType && value.Equals(Activator.CreateInstance(property.PropertyType))))
                continue;
            property.SetValue(target, value);
        }
    }

    /// <summary>The value of a public property by name, or null when the type has none.</summary>
    public static object Get(object target, string name) =>
        target.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance)?.GetValue(target);

    /// <summary>Adds item to the collection property name of target (created when null) if its type fits.</summary>
    public static bool AddTo(object target, string name, object item)
    {
        PropertyInfo property = target.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
        Type element = property?.PropertyType.GetInterfaces().Append(property.PropertyType)
            .FirstOrDefault(t => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(ICollection<>))?.GetGenericArguments()[0];
        if (element is null || !element.IsInstanceOfType(item))
            return false;
        object collection = property.GetValue(target);
        if (collection is null)
        {
            collection = Activator.CreateInstance(typeof(List<>).MakeGenericType(element));
            property.SetValue(target, collection);
        }
        if (collection is IList list)
        {
            if (!list.Contains(item))
                list.Add(item);
            return true;
        }
        typeof(ICollection<>).MakeGenericType(element).GetMethod("Add")!.Invoke(collection, [item]);
        return true;
    }

    private static bool IsDtoType(Type type) => type.Namespace?.StartsWith("LordaLin.Imms") == true;

    private static IEnumerable<PropertyInfo> ReadableProperties(Type type) =>
        type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanRead && p.GetIndexParameters().Length == 0);
}
