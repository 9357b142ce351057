using System;
using System.Threading;
using Xunit;
using Keys = Microsoft.Xna.Framework.Input.Keys;

public class ChatOverlayTests
{
    /// <summary>Runs the program from its start and then each step on its main thread, a few frames apart; the window closes after the last.</summary>
    internal static void RunProgram(string[] args, params Action[] steps)
    {
        Exception failure = null;
        Thread host = new Thread(() =>
        {
            new Thread(() =>
            {
                while (DisplayInfo.Scheduler == null || DisplayInfo.Chat == null || DisplayInfo.Time < 100)
                    Thread.Sleep(10);
                foreach (Action step in steps)
                {
                    ManualResetEvent done = new ManualResetEvent(false);
                    DisplayInfo.Scheduler.Add(() =>
                    {
                        try { if (failure == null) step(); }
                        catch (Exception e) { failure = e; }
                        done.Set();
                    });
                    done.WaitOne(10000);
                    Thread.Sleep(150);
                }
                DisplayInfo.Scheduler.Add(() => DisplayInfo.Window.Close());
            }) { IsBackground = true }.Start();
            DisplayInfo.Run(args);
        });
        host.SetApartmentState(ApartmentState.STA);
        host.Start();
        Assert.True(host.Join(30000), "the window did not close");
        if (failure != null)
            throw new Exception("step failed", failure);
    }

    private static void Type(string text)
    {
        foreach (char c in text)
            InputManager.ChatInput.Type(c);
    }

    [Fact]
    public void Smoke()
    {
        RunProgram(new[] { "Menu" },
            () => { EventBus.IsConnected = true; DisplayInfo.HandleKey(Keys.F8); },
            () =>
            {
                Assert.True(ChatOverlay.IsChatVisible());
                ChatOverlay.ShowChannel(ChatOverlay.AddChannel("#lobby", false, true));
                Type("hello");
                DisplayInfo.HandleKey(Keys.Enter);
            },
            () =>
            {
                Assert.Equal("#lobby", ChatOverlay.CurrentChannel.afyd);
                Assert.Contains(ChatOverlay.CurrentMessages, m => m.Text == "hello");
                DisplayInfo.HandleKey(Keys.Up);
                Assert.Equal("hello", InputManager.ChatInput.Text);
            });
    }
}
