using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Utilities;
using Microsoft.Data.Sqlite;
using Xunit;
using Task = System.Threading.Tasks.Task;

namespace LordaLin.Imms.Tests;

/// <summary>Rules of the services that wait on the core's data layer (see the csproj).</summary>
public class ServicesJobTests
{
    [Fact]
    public void LotoCategories_AreTheConfiguredNames_OrLotoWhenTheSettingIsBlank()
    {
        var configured = new InstanceSetting { LotoSrCategories = " Lockout , ,Tagout" };

        Assert.True(LotoCategoryResolver.IsLotoCategory(new SRCategory { Name = "lockout " }, configured));
        Assert.False(LotoCategoryResolver.IsLotoCategory(new SRCategory { Name = "LOTO" }, configured));
        Assert.True(LotoCategoryResolver.IsLotoCategory(new SRCategory { Name = "loto" }, new InstanceSetting()));
        Assert.False(LotoCategoryResolver.IsLotoCategory(null, configured));
    }

    [Fact]
    public async Task SqliteInListParameter_SelectsTheListedRows_AndAFlagOfZeroIgnoresTheList()
    {
        await using var connection = new SqliteConnection("Data Source=:memory:");
        await connection.OpenAsync();
        await using (var create = connection.CreateCommand())
        {
            create.CommandText = "create table DrawingAssembly(Id integer, ContractSyncId integer); insert into DrawingAssembly values (1, 10), (2, 20), (3, 30);";
            await create.ExecuteNonQueryAsync();
        }

        // The form GetDrawingDevicesNetworkAction uses: a 0/1 flag and an "in @list" of sync ids.
        Task<List<long>> Query(int filter) => SqliteQueryHelper.ToResultsWithIntegerParameters<long>(
            connection,
            "select Id from DrawingAssembly where (@filter = 0 or ContractSyncId in @contractSyncIds) order by Id",
            [("@filter", filter)],
            cmd => cmd.Parameters.Add(SqliteQueryHelper.CreateInParameter(cmd, "@contractSyncIds", new HashSet<long> { 10, 30 })));

        Assert.Equal([1L, 3L], await Query(1));
        Assert.Equal([1L, 2L, 3L], await Query(0));
    }
}
