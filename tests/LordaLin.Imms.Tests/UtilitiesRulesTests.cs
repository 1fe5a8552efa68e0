using LordaLin.Imms.Utilities;
using Xunit;

namespace LordaLin.Imms.Tests;

public class UtilitiesRulesTests
{
    [Fact]
    public void AnalyticsEventProperties_AddAnIdOnlyWithAValueAndAKey_AndKeepTheFirstValue()
    {
        Assert.Equal("42", AnalyticsEventProperties.WithId(42)[AnalyticsKeys.SyncId]);
        Assert.Empty(AnalyticsEventProperties.WithId(null));
        Assert.Empty(AnalyticsEventProperties.WithId(42, " "));

        var properties = new Dictionary<string, string> { [AnalyticsKeys.SyncId] = "1" };
        properties.WithId(2).WithId(null, "Other").WithProperty("Blank", " ").WithProperty("Screen", "Tasks");

        Assert.Equal("1", properties[AnalyticsKeys.SyncId]);
        Assert.False(properties.ContainsKey("Other"));
        Assert.False(properties.ContainsKey("Blank"));
        Assert.Equal("Tasks", properties["Screen"]);
    }
}
