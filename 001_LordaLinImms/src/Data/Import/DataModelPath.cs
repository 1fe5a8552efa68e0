/*
 * Walks a graph of client objects depth-first and records for each node the chain of properties
 * that led to it. DataModelPath is an immutable list linked from leaf to root. DataModelWalker
 * extends it as it descends and hands each node with its path to a handler. The handler can stop
 * the whole walk by returning false.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace LordaLin.Imms.Data.Import;

public sealed class DataModelPath {
	public DataModelPath(Client.IClassCode value)
			:this(null, null, value) {
	}

	public DataModelPath(DataModelPath? parent, string? property, Client.IClassCode value) {
		Value = value;
		Parent = parent;
		Property = property;
	}

	public DataModelPath? Parent { get; }

	public string? Property { get; }

	public Client.IClassCode Value { get; }

	public DataModelPath Append(string property, Client.IClassCode value)
		=> new DataModelPath(this, property, value);

	/// <summary>
	/// Yields the leaf first and the root last.
	/// </summary>
	public IEnumerable<DataModelPath> Unwind() {
		for (DataModelPath? it = this; it != null; it = it.Parent) {
			yield return it;
		}
	}

	/// <summary>
	/// Builds root-first text. A root of type Root holding a Child under property Items prints
	/// "Root -&gt; Items: Child".
	/// </summary>
	public override string ToString() => string.Join(
		" -> ",
		Unwind().Reverse().Select(it => it.Property != null ? it.Property + ": " + it.Value.GetType().Name : it.Value.GetType().Name));
}

public static class DataModelWalker {
	private static readonly System.Collections.Concurrent.ConcurrentDictionary<Type, IList<PropertyInfo>> PropertyCache
			= new ();

	public static void Walk(Client.IClassCode value, Func<Client.IClassCode, DataModelPath, bool> handler) {
		ArgumentNullException.ThrowIfNull(value);
		ArgumentNullException.ThrowIfNull(handler);
		Walk(null, null, value, handler);
	}

	private static bool Walk(DataModelPath? path, string? property, Client.IClassCode value,
			Func<Client.IClassCode, DataModelPath, bool> handler) {
		// Only ancestors on the current path are checked. This breaks cycles, but an object
		// reached through two different branches is visited once per branch.
		if (path != null) {
			for (var it = path; it != null; it = it.Parent) {
				if (ReferenceEquals(it.Value, value)) {
					return true;
				}
			}
		}
		// The root gets a path with no property. The property is non-null whenever a parent path
		// exists.
		path = path?.Append(property!, value) ?? new DataModelPath(value);
		// A false from the handler skips this node's children and returns false up every level.
		if (!handler(value, path)) {
			return false;
		}
		foreach (var (childProp, child) in EnumerateRefs(value)) {
			if (!Walk(path, childProp, child, handler)) {
				return false;
			}
		}
		return true;
	}

	[RequiresUnreferencedCode("Uses reflection to access properties on runtime types")]
	private static IEnumerable<(string prop, Client.IClassCode value)> EnumerateRefs(Client.IClassCode value) {
		// The list of candidate properties is cached per runtime type. It holds properties typed
		// as IClassCode and generic types with a single IClassCode-compatible argument.
		var props = PropertyCache.GetOrAdd(value.GetType(), it => it.GetProperties()
			.Where(static p => {
				var t = p.PropertyType;
				if (typeof(Client.IClassCode).IsAssignableFrom(t)) {
					return true;
				}
				if (t.IsGenericType) {
					var args = t.GetGenericArguments();
					return args.Length == 1 && typeof(Client.IClassCode).IsAssignableFrom(args[0]);
				}
				return false;
			})
			.ToArray());
		foreach (var p in props) {
			// Null values match no case and are skipped. Every IClassCode element of a collection
			// is yielded under the collection's property name.
			switch (p.GetValue(value)) {
				case Client.IClassCode c:
					yield return (p.Name, c);
					break;
				case System.Collections.IEnumerable e:
					foreach (var it in e.Cast<object?>()) {
						if (it is Client.IClassCode c2) {
							yield return (p.Name, c2);
						}
					}
					break;
			}
		}
	}
}
