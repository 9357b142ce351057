/*
 * Checks that the first GetInstance call leaves the category from StringTable registered on the
 * system with all fifteen of the registry's counters.
 */
using System.Diagnostics;
using osu.Graphics;
using Xunit;

public class PerfCounterRegistryTests
{
    [Fact]
    public void FirstUseCreatesTheCategoryWithEveryCounter()
    {
        string category = StringTable.Get(-1423693833);

        PerfCounterRegistry registry = PerfCounterRegistry.GetInstance();

        Assert.Equal(15, registry.Counters.Length);
        Assert.True(PerformanceCounterCategory.Exists(category));
        foreach (CounterDefinition counter in registry.Counters)
            Assert.True(PerformanceCounterCategory.CounterExists(counter.Name, category), counter.Name);
    }
}
