/*
 * Holds a named setting value and its default. A set raises the changed event only when the new
 * value is not equal to the current one under object.Equals, which also copes with null.
 * AddHandler does the same as AddChangedHandler. The implicit conversion reads Value, and ToString
 * formats the current value. BindableBool adds Toggle, which always sets a different value and so
 * always raises the event.
 */
using System;

/// <summary>A setting's value with a name to be kept by, which tells its listeners when it changes.</summary>
internal class Bindable<T>
{
    internal readonly string Name;
    internal readonly T Default;
    private T value;
    private EventHandler changed;

    internal Bindable(string name, T defaultValue)
    {
        Name = name;
        Default = value = defaultValue;
    }

    internal T Value
    {
        get => value;
        set
        {
            if (Equals(this.value, value))
                return;
            this.value = value;
            changed?.Invoke(this, EventArgs.Empty);
        }
    }

    internal void AddChangedHandler(EventHandler handler) => changed += handler;
    internal void AddHandler(EventHandler handler) => AddChangedHandler(handler);

    public static implicit operator T(Bindable<T> bindable) => bindable.Value;

    public override string ToString() => Convert.ToString(value);
}

internal sealed class BindableBool : Bindable<bool>
{
    internal BindableBool(string name, bool defaultValue)
        : base(name, defaultValue)
    {
    }

    internal void Toggle() => Value = !Value;
}
