/*
 * Drives CollectionScreen through whole frames against a library of generated beatmaps, checking
 * search, collection filtering, mouse clicks, arrow keys and audio preview. The constructor and
 * Dispose set and reset the static DisplayInfo, AppState and PreviewPlayer state that every test
 * shares. Beatmap writes a map and its tone into the test's own folder, Open loads them and runs
 * one frame, and Frame stands for one tick: it moves the clock 400 ms, feeds the mouse, runs
 * scheduled work, then updates and draws the screen.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Xna.Framework;
using Un4seen.Bass;
using Xunit;
using Keys = Microsoft.Xna.Framework.Input.Keys;

public class CollectionScreenTests : IDisposable
{
    private readonly string folder = BeatmapFiles.NewFolder();

    public CollectionScreenTests()
    {
        DisplayInfo.Time = 1000;
        // The dispatcher is created only once and kept across tests, because the scheduler is a
        // static member.
        DisplayInfo.Scheduler = DisplayInfo.Scheduler ?? new MainThreadDispatcher(new ThreadDispatcher(new Control()));
        AppState.LibraryFolder = folder;
        AppState.SetCurrentBeatmap(null);
    }

    public void Dispose()
    {
        PreviewPlayer.Reset();
        DisplayInfo.Time = 0;
    }

    /// <summary>
    /// A beatmap titled <paramref name="title"/> whose audio is 0.3 s of 8-bit tone, previewed from 0.1 s; the
    /// higher the set id, the longer ago it changed.
    /// </summary>
    private string Beatmap(int setId, string title)
    {
        string path = BeatmapFiles.Write(Path.Combine(folder, title, title + ".txt"), 0, setId, 4, new string[0]);
        // The title and audio lines are patched into the written text; the audio lines go just
        // before the Mode line, so every map plays tone.wav with its preview at 100 ms.
        File.WriteAllText(path, File.ReadAllText(path).Replace("Title:Song", "Title:" + title).Replace("Mode:", "AudioFilename: tone.wav\nPreviewTime: 100\nMode:"));
        // The write time per set id fixes the age order: set 1 is a day old and set 3 three days,
        // so the list shows Forest, Ocean, Desert.
        File.SetLastWriteTime(path, DateTime.Now.AddDays(-setId));
        byte[] tone = new byte[2400];
        // A square wave: ten samples at 200, then ten at 56, repeated 120 times across the 2400
        // bytes.
        for (int i = 0; i < tone.Length; i++)
            tone[i] = (byte)(i % 20 < 10 ? 200 : 56);
        BeatmapFiles.Wave(Path.Combine(folder, title, "tone.wav"), 8, tone);
        return path;
    }

    private static CollectionScreen Open()
    {
        AppState.LoadBeatmaps();
        CollectionScreen screen = new CollectionScreen();
        screen.UpdateLoadState();
        Frame(screen, Vector2.Zero);
        return screen;
    }

    private static void Frame(CollectionScreen screen, Vector2 mouse)
    {
        DisplayInfo.Time += 400;
        DisplayInfo.FrameCount++;
        InputManager.Update();
        InputManager.SetMouse(mouse, false, false, true, true);
        // Scheduled work runs before the screen updates, so anything queued earlier is in place
        // before this frame draws.
        DisplayInfo.Scheduler.Update();
        screen.OnUpdate();
        screen.DrawIfLoaded();
    }

    /// <summary>The middle of the list's row <paramref name="index"/>: rows of 30 units from y 80.</summary>
    private static Vector2 Row(int index) => new Vector2(150, 95 + 30 * index) * DisplayInfo.Area.GetRatio();

    private static string Current => Path.GetFileNameWithoutExtension(AppState.GetCurrentBeatmap()?.Filename);

    [Fact]
    public void TypingOrACollectionLimitsTheRowsAndAClickSelects()
    {
        Beatmap(1, "Forest");
        string ocean = Beatmap(2, "Ocean");
        Beatmap(3, "Desert");
        // Favs holds only Ocean's checksum, so choosing it leaves Ocean as row 0.
        File.WriteAllText(Path.Combine(folder, "collections.json"), "{\"Favs\": [\"" + new BeatmapSet(ocean).BeatmapChecksum + "\"]}");
        CollectionScreen screen = Open();

        // Newest first: Forest is the first row until the search leaves Desert alone.
        foreach (char c in "DESERT")
            SelectableItem.Type(c);
        Frame(screen, Row(0));
        ControlsTests.Click();
        Assert.Equal("Desert", Current);

        foreach (char c in "DESERT")
            SelectableItem.Type('\b');
        // The dropdown is a private field read by reflection, so renaming collectionDropdown
        // breaks this test.
        DropdownControl dropdown = (DropdownControl)typeof(CollectionScreen).GetField("collectionDropdown", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(screen);
        Frame(screen, ControlsTests.Centre(dropdown.header));
        ControlsTests.Click();
        Frame(screen, Vector2.Zero);
        Frame(screen, ControlsTests.Centre(dropdown.FindItem("Favs")));
        ControlsTests.Click();
        Frame(screen, Row(0));
        ControlsTests.Click();

        Assert.Equal("Favs", dropdown.header.GetText());
        Assert.Equal("Ocean", Current);
    }

    [Fact]
    public void APressAndReleaseBetweenTwoFramesClickTheRow()
    {
        Beatmap(1, "Forest");
        Beatmap(2, "Ocean");
        CollectionScreen screen = Open();
        ScreenWindow window = DisplayInfo.Window;
        // A real 800 by 600 window takes the place of the shared one for this test, and the
        // finally block always puts the old one back.
        DisplayInfo.Window = new ScreenWindow(OpenTK.Graphics.GraphicsContextFlags.Default) { ClientSize = new System.Drawing.Size(800, 600) };
        try
        {
            DisplayInfo.Window.Show();
            // The system cursor is moved onto row 1, Ocean, in screen coordinates, matching the
            // mouse position the frame is given.
            Cursor.Position = DisplayInfo.Window.PointToScreen(new System.Drawing.Point((int)Row(1).X, (int)Row(1).Y));
            Frame(screen, Row(1));
            // The window sees the press and the release before the next frame reads the mouse.
            MouseEventArgs tap = new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0);
            // OnMouseDown and OnMouseUp are protected, so reflection raises them one after the
            // other with no frame in between.
            foreach (string raise in new[] { "OnMouseDown", "OnMouseUp" })
                typeof(Control).GetMethod(raise, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(DisplayInfo.Window, new object[] { tap });
            Frame(screen, Row(1));
        }
        finally
        {
            DisplayInfo.Window.Dispose();
            DisplayInfo.Window = window;
        }
        Assert.Equal("Ocean", Current);
    }

    [Fact]
    public void ArrowKeysSelectAndPreviewAndTheRowBelowPlaysNext()
    {
        Beatmap(1, "Forest");
        Beatmap(2, "Ocean");
        Beatmap(3, "Desert");
        CollectionScreen screen = Open();

        // With nothing selected the first row counts as the current one.
        screen.OnKeyDown(Keys.Down);
        // Down from the implied first row, Forest, lands on Ocean, and the preview starts with it.
        Assert.Equal("Ocean", Current);
        Assert.Same(AppState.GetCurrentBeatmap(), PreviewPlayer.Playing);
        GameClock.Update();
        // The preview starts at 100 ms, so the clock should sit just past that point.
        Assert.InRange(GameClock.CurrentTime, 100, 250);

        screen.OnKeyDown(Keys.Down);
        screen.OnKeyDown(Keys.Up);
        Assert.Equal("Ocean", Current);

        // 0.2 s of the tone are left after the preview point.
        Thread.Sleep(400);
        GameClock.Update();
        Assert.Equal("Desert", Path.GetFileNameWithoutExtension(PreviewPlayer.Playing.Filename));
        Assert.Equal(BASSActive.BASS_ACTIVE_PLAYING, Bass.BASS_ChannelIsActive(GameClock.CurrentTrack.GetStream()));

        // Enter picks the selected beatmap and closes the dialog.
        screen.OnKeyDown(Keys.Enter);
        Assert.True(screen.IsClosing);
        // Closing keeps the selection: Ocean, not Desert, which only the preview moved on to.
        Assert.Equal("Ocean", Current);
    }
}
