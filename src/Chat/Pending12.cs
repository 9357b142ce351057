// Held here until the online connection of the match-room work joins: then these point at it.
internal static partial class EventBus
{
    internal static bool wqg => IsConnected;
    internal static bool wqj => true;
    internal static bool wsw(bool tell) => IsConnected;
}

internal static partial class DisplayInfo
{
    internal static OnlineUser LocalUser = new OnlineUser(0, null);
    internal static OnlineUser tge => LocalUser;
    internal static bool tjj() => EventBus.IsConnected;
    internal static void tkj(bool quiet) { }
}

internal static class akj
{
    internal static adr pbx;
    internal static void pdd(int id, string password) { }
}

internal static class cqe
{
    internal static object CurrentMatch;
    internal static void OnLeaveRequested() { }
}
