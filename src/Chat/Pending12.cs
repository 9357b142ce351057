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
    private static bool loginHandled;

    internal static void RegisterLogin()
    {
        if (loginHandled)
            return;
        loginHandled = true;
        EventBus.AddHandler("LoginReply", p => LocalUser = EventBus.GetUser((int)p["Id"], true));
        EventBus.AddHandler("UserPresence", p => Newtonsoft.Json.JsonConvert.PopulateObject(p.ToString(), EventBus.GetUser((int)p["Id"], true)));
    }
    internal static bool tjj() => EventBus.IsConnected && LocalUser.Id > 0;
    internal static void tkj(bool quiet) => ConnectAtStart();

    internal static void ConnectAtStart()
    {
        if (EventBus.IsConnected)
            return;
        try
        {
            EventBus.Connect();
        }
        catch (System.Net.Sockets.SocketException)
        {
        }
    }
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
