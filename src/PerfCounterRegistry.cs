/*
 * Holds one shared set of fifteen performance counter definitions. The static constructor builds
 * the set, then registers it as a multi-instance performance counter category if the category does
 * not already exist. Counters must be filled before EnsureCategory runs, because the category is
 * created from that array. Any exception from the check or the creation escapes the static
 * constructor, so the first use of the type fails with a TypeInitializationException.
 */
using System.Diagnostics;
using osu.Graphics;

internal sealed class PerfCounterRegistry
{
	internal CounterDefinition[] Counters;
	/// <summary>
	/// Created once by the static constructor, which the runtime runs a single time per type.
	/// </summary>
	private static readonly PerfCounterRegistry instance;
	static PerfCounterRegistry()
	{
		instance = new PerfCounterRegistry();
	}
	private PerfCounterRegistry()
	{
		CounterDefinition[] counters = new CounterDefinition[15];
		counters[0] = new CounterDefinition(StringTable.Get(-1423693887), StringTable.Get(-1423694294), PerformanceCounterType.NumberOfItems32);
		counters[1] = new CounterDefinition(StringTable.Get(-1423694320), StringTable.Get(-1423694211), PerformanceCounterType.NumberOfItems32);
		counters[2] = new CounterDefinition(StringTable.Get(-1423694145), StringTable.Get(-1423694202), PerformanceCounterType.NumberOfItems32);
		// Each RawFraction and AverageCount64 entry is followed directly by its RawBase or
		// AverageBase partner, because System.Diagnostics needs a base counter to come right after
		// the counter it divides. Reordering the array breaks category creation.
		counters[3] = new CounterDefinition(StringTable.Get(-1423694113), StringTable.Get(-1423689436), PerformanceCounterType.RawFraction);
		counters[4] = new CounterDefinition(StringTable.Get(-1423689359), StringTable.Get(-1423689436), PerformanceCounterType.RawBase);
		counters[5] = new CounterDefinition(StringTable.Get(-1423689389), StringTable.Get(-1423689312), PerformanceCounterType.NumberOfItems32);
		counters[6] = new CounterDefinition(StringTable.Get(-1423689268), StringTable.Get(-1423689262), PerformanceCounterType.NumberOfItems32);
		counters[7] = new CounterDefinition(StringTable.Get(-1423689698), StringTable.Get(-1423689627), PerformanceCounterType.NumberOfItems32);
		counters[8] = new CounterDefinition(StringTable.Get(-1423689646), StringTable.Get(-1423689546), PerformanceCounterType.RateOfCountsPerSecond32);
		counters[9] = new CounterDefinition(StringTable.Get(-1423689497), StringTable.Get(-1423689530), PerformanceCounterType.RateOfCountsPerSecond32);
		counters[10] = new CounterDefinition(StringTable.Get(-1423688910), StringTable.Get(-1423688943), PerformanceCounterType.AverageCount64);
		counters[11] = new CounterDefinition(StringTable.Get(-1423688778), StringTable.Get(-1423688943), PerformanceCounterType.AverageBase);
		counters[12] = new CounterDefinition(StringTable.Get(-1423688814), StringTable.Get(-1423688756), PerformanceCounterType.AverageCount64);
		counters[13] = new CounterDefinition(StringTable.Get(-1423689164), StringTable.Get(-1423688756), PerformanceCounterType.AverageBase);
		counters[14] = new CounterDefinition(StringTable.Get(-1423689105), StringTable.Get(-1423689097), PerformanceCounterType.NumberOfItems32);
		this.Counters = counters;
		this.EnsureCategory();
	}
	private void EnsureCategory()
	{
		// An existing category is left as it is, so changes to the definitions above have no
		// effect until that category is deleted.
		if (!PerformanceCounterCategory.Exists(StringTable.Get(-1423693833)))
		{
			CounterCreationDataCollection counterCreationDataCollection = new CounterCreationDataCollection();
			for (int i = 0; i < this.Counters.Length; i++)
			{
				// Copies the counters into the collection in array order, which keeps each base
				// counter next to its partner.
				this.Counters[i].AddTo(counterCreationDataCollection);
			}
			PerformanceCounterCategory.Create(StringTable.Get(-1423693833), StringTable.Get(-1423689085), PerformanceCounterCategoryType.MultiInstance, counterCreationDataCollection);
		}
	}
	/// <summary>
	/// Returns the single shared instance, so every caller sees the same Counters array.
	/// </summary>
	public static PerfCounterRegistry GetInstance()
	{
		return PerfCounterRegistry.instance;
	}
}
