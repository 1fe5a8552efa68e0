using DbUp.Engine;
using DbUp.Engine.Transactions;
using DbUp.ScriptProviders;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Data;

/// <summary>
/// A wrapper around an <see cref="EmbeddedScriptProvider"/> that also loads scripts from executable code classes
/// in the same assembly.
/// </summary>
public sealed class CustomEmbeddedScriptAndCodeProvider : IScriptProvider
{
    #region Fields

    /// <summary> The provider used to load scripts from the assembly. </summary>
    private readonly EmbeddedScriptProvider embeddedScriptProvider;
    /// <summary> The assembly containing the scripts. </summary>
    private readonly Assembly assembly;
    /// <summary> The filter applied to all scripts by name. Uses the code script filter when one is given. </summary>
    private readonly Func<string, bool> filter;
    /// <summary> Options for how to convert codescripts into SQL. </summary>
    private readonly SqlScriptOptions sqlScriptOptions;
    /// <summary> Service factory to create instances of script types. </summary>
    private readonly IServiceFactory serviceFactory;

    #endregion

    #region Constructors

    /// <summary>
    /// Initialize a new instance of the <see cref="CustomEmbeddedScriptAndCodeProvider"/> class that loads embedded .sql scripts and code scripts from this assembly.
    /// </summary>
    /// <param name="serviceFactory"> Service factory to create instances of script types. </param>
    public CustomEmbeddedScriptAndCodeProvider(IServiceFactory serviceFactory)
        : this(serviceFactory, typeof(CustomEmbeddedScriptAndCodeProvider).Assembly, it => it.EndsWith(".sql", StringComparison.OrdinalIgnoreCase), it => true, new SqlScriptOptions())
    {
    }
    /// <summary>
    /// Initialize a new instance of the <see cref="CustomEmbeddedScriptAndCodeProvider"/> class that loads embedded SQL scripts and code scripts, ordered by name.
    /// </summary>
    /// <param name="serviceFactory"> Service factory to create instances of script types. </param>
    /// <param name="assembly">The assembly to inspect</param>
    /// <param name="filter">The filter to use in determining which is included as embedded SQL script.</param>
    /// <param name="codeScriptFilter">The filter to use in determining which is included as executable code script. If null, uses <paramref name="filter"/>.</param>
    /// <param name="sqlScriptOptions">SQL Script options to be used to wrap scripts in C# code, which is where pre/post SQL actions can be defined.</param>
    public CustomEmbeddedScriptAndCodeProvider(IServiceFactory serviceFactory, Assembly assembly, Func<string, bool> filter, Func<string, bool> codeScriptFilter, SqlScriptOptions sqlScriptOptions)
    {
        // A null factory is rejected here, because it is only used later when the lazy code
        // scripts are materialised, and a null would fail far from the cause.
        this.serviceFactory = serviceFactory ?? throw new ArgumentNullException(nameof(serviceFactory));
        this.assembly = assembly;
        // The code-script filter, when given, replaces the SQL filter for the final pass over both
        // SQL and code scripts, so SQL scripts must also pass it or they are dropped. The SQL
        // filter still gates the embedded provider below.
        this.filter = codeScriptFilter ?? filter;
        this.sqlScriptOptions = sqlScriptOptions;
        this.embeddedScriptProvider = new EmbeddedScriptProvider(assembly, filter);
    }

    #endregion

    #region Methods

    /// <inheritdoc />
    public IEnumerable<SqlScript> GetScripts(IConnectionManager connectionManager)
    {
        // Sorting by name across both sources sets one run order, so a code script runs between
        // SQL scripts according to its generated name. ToArray fixes the list before DbUp
        // enumerates it.
        return embeddedScriptProvider
                .GetScripts(connectionManager)
                .Concat(ScriptsFromScriptClasses(connectionManager))
                .Where(script => this.filter(script.Name))
                .OrderBy(script => script.Name)
                .ToArray();
    }

    /// <summary>
    /// Runs inside a managed connection so that every script's command factory is tied to DbUp's
    /// connection and transaction.
    /// </summary>
    private IEnumerable<SqlScript> ScriptsFromScriptClasses(IConnectionManager connectionManager)
    {
        return connectionManager.ExecuteCommandsWithManagedConnection(dbCommandFactory =>
        {
            // The name drops the first character of the type name, so a class prefixed with one
            // letter sorts beside SQL files named without it. A type name of one character yields
            // an empty name part.
            var scripts =
                (from type in assembly.GetTypes()
                 where typeof(IScript).IsAssignableFrom(type) && type.IsClass && !type.IsAbstract
                 select (SqlScript)new LazySqlScript(type.Namespace + "." + type.Name.Substring(1) + ".cs", sqlScriptOptions, () =>
                        ((IScript)serviceFactory.GetService(type))
                             .ProvideScript(dbCommandFactory)))
                 .ToArray();

            // Each LazySqlScript only resolves its class from the service factory when its
            // contents are read, so construction failures surface while the script is being run,
            // not while it is listed.
            return scripts;
        });
    }

    #endregion
}
