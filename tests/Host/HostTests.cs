/*
 * Runs the whole program in lobby mode on an STA thread. A background thread, working through the
 * program's scheduler, switches to edit mode once display time reaches 200 ms and, 300 ms later,
 * reads the current mode and closes the window; the checks show that the frame loop kept time
 * moving and that the switch held.
 */
using System.Threading;
using osu;
using Xunit;

public class HostTests
{
    [Fact]
    public void FrameLoopRunsAndModeSwitchTakesEffect()
    {
        // The starting values of -1 and Menu make the checks fail if the scheduled actions never
        // ran.
        int timeAtSwitch = -1;
        OsuModes modeSeen = OsuModes.Menu;
        Thread host = new Thread(() =>
        {
            new Thread(() =>
            {
                // The scheduler exists only once the program runs; the wait polls every 10 ms.
                while (DisplayInfo.Scheduler == null || DisplayInfo.Time < 200)
                    Thread.Sleep(10);
                DisplayInfo.Scheduler.Add(() =>
                {
                    timeAtSwitch = DisplayInfo.Time;
                    DisplayInfo.ChangeMode(OsuModes.Edit, false);
                });
                Thread.Sleep(300);
                DisplayInfo.Scheduler.Add(() =>
                {
                    modeSeen = DisplayInfo.CurrentMode;
                    DisplayInfo.Window.Close();
                });
            }) { IsBackground = true }.Start();
            DisplayInfo.Run(new[] { "Lobby" });
        });
        host.SetApartmentState(ApartmentState.STA);
        host.Start();
        Assert.True(host.Join(20000), "the window did not close");

        Assert.True(timeAtSwitch >= 200);
        Assert.Equal(OsuModes.Edit, modeSeen);
        // Time kept moving after the switch.
        Assert.True(DisplayInfo.Time > timeAtSwitch);
    }
}
