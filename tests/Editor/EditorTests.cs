/*
 * Drives the editor through its own frame loop on a test window. A small beatmap with a two-sprite
 * storyboard is loaded, frames are stepped by hand with a set mouse position, and the tests check
 * storyboard loading, undo and redo of fade, colour and slider edits, clicks and drags in the
 * layer list, whistle triggers, and dragging objects. Every test changes static display, clock and
 * input state, and Dispose puts that state back.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Xna.Framework;
using osu;
using osu.Audio;
using osu.GameplayElements.Events;
using Un4seen.Bass;
using Xunit;
using Color = Microsoft.Xna.Framework.Graphics.Color;

public class EditorTests : IDisposable
{
    /// <summary>A beatmap with a whistle at 500 ms, a fading sprite in the background (with a trigger of another
    /// kind) and, in the foreground, one that turns blue and that a whistle fades.</summary>
    internal static string Map()
    {
        // The circle at 500 ms carries the whistle, and the slider at 1000 ms runs from (100,100)
        // to (300,100); the slider tests start from these two control points.
        string path = BeatmapFiles.Write(Path.Combine(BeatmapFiles.NewFolder(), "map.txt"), 0, 1, 4, new[] { "256,192,500,1,2", "100,100,1000,2,0,L|300:100,1,200" });
        // The [Events] section is spliced in before [TimingPoints]. The background sprite fades
        // from 0 to 1 and the foreground one changes colour from (255,0,0) to (0,0,255), both over
        // 0 to 1000 ms, which are the values the undo test checks; each trigger holds a 200 ms
        // fade.
        File.WriteAllText(path, File.ReadAllText(path).Replace("[TimingPoints]", "[Events]\nSprite,Background,Centre,\"bg.png\",320,240\n F,0,0,1000,0,1\n T,Passing\n  F,0,0,200,1,0\n"
            + "Sprite,Foreground,Centre,\"star.png\",320,240\n C,0,0,1000,255,0,0,0,0,255\n T,HitSoundWhistle\n  F,0,0,200,1,0\n\n[TimingPoints]"));
        return path;
    }

    /// <summary>
    /// Read when the test object is built, so Dispose can tell whether a test replaced the window
    /// and put this one back.
    /// </summary>
    private readonly ScreenWindow before = DisplayInfo.Window;

    private static Editor Open()
    {
        // A new 800 by 600 window for every test; Dispose disposes it afterwards.
        DisplayInfo.Window = new ScreenWindow(OpenTK.Graphics.GraphicsContextFlags.Default) { ClientSize = new System.Drawing.Size(800, 600) };
        // A track that another test left would set the clock.
        GameClock.Reset();
        AppState.SetCurrentBeatmap(new BeatmapSet(Map()));
        DisplayInfo.ChangeMode(OsuModes.Edit, true);
        // Editor.Instance is read only after two frames have run the update and draw of the screen
        // the mode change set up.
        Frame(Vector2.Zero);
        Frame(Vector2.Zero);
        return Editor.Instance;
    }

    private static void Frame(Vector2 mouse, bool down = false)
    {
        // Each call advances display time by a fixed 20 ms, so ten calls move it 200 ms.
        DisplayInfo.Time += 20;
        DisplayInfo.ElapsedTime = 20;
        GameClock.Update();
        DisplayInfo.FrameCount++;
        InputManager.Update();
        // The mouse is set after InputManager.Update and before the screen update, so the screen
        // sees this position and button state in the same frame.
        InputManager.SetMouse(mouse, down, false, true, true);
        DisplayInfo.Screen.Update();
        DisplayInfo.Screen.Draw();
    }

    /// <summary>A click where the last frame left the mouse.</summary>
    private static void Click()
    {
        // The press and the release go in back to back, with no frame between them, at the
        // position the last Frame left.
        InputManager.SetMouse(InputState.MousePosition, true, false, true, true);
        InputManager.SetMouse(InputState.MousePosition, false, false, true, true);
    }

    public void Dispose()
    {
        // Screen and Window are static, so each test hands them back: the screen is disposed, the
        // window is disposed only when it is not the one captured at construction, and both clocks
        // return to zero.
        DisplayInfo.Screen?.Dispose();
        DisplayInfo.Screen = null;
        if (DisplayInfo.Window != before)
            DisplayInfo.Window.Dispose();
        DisplayInfo.Window = before;
        GameClock.CurrentTime = 0;
        DisplayInfo.Time = 0;
    }

    [Fact]
    public void EditStartOpensTheEditorOnTheFile()
    {
        string path = Map();
        Editor editor = null;
        // Cleared so the watcher below waits for the editor that this run opens, not a screen an
        // earlier test left.
        DisplayInfo.Screen = null;
        // The program runs on its own STA thread. A background watcher polls for the editor, then
        // schedules work on the program's thread that takes Editor.Instance and closes the window,
        // which ends DisplayInfo.Run.
        Thread host = new Thread(() =>
        {
            new Thread(() =>
            {
                while (!(DisplayInfo.Screen is Editor))
                    Thread.Sleep(10);
                DisplayInfo.Scheduler.Add(() =>
                {
                    editor = Editor.Instance;
                    DisplayInfo.Window.Close();
                });
            }) { IsBackground = true }.Start();
            DisplayInfo.Run(new[] { "Edit", path });
        });
        // The apartment state has to be set before Start.
        host.SetApartmentState(ApartmentState.STA);
        host.Start();
        // Join gives up after 20 s, so a program that never closes fails the test instead of
        // hanging it.
        Assert.True(host.Join(20000), "the window did not close");
        // Nulled so a later test does not pick up this run's scheduler.
        DisplayInfo.Scheduler = null;

        Assert.Equal(path, editor.Beatmap.Filename);
        Assert.Equal("bg.png", editor.Events.EventsByLayer[(int)StoryLayer.Background].Single().Filename);
        Frame star = editor.Events.EventsByLayer[(int)StoryLayer.Foreground].Single();
        Assert.Equal(AnimationType.Colour, star.Sprite.Transformations.Single().Type);
        Assert.Equal(AnimationType.Fade, star.Triggers.Single().Value.Transformations.Single().Type);
        // After the window closes, no editor instance is left behind.
        Assert.Null(Editor.Instance);
    }

    [Fact]
    public void FadeAndColourStepsUndoAndRedo()
    {
        Editor editor = Open();
        // Index 0 is the background layer and index 3 the foreground, as the Layer checks in the
        // next test show.
        Frame bg = editor.Events.EventsByLayer[0][0], star = editor.Events.EventsByLayer[3][0];
        Transformation fade = bg.Sprite.Transformations[0], colour = star.Sprite.Transformations[0];

        // Each setter records one step, so the two edits give exactly two undos and a third
        // returns false; undo reverts the later colour step first.
        editor.Design.SelectEvent(bg, true);
        editor.Design.SetFade(0.5f, 0.2f);
        editor.Design.SelectEvent(star, true);
        editor.Design.SetColour(Color.White);
        Assert.True(editor.History.Undo());
        Assert.Equal(new Color(255, 0, 0), colour.StartColour);
        Assert.Equal(new Color(0, 0, 255), colour.EndColour);
        Assert.True(editor.History.Undo());
        Assert.Equal(new[] { 0f, 1f }, new[] { fade.StartFloat, fade.EndFloat });
        Assert.False(editor.History.Undo());

        // Redo replays the fade step first, with the values that were passed to SetFade.
        Assert.True(editor.History.Redo());
        Assert.Equal(new[] { 0.5f, 0.2f }, new[] { fade.StartFloat, fade.EndFloat });
        Assert.True(editor.History.Redo());
        Assert.False(editor.History.Redo());
    }

    /// <summary>
    /// Returns the first text row in the layer panel with exactly this text; layer headers and
    /// event rows share one list.
    /// </summary>
    private static TextSprite Row(Editor editor, string text) =>
        editor.Design.Panel.ContentSprites.SpriteList.OfType<TextSprite>().First(r => r.GetText() == text);

    [Fact]
    public void LayerListTogglesSelectsAndMovesEvents()
    {
        Editor editor = Open();
        Frame bg = editor.Events.EventsByLayer[0][0], star = editor.Events.EventsByLayer[3][0];

        // A header click hides the layer and its rows; another shows them again.
        Frame(ControlsTests.Centre(Row(editor, "Background")));
        Click();
        Frame(Vector2.Zero);
        Assert.False(editor.Events.LayerVisible[0]);
        // Each row carries its event in Tag, so while the layer is hidden no sprite is tagged with
        // bg.
        Assert.DoesNotContain(editor.Design.Panel.ContentSprites.SpriteList, r => r.Tag == bg);
        Frame(ControlsTests.Centre(Row(editor, "Background")));
        Click();
        // The second click shows the layer again, so its rows exist for the drags below.
        Frame(Vector2.Zero);

        // A row click selects its event.
        Frame(ControlsTests.Centre(Row(editor, "star")));
        Click();
        Assert.Same(star, editor.Design.SelectedEvent);
        Assert.True(Row(editor, "star").IsSelected);

        // Dragging the background row onto the star row puts it first in the foreground layer.
        Vector2 from = ControlsTests.Centre(Row(editor, "bg")), to = ControlsTests.Centre(Row(editor, "star"));
        Frame(from);
        Frame(from, true);
        // The press and a small move each get a frame of their own before the jump to the target.
        Frame(from + new Vector2(0, 4), true);
        Frame(to, true);
        Frame(to);
        // The dragged event lands before the event of the row it was dropped on, and its Layer
        // changes along with it.
        Assert.Equal(new[] { bg, star }, editor.Events.EventsByLayer[3]);
        Assert.Empty(editor.Events.EventsByLayer[0]);
        Assert.Equal(StoryLayer.Foreground, bg.Layer);

        // Dragged onto the first header, the star row shifts every header down: its event goes first in the first layer.
        from = ControlsTests.Centre(Row(editor, "star"));
        to = ControlsTests.Centre(Row(editor, "Background"));
        Frame(from);
        Frame(from, true);
        Frame(from - new Vector2(0, 4), true);
        Frame(to, true);
        Frame(to);
        Assert.Equal(new[] { star }, editor.Events.EventsByLayer[0]);
        Assert.Equal(StoryLayer.Background, star.Layer);
    }

    [Fact]
    public void AWhistleTheEditorPlaysFiresTheTriggerAndAClapDoesNot()
    {
        Editor editor = Open();
        Sprite star = editor.Events.EventsByLayer[3][0].Sprite;

        // A clap played in the Normal set does not match the whistle trigger, so the star keeps
        // only its colour transformation.
        GameClock.PlayHitSound(new SampleInfo(HitSoundSet.Normal | HitSoundSet.Clap, SampleSet.Normal, 100, 0, SampleSet.None), 0, true);
        Assert.Single(star.Transformations);

        // The clock passes the whistle at 500 ms: its fade starts then.
        GameClock.CurrentTime = 600;
        Frame(Vector2.Zero);
        Transformation fired = star.Transformations.Single(t => t.Type == AnimationType.Fade);
        // The fade starts at the clock time of 600 ms, not at 500 ms, and the trigger's 200 ms
        // fade puts its end at 800 ms.
        Assert.Equal(new[] { 600, 800 }, new[] { fired.StartTime, fired.EndTime });

        // Drawn past their ends, the storyboard's transformations stay, for a seek back (a row click) to find.
        GameClock.CurrentTime = 1500;
        Frame(Vector2.Zero);
        Assert.Equal(2, star.Transformations.Count);
    }

    [Fact]
    public void SliderEditsGoIntoTheHistoryAndUndoAndRedo()
    {
        Editor editor = Open();
        // The slider is looked up again on every call, because state reads it after each edit.
        Func<Slider> slider = () => editor.HitObjectManager.HitObjects.OfType<Slider>().Single();
        // Joins the control points, curve kind, span count, flags, per-span hit sounds and sprite
        // count into one string; any edit the history should undo has to change it.
        Func<string> state = () => string.Join(" ", slider().ControlPoints.Select(p => p.X + "," + p.Y)) + " " + slider().CurveKind
            + " " + slider().SpanCount + " " + slider().HitSoundFlags + " " + string.Join(",", slider().HitSounds) + " " + slider().Sprites.Count;
        // Requires that a change alters the state, that one undo brings back exactly the earlier
        // state and that one redo brings back the later one, so every change has to record exactly
        // one step.
        void Check(Action change)
        {
            string before = state();
            change();
            string after = state();
            Assert.NotEqual(before, after);
            Assert.True(editor.History.Undo());
            Assert.Equal(before, state());
            Assert.True(editor.History.Redo());
            Assert.Equal(after, state());
        }

        // The last point doubled with the one before it: a drag of the last moves both, and undo and redo move both.
        Check(() => slider().InsertControlPoint(2, new Vector2(300, 100)));
        Check(() =>
        {
            editor.BeginPointDrag(slider(), 2);
            editor.DragPoint(slider(), 2, new Vector2(350, 150));
        });
        Assert.Equal(new Vector2(350, 150), slider().ControlPoints[1]);
        // These two undos remove the drag and the insertion; the MoveObject step that follows
        // drops both from redo, which is why six undos at the end empty the history.
        Assert.True(editor.History.Undo());
        Assert.True(editor.History.Undo());
        Check(() => editor.MoveObject(slider(), new Vector2(150, 150)));
        Check(() =>
        {
            editor.BeginPointDrag(slider(), 1);
            editor.DragPoint(slider(), 1, new Vector2(320, 220));
        });
        Check(() => slider().InsertControlPoint(1, new Vector2(250, 100)));
        Check(() => editor.ReverseSlider(slider()));
        Check(() => editor.FitRepeats(slider(), slider().EndTime + 1000));
        Check(() => editor.ApplyHitSound(slider(), HitSoundSet.Whistle, true));
        // The six steps are the move, the point drag, the insertion, the reverse, the fit and the
        // hit sound.
        for (int i = 0; i < 6; i++)
            Assert.True(editor.History.Undo());
        Assert.False(editor.History.Undo());
    }

    [Fact]
    public void APressSelectsAndDragsAnObjectAndWTurnsItsWhistleOff()
    {
        Editor editor = Open();
        HitObjectBase circle = editor.HitObjectManager.HitObjects.OfType<HitCircle>().Single();
        // The circle's playfield position mapped to screen pixels, which is where mouse input is
        // given.
        Vector2 at = DisplayInfo.Playfield.ToScreen(new Vector2(256, 192));
        // A 600 ms track played to its end: the clock stands there, where the circle at 500 ms still shows.
        string audio = Path.Combine(BeatmapFiles.NewFolder(), "end.wav");
        BeatmapFiles.Wave(audio, 16, new byte[9600]);
        GameClock.CurrentTrack = new AudioTrack(audio);
        // Played to its end before any frame runs, so the clock then reads the end of the track.
        Bass.BASS_ChannelPlay(GameClock.CurrentTrack.GetStream(), true);
        // 700 ms of sleep outlasts the 600 ms track.
        Thread.Sleep(700);
        Frame(Vector2.Zero);
        Frame(Vector2.Zero);
        Frame(Vector2.Zero);
        Assert.Equal(600, GameClock.CurrentTime);
        // A press that only selects leaves no step.
        Frame(at, true);
        Frame(at);
        Assert.False(editor.History.Undo());
        Frame(at, true);
        // ToScreen(20,0) minus ToScreen(0,0) turns 20 playfield units into a screen offset, so the
        // circle moves from x 256 to x 276.
        Frame(at + DisplayInfo.Playfield.ToScreen(new Vector2(20, 0)) - DisplayInfo.Playfield.ToScreen(Vector2.Zero), true);
        Frame(at);
        Assert.Equal(new Vector2(276, 192), circle.Position);
        // The circle was written with a whistle and W takes it off; HandleKey returns true when it
        // handled the key.
        Assert.True(editor.HandleKey(Microsoft.Xna.Framework.Input.Keys.W));
        Assert.Equal(HitSoundSet.None, circle.HitSoundFlags);

        // Two undos revert the whistle change and then the move.
        editor.History.Undo();
        editor.History.Undo();
        Assert.Equal(new Vector2(256, 192), ((HitObjectBase)editor.ComposeTab.Selection[0]).Position);
        // Both the object and its first sprite go back, so undo also moves what is drawn.
        Assert.Equal(new Vector2(256, 192), circle.Sprites[0].Position);
    }
}
