using Color = Microsoft.Xna.Framework.Graphics.Color;

/// <summary>How a toast is shown.</summary>
internal enum ToastKind
{
    Normal,
    Default = Normal
}

internal static partial class DebugConsole
{
    internal static void ShowMessage(string text, Color colour, int duration, object action) => ShowNotification(text, colour, duration);

    internal static void ShowMessage(string text) => ShowNotification(text, Color.White, 3000);

    /// <summary>A short notice for <paramref name="duration"/> ms.</summary>
    internal static void ShowToast(string text, int duration, ToastKind kind) => ShowNotification(text, Color.Gray, duration);
}
