using System;

internal static partial class ApiConstants
{
    /// <summary>The game server's address (host:port), kept in the settings file.</summary>
    internal static readonly Bindable<string> GameServer = new Bindable<string>("GameServer", "127.0.0.1:13381");

    /// <summary>Run when the server has logged the program in, and when the connection ends.</summary>
    internal static readonly HandlerList LoggedIn = new HandlerList();
    internal static readonly HandlerList Disconnected = new HandlerList();
}

/// <summary>Handlers that run together when the thing they wait for happens.</summary>
internal sealed class HandlerList
{
    private EventHandler handlers;

    internal void Add(EventHandler handler) => handlers += handler;
    internal void Remove(EventHandler handler) => handlers -= handler;
    internal void Invoke() => handlers?.Invoke(null, EventArgs.Empty);
}
