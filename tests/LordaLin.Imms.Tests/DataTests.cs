/*
 * Builds an in-memory SQLite database from the core's embedded migration scripts and checks what
 * that schema does by itself, then checks two entity-to-client-record mappings through DataMapper.
 * CreateSchema must run on an opened connection before any row is written. Execute and
 * SearchAssets are thin command helpers the schema tests use to insert, update and delete rows and
 * to read back the full-text index. The mapping tests need no database.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Utilities.DataLoader;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore.ChangeTracking;

namespace LordaLin.Imms.Tests;

public class DataTests
{
    /// <summary>The schema scripts the core embeds for DbUp, in the order DbUp runs them (by name).</summary>
    private static void CreateSchema(SqliteConnection connection)
    {
        // The scripts are read from the assembly that holds DataLoaderType, so this test follows
        // whatever migrations ship with it.
        var assembly = typeof(DataLoaderType).Assembly;
        // Ordinal ordering compares character by character, so a name holding 10 sorts before one
        // holding 9 unless the numbers are padded.
        var scripts = assembly.GetManifestResourceNames()
            .Where(it => it.StartsWith("LordaLin.Imms.Data.Migrations.", StringComparison.Ordinal) && it.EndsWith(".sql", StringComparison.OrdinalIgnoreCase))
            .Order(StringComparer.Ordinal)
            .ToList();
        // Fails here if the prefix or suffix stops matching, rather than later with a
        // missing-table error in every schema test.
        Assert.NotEmpty(scripts);
        foreach (var name in scripts)
        {
            // The null-forgiving operator rests on the name having come from
            // GetManifestResourceNames just above.
            using var reader = new StreamReader(assembly.GetManifestResourceStream(name)!);
            using var command = connection.CreateCommand();
            // The whole script is one command text, so a script with several statements runs in a
            // single ExecuteNonQuery.
            command.CommandText = reader.ReadToEnd();
            command.ExecuteNonQuery();
        }
    }

    private static List<long> SearchAssets(SqliteConnection connection, string query)
    {
        // The shape the search actions query: the table-named column equals the query, by rank.
        using var command = connection.CreateCommand();
        // RowId is the indexed row's id: the first test inserts Asset 7 and expects 7 back.
        command.CommandText = "SELECT RowId FROM FTS_Asset WHERE FTS_Asset = $query ORDER BY Rank";
        command.Parameters.AddWithValue("$query", query);
        using var reader = command.ExecuteReader();
        var ids = new List<long>();
        while (reader.Read())
            ids.Add(reader.GetInt64(0));
        return ids;
    }

    /// <summary>
    /// Each tuple is bound as a named parameter, so a caller passes names with their leading $
    /// exactly as they appear in the SQL.
    /// </summary>
    private static void Execute(SqliteConnection connection, string sql, params (string Name, object Value)[] parameters)
    {
        using var command = connection.CreateCommand();
        command.CommandText = sql;
        foreach (var (name, value) in parameters)
            command.Parameters.AddWithValue(name, value);
        command.ExecuteNonQuery();
    }

    [Fact]
    public void NewDatabaseSchemaKeepsFullTextIndexInStepWithItsTable()
    {
        // An in-memory database lives only while this connection is open, so each test starts from
        // an empty schema.
        using var connection = new SqliteConnection("Data Source=:memory:");
        connection.Open();
        CreateSchema(connection);

        Execute(connection,
            "INSERT INTO Asset (Id, Name, Tag, SyncStatus, MarkedForPurge, ChildrenCount, Disabled, Leased, Purchased, UnderWarranty) " +
            "VALUES ($id, $name, $tag, 0, 0, 0, 0, 0, 0, 0)",
            ("$id", 7L), ("$name", "Feed pump"), ("$tag", "P-100"));
        // Nothing but the insert touched the index, so the schema itself must add the new row's
        // name to FTS_Asset.
        Assert.Equal([7L], SearchAssets(connection, "pump"));

        Execute(connection, "UPDATE Asset SET Name = $name WHERE Id = $id", ("$id", 7L), ("$name", "Drain valve"));
        // After the rename the old word must be gone from the index as well as the new one found.
        Assert.Empty(SearchAssets(connection, "pump"));
        Assert.Equal([7L], SearchAssets(connection, "valve"));

        Execute(connection, "DELETE FROM Asset WHERE Id = $id", ("$id", 7L));
        // Deleting the asset must drop its index entry too.
        Assert.Empty(SearchAssets(connection, "valve"));
    }

    [Fact]
    public void NewDatabaseSchemaDeletesTheRuleLinksOfADeletedWorkForm()
    {
        using var connection = new SqliteConnection("Data Source=:memory:");
        connection.Open();
        CreateSchema(connection);

        Execute(connection, "INSERT INTO WorkForm (Id, Disabled, SyncStatus) VALUES (5, 0, 0)");
        Execute(connection, "INSERT INTO PMRuleDevice (Id, SyncStatus, WorkFormId) VALUES (7, 0, 5)");
        Execute(connection, "INSERT INTO PMRuleDeviceType (Id, SyncStatus, WorkFormId) VALUES (8, 0, 5)");
        // Both rule tables point at WorkForm 5, so the schema must remove both links when the form
        // is deleted.
        Execute(connection, "DELETE FROM WorkForm WHERE Id = 5");

        using var command = connection.CreateCommand();
        command.CommandText = "SELECT (SELECT COUNT(*) FROM PMRuleDevice) + (SELECT COUNT(*) FROM PMRuleDeviceType)";
        // SQLite returns integer results as Int64, hence 0L rather than 0.
        Assert.Equal(0L, command.ExecuteScalar());
    }

    [Fact]
    public void APriorityMapsItsServiceTermsToTheClientRecord()
    {
        var priority = new Priority { SyncId = 4, Name = "High", PriorityServiceTerms = new PriorityServiceTerms { SyncId = 9 } };

        // The nested PriorityServiceTerms entity with SyncId 9 must come through as a client
        // record whose Id is 9.
        var dto = new DataMapper().Map<Priority_DTO>(priority);

        Assert.Equal(9L, dto.PriorityServiceTerms?.Id);
    }

    [Fact]
    public void AnSrStateKeepsItsRequiredWtStatesThroughTheClientRecord()
    {
        var state = new SRState { SyncId = 3, Name = "Open", RequiredWtStateIds = new ObservableHashSet<string> { "11", "12" } };

        var dto = new DataMapper().Map<SRState_MDTO>(state);
        // Maps the record back onto an entity that already holds the same ids, so the set must
        // survive the round trip without doubling or losing entries.
        var stored = new DataMapper().Map<SRState_MDTO, SRState>(dto, new SRState { RequiredWtStateIds = new ObservableHashSet<string> { "11", "12" } });

        // A hash set has no set order, so the ids are sorted before comparing.
        Assert.Equal(["11", "12"], stored.RequiredWtStateIds.Order());
    }
}
