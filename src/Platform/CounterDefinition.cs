using System.Diagnostics;

namespace osu.Graphics
{
    /// <summary>One performance counter of the game's category: its name, help text and kind.</summary>
    internal sealed class CounterDefinition
    {
        internal readonly string Name;
        internal readonly string Help;
        internal readonly PerformanceCounterType Type;

        internal CounterDefinition(string name, string help, PerformanceCounterType type)
        {
            Name = name;
            Help = help;
            Type = type;
        }

        /// <summary>Adds the data that creates this counter with its category.</summary>
        internal void AddTo(CounterCreationDataCollection data)
        {
            data.Add(new CounterCreationData(Name, Help, Type));
        }
    }
}
